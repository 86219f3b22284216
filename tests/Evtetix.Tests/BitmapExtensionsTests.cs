/*
 * Checks conversions between Image and System.Drawing bitmaps. One test writes a one-plane image
 * through its Vpat, turns it into a bitmap and back, and compares the pixels. Another sends a
 * 24-bit RGB bitmap to an image and back. A third checks how ToBitmap works out sizes and which
 * requests it rejects.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Evtetix.Cvb;
using Evtetix.Cvb.Extensions;
using Xunit;
using Image = Evtetix.Cvb.Image;

namespace Evtetix.Tests
{
    public class BitmapExtensionsTests
    {
        [Fact]
        public unsafe void MonoImageBecomesGrayBitmapAndComesBackAsThreeEqualPlanes()
        {
            using (var image = new Image(5, 3, 1))
            {
                // Vpat gives a byte offset for each column (XEntry) and each row (YEntry), and a
                // pixel's address is BasePtr plus both offsets. For example, (4, 1) gets 4 * 50 +
                // 1 = 201, and the largest value written is 202, which still fits a byte.
                var vpat = image.Planes[0].Vpat;
                for (int y = 0; y < 3; ++y)
                    for (int x = 0; x < 5; ++x)
                        *((byte*)vpat.BasePtr + (long)vpat.XEntry[x] + (long)vpat.YEntry[y]) = (byte)(x * 50 + y);
                using (Bitmap bitmap = image.ToBitmap())
                using (Image back = bitmap.ToImage())
                {
                    Assert.Equal(new Size(5, 3), bitmap.Size);
                    Assert.Equal(3, back.Planes.Count);
                    for (int y = 0; y < 3; ++y)
                        for (int x = 0; x < 5; ++x)
                        {
                            int v = x * 50 + y;
                            // The bitmap shows the value as gray, with red, green and blue all
                            // equal.
                            Assert.Equal(Color.FromArgb(v, v, v).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
                            // All three planes of the converted image hold the written value, e.g.
                            // {201, 201, 201} at (4, 1).
                            Assert.Equal(new double[] { v, v, v }, back.GetPixel(x, y));
                        }
                }
            }
        }

        [Fact]
        public void ColorBitmapGivesRedGreenBluePlanesAndDrawsBackTheSameColors()
        {
            using (var bitmap = new Bitmap(4, 3, PixelFormat.Format24bppRgb))
            {
                // Red grows with x, green with y and blue with both, so no two pixels are alike:
                // (3, 2) is (13, 102, 205).
                for (int y = 0; y < 3; ++y)
                    for (int x = 0; x < 4; ++x)
                        bitmap.SetPixel(x, y, Color.FromArgb(10 + x, 100 + y, 200 + x + y));
                using (Image image = bitmap.ToImage())
                using (Bitmap back = image.ToBitmap())
                    for (int y = 0; y < 3; ++y)
                        for (int x = 0; x < 4; ++x)
                        {
                            // Planes 0, 1 and 2 of the image hold red, green and blue in that
                            // order.
                            Assert.Equal(new double[] { 10 + x, 100 + y, 200 + x + y }, image.GetPixel(x, y));
                            Assert.Equal(bitmap.GetPixel(x, y).ToArgb(), back.GetPixel(x, y).ToArgb());
                        }
            }
        }

        [Fact]
        public void BitmapSizeKeepsTheAspectRatioWhenOneSideIsZeroAndBadSizesTypesAndFormatsAreRejected()
        {
            using (var image = new Image(8, 4, 1))
            {
                // For the 8 x 4 image, width 0 with height 2 gives width 8 * 2 / 4 = 4, and width
                // 2 with height 0 gives height 4 * 2 / 8 = 1.
                using (Bitmap b = image.ToBitmap(0, 2, HighBitScaleMode.Default)) Assert.Equal(new Size(4, 2), b.Size);
                using (Bitmap b = image.ToBitmap(2, 0, HighBitScaleMode.Default)) Assert.Equal(new Size(2, 1), b.Size);
                Assert.Throws<ArgumentOutOfRangeException>(() => image.ToBitmap(-1, 2, HighBitScaleMode.Default));
                // Asking this image for ushort pixels throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => image.ToPixelBuffer<ushort>(RawPixelBufferLayout.Planar));
            }
            // Scan0 stays zero; converting this RGB565 description is expected to throw
            // NotImplementedException.
            var rgb565 = new BitmapData { Width = 2, Height = 2, Stride = 4, PixelFormat = PixelFormat.Format16bppRgb565 };
            Assert.Throws<NotImplementedException>(() => rgb565.ToCvbWrappedImage());
        }
    }
}
