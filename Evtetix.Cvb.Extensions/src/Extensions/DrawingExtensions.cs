/*
 * Extension methods bridging System.Drawing and this library's image and geometry types. The
 * DrawImage overloads fill in defaults step by step and all end in the full overload, which takes
 * a device context from the Graphics, hands it to a native rendering call and releases it
 * afterwards. ToImage locks a Bitmap's pixels and wraps that memory through ToCvbWrappedImage,
 * whose layout comes from GetPixelFormatInfo. It copies the result before unlocking. The remaining
 * methods convert points, sizes and colors between the two type families.
 */
namespace Evtetix.Cvb.Extensions
{
    using System;
    using System.Drawing;
    using Image = Evtetix.Cvb.Image;

    /// <summary>
    /// Contains a set of drawing extensions for <see cref="Graphics"/> and conversions from <see cref="System.Drawing"/> types.
    /// </summary>
    public static class DrawingExtensions
    {
        /// <summary>
        /// Zero-width or zero-height rectangles draw nothing. Mode Default uses ImageToDCEx
        /// with the mode passed on; every other mode uses ImageToDC, which takes no mode.
        /// </summary>
        public static void DrawImage(this Graphics dc, Image img, Rect sourceRect, Rect targetRect, PlaneConfiguration planes, double gain, int offset, HighBitScaleMode mode)
        {
            if (dc == null || img == null) { throw new ArgumentNullException(); }
            if (sourceRect.Width == 0 || sourceRect.Height == 0) { return; }
            if (targetRect.Width == 0 || targetRect.Height == 0) { return; }
            if (mode != HighBitScaleMode.Default)
            {
                ImgLib.ImageToDC(img.Handle, dc.GetHdc(), targetRect.Left, targetRect.Top, sourceRect.Left, sourceRect.Top, sourceRect.Right, sourceRect.Bottom, targetRect.Width, targetRect.Height, planes.RedPlane, planes.GreenPlane, planes.BluePlane, gain, offset);
            }
            else
            {
                ImgLib.ImageToDCEx(img.Handle, dc.GetHdc(), targetRect.Left, targetRect.Top, sourceRect.Left, sourceRect.Top, sourceRect.Right, sourceRect.Bottom, targetRect.Width, targetRect.Height, planes.RedPlane, planes.GreenPlane, planes.BluePlane, gain, offset, (int)mode);
            }
            // While GetHdc's handle is held, the Graphics refuses other drawing, so this release
            // must follow the native call before the Graphics is used again.
            dc.ReleaseHdc();
        }

        public static void DrawImage(this Graphics dc, Image img, Rect sourceRect, Rect targetRect, HighBitScaleMode mode)
        {
            // Uses the planes PlaneConfiguration picks for this image, a gain of 1.0 and an offset
            // of 0.
            dc.DrawImage(img, sourceRect, targetRect, new PlaneConfiguration(img), 1.0, 0, mode);
        }

        public static void DrawImage(this Graphics dc, Image img, Rect targetRect, HighBitScaleMode mode)
        {
            // Draws the whole image, taking its bounds as the source rectangle.
            dc.DrawImage(img, img.Bounds, targetRect, mode);
        }

        public static void DrawImage(this Graphics dc, Image img, HighBitScaleMode mode)
        {
            // The image bounds serve as both source and target, so the picture is drawn at its own
            // size and at its bounds' position.
            dc.DrawImage(img, img.Bounds, mode);
        }

        public static Image ToImage(this Bitmap bitmap)
        {
            if (bitmap == null) { throw new ArgumentNullException("bitmap"); }
            // Locks the whole bitmap read-only in its native pixel format, so nothing is converted
            // and GetPixelFormatInfo sees the real format.
            var btmData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
            try
            {
                // The wrapper points straight into the locked bits. Copy must finish and the
                // wrapper be disposed before UnlockBits in the finally block frees that memory.
                // The finally block also unlocks when an unsupported format throws.
                using (WrappedImage wrpImg = btmData.ToCvbWrappedImage())
                {
                    return wrpImg.Copy();
                }
            }
            finally
            {
                bitmap.UnlockBits(btmData);
            }
        }

        public static Size2D ToSize2D(this Size sz)
        {
            return new Size2D(sz.Width, sz.Height);
        }

        /// <summary>
        /// Not an extension method. Math.Round rounds halves to even, so a SizeF of 2.5 x 3.5
        /// becomes 2 x 4.
        /// </summary>
        public static Size2D ToSize2D(SizeF sz)
        {
            return new Size2D((int)Math.Round(sz.Width), (int)Math.Round(sz.Height));
        }

        public static WrappedImage ToCvbWrappedImage(this System.Drawing.Imaging.BitmapData bmData)
        {
            // Computed in long so that large bitmaps don't overflow int: a stride of 40000 bytes
            // times 60000 rows is 2.4 billion.
            long memsize = (long)bmData.Stride * bmData.Height;
            WrappedImage.PixelFormatInfo fmtInfo = GetPixelFormatInfo(bmData.PixelFormat);
            // The first pixel's address is Scan0 plus the format's base offset. The bitmap's own
            // row stride is passed on, so row padding is kept.
            return new WrappedImage(new IntPtr(bmData.Scan0.ToInt64() + fmtInfo.BaseOffset), memsize, bmData.Width, bmData.Height, fmtInfo.DataType, fmtInfo.BitsPerPixel, fmtInfo.PixelStride, bmData.Stride, 1, fmtInfo.PlaneOrder);
        }

        private static WrappedImage.PixelFormatInfo GetPixelFormatInfo(System.Drawing.Imaging.PixelFormat pixFormat)
        {
            switch (pixFormat)
            {
                // The palette is not applied; the raw 8-bit index values become the single plane.
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                    return new WrappedImage.PixelFormatInfo {
                        DataType = PixelDataType.UInt,
                        BitsPerPixel = 8,
                        PixelStride = 1,
                        BaseOffset = 0,
                        PlaneOrder = new int[] { 0 }
                    };
                // GDI+ stores these pixels blue first, so plane order 2, 1, 0 reads red, green and
                // blue from the reversed byte positions.
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return new WrappedImage.PixelFormatInfo
                    {
                        DataType = PixelDataType.UInt,
                        BitsPerPixel = 8,
                        PixelStride = 3,
                        BaseOffset = 0,
                        PlaneOrder = new int[] { 2, 1, 0 }
                    };
                // Both 32-bit formats use a pixel stride of 4, skipping the fourth byte, and
                // expose only the three color planes.
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb: // fall-through
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    return new WrappedImage.PixelFormatInfo
                    {
                        DataType = PixelDataType.UInt,
                        BitsPerPixel = 8,
                        PixelStride = 4,
                        BaseOffset = 0,
                        PlaneOrder = new int[] { 2, 1, 0 }
                    };
                // 16 bits per channel, with three channels in each 6-byte pixel.
                case System.Drawing.Imaging.PixelFormat.Format48bppRgb:
                    return new WrappedImage.PixelFormatInfo
                    {
                        DataType = PixelDataType.UInt,
                        BitsPerPixel = 16,
                        PixelStride = 6,
                        BaseOffset = 0,
                        PlaneOrder = new int[] { 2, 1, 0 }
                    };
                // As in the 32-bit case, the 8-byte stride skips the alpha channel and only three
                // planes are listed.
                case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
                    return new WrappedImage.PixelFormatInfo
                    {
                        DataType = PixelDataType.UInt,
                        BitsPerPixel = 16,
                        PixelStride = 8,
                        BaseOffset = 0,
                        PlaneOrder = new int[] { 2, 1, 0 }
                    };
                // Any other format, such as a 1-bit or 16-bit one, throws NotImplementedException
                // naming the format.
                default:
                    throw new NotImplementedException(string.Format(Properties.Messages.PixelFormatNotSupported, pixFormat.ToString()));
            }
        }

        public static Point2Dd ToPoint2Dd(this PointF p)
        {
            return new Point2Dd(p.X, p.Y);
        }

        public static Point2Dd ToPoint2Dd(this Point p)
        {
            return new Point2Dd(p.X, p.Y);
        }

        public static Point2D ToPoint2D(this Point p)
        {
            return new Point2D(p.X, p.Y);
        }

        public static Size2Dd ToSize2Dd(this SizeF sz)
        {
            return new Size2Dd(sz.Width, sz.Height);
        }

        public static RgbColor ToColor(this Color clr)
        {
            // ToArgb packs alpha, red, green and blue into one int, and RgbColor is built from
            // that value.
            return RgbColor.FromArgb(clr.ToArgb());
        }
    }
}
