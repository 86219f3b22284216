/*
 * Checks platform helpers and core objects: the data directory taken from the environment, file
 * name translation, default image and license file settings, StopWatch, composite membership,
 * plane enumeration and PFNC buffer layout of images, cancellation tokens, undistortion filters
 * built from a JSON lens, and pixel format conversion from RGB to Mono16 and from Bayer to RGB.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;
using Xunit;
using Core = Cvb.Core;
using Classic = Cvb.Utilities;

namespace Evtetix.Tests
{
    public class CoreObjectTests
    {
        /// <summary>
        /// Focal length 20 on both axes, centre (20, 20) and one radial coefficient of 0.1. On a 41
        /// x 41 image that centre is the middle pixel.
        /// </summary>
        const string Lens = "{\"fx\": 20, \"fy\": 20, \"cx\": 20, \"cy\": 20, \"k1\": 0.1}";

        [Fact]
        public void DirectoriesAndSettingsComeFromTheEnvironmentAndAreReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), file;
            // DataPath and the %CVB_DATA_DIR% expansion both follow this variable. It is cleared
            // in finally so later code sees the default again.
            Environment.SetEnvironmentVariable("CVCUTILITIES_DATA_DIR", dir);
            try
            {
                Assert.Equal(dir, SystemInfo.DataPath);
                Assert.True(Classic.TranslateFileName("%CVB_DATA_DIR%/a.bmp", out file, 300));
                Assert.Equal(dir + "/a.bmp", file);
            }
            finally { Environment.SetEnvironmentVariable("CVCUTILITIES_DATA_DIR", null); }
            Assert.True(File.Exists(Path.Combine(SystemInfo.InstallPath, "libCVCUtilities.so")));
            // file still holds the expanded path, and it is read back unchanged as the default
            // image file.
            Assert.True(Classic.SetDefaultImageFile(file));
            Assert.True(Classic.GetDefaultImageFile(out string back, 300));
            Assert.Equal(file, back);
            // No license file is reported here.
            Assert.False(Classic.GetLicenseFile(out string _, 300));
        }

        [Fact]
        public void StopWatchMeasuresFromItsLastStart()
        {
            using (var watch = new StopWatch())
            {
                // The watch runs from construction, so the first reading is at least the 40 ms
                // slept. The upper bound only guards against a stalled clock.
                Thread.Sleep(40);
                double first = watch.TimeSpan.TotalMilliseconds;
                Assert.InRange(first, 40, 20000);
                // Start measures afresh, so the new reading cannot exceed the first.
                watch.Start();
                Assert.InRange(watch.TimeSpan.TotalMilliseconds, 0, first);
            }
        }

        [Fact]
        public void CompositeHoldsTheInsertedImageAndPlanesPointIntoItsPixels()
        {
            using (var img = new Image(5, 4, 3))
            using (var composite = new Composite(CompositePurpose.Custom))
            {
                // Rect(3, 2, 3, 2) is the single pixel (3, 2), set to 11, 22 and 33 in the three
                // planes.
                img.Initialize(new Rect(3, 2, 3, 2), 11, 22, 33);
                composite.Add(img);
                Assert.Same(img, composite[0]);
                // Adding the image again and removing index 1 leaves the first entry in place.
                composite.Add(img);
                composite.RemoveAt(1);
                Assert.Same(img, composite[0]);
                Assert.Equal(CompositePurpose.Custom, composite.Purpose);
                var planes = PlaneEnumerator.FromHandle(img.Handle, ShareObject.No);
                Assert.Equal(3, planes.Count);
                var g = planes[1];
                Assert.Equal(PlaneRole.PixRGB_G, g.Role);
                // Pixel (3, 2) of the green plane is at base + 3 * x increment + 2 * y increment,
                // where 22 was written.
                long at = g.BasePtr.ToInt64() + 3 * g.GetIncrement(0).ToInt64() + 2 * g.GetIncrement(1).ToInt64();
                Assert.Equal(22, System.Runtime.InteropServices.Marshal.ReadByte(new IntPtr(at)));
                // Lengths along dimensions 0 and 1 are the width 5 and the height 4.
                Assert.Equal(new long[] { 5, 4 }, new[] { g.GetLength(0), g.GetLength(1) });
                composite.RemoveAt(0);
                Assert.Empty(composite);
                planes.Dispose();
            }
        }

        [Fact]
        public void ImageCompositesAreFixedAndIndicesAreChecked()
        {
            using (var img = new Image(2, 2))
            using (var parts = Composite.FromObject(img))
            using (var other = new Image(2, 2))
            {
                // A composite over an image is fixed: Add fails with NotSupported, and index 1
                // fails with InvalidIndex.
                Assert.Equal(ErrorCodes.NotSupported, Assert.Throws<CvbException>(() => parts.Add(other)).NativeErrorCode);
                Assert.Equal(ErrorCodes.InvalidIndex, Assert.Throws<CvbException>(() => parts[1]).NativeErrorCode);
            }
        }

        [Fact]
        public void ImagesAreBuffersInThePfncLayoutOfTheirPlanes()
        {
            using (var img = new Image(6, 3, 3))
            using (var buffer = PfncBuffer.FromHandle(img.Handle, ShareObject.Yes))
            {
                // A 6 x 3 three-plane image is RGB8_Planar, with lengths 6, 3, 3. The plane
                // increment is 6 * 3 = 18 bytes and the total is 18 * 3 = 54.
                Assert.Equal(PfncFormat.RGB8_Planar, buffer.PfncFormat);
                Assert.Equal("RGB8_Planar", PfncFormatValue.ToString(buffer.PfncFormat));
                Assert.Equal(3, buffer.Rank);
                Assert.Equal(new long[] { 6, 3, 3 }, Enumerable.Range(0, 3).Select(buffer.GetLength));
                Assert.Equal(18, buffer.GetIncrement(2).ToInt64());
                Assert.Equal(54, buffer.Size);
            }
        }

        [Fact]
        public void TokenIsCancelledByItsSource()
        {
            using (var source = new CvbCancellationTokenSource())
            {
                Assert.False(source.Token.IsCancelled);
                source.Cancel();
                Assert.True(source.Token.IsCancelled);
            }
        }

        [Fact]
        public void UndistortionFilterIsACameraMatrixTransformation()
        {
            using (var filter = UndistortImageFilter.Create(Lens, new Size2D(41, 41), false))
            {
                // The filter is a Matrix3x3 transformation whose coefficients are the camera
                // matrix of Lens row by row: fx 0 cx, 0 fy cy, 0 0 1.
                Assert.True(Core.IsTransformation(filter.Handle));
                Assert.Equal(0, Core.TGetKind(filter.Handle, out Core.KindOfTransform kind));
                Assert.Equal(Core.KindOfTransform.Matrix3x3, kind);
                Assert.Equal(0, Core.TGetCoefficients(filter.Handle, out double[] k));
                Assert.Equal(new double[] { 20, 0, 20, 0, 20, 20, 0, 0, 1 }, k);
                // Changing cx to 25 comes back on the next read.
                k[2] = 25;
                Assert.Equal(0, Core.TSetCoefficients(filter.Handle, k));
                Assert.Equal(0, Core.TGetCoefficients(filter.Handle, out double[] back));
                Assert.Equal(25, back[2]);
                // An 8-element array is refused with an error code.
                Assert.Equal(global::Cvb.Error.CVC_ERROR(22), Core.TSetCoefficients(filter.Handle, new double[8]));
            }
        }

        [Fact]
        public void UndistortionResamplesAtTheDistortedPositions()
        {
            // I(x, y) = 4x + 10. Target (30, 20): xn = (30 - 20) / 20 = 0.5, r2 = 0.25, the source x is
            // 20 + 20 * 0.5 * (1 + 0.1 * 0.25) = 30.25, so the value is 4 * 30.25 + 10 = 131.
            using (var img = new Image(41, 41))
            {
                // Each column x is a one-pixel-wide rectangle from row 0 to 40 filled with 4x +
                // 10, so a value depends only on x.
                for (int x = 0; x < 41; x++) img.Initialize(new Rect(x, 0, x, 40), 4 * x + 10);
                using (var filter = UndistortImageFilter.Create(Lens, img.Size, false))
                using (var result = filter.Undistort(img))
                {
                    Assert.Equal(img.Size, filter.OutputSize);
                    Assert.Equal(131, result.Planes[0].GetPixel(new Point2D(30, 20)));
                    // At (40, 20): xn = 1, r2 = 1, and the source x is 20 + 20 * 1.1 = 42, outside
                    // the 41-pixel image, so the pixel is 0.
                    Assert.Equal(0, result.Planes[0].GetPixel(new Point2D(40, 20)));
                }
                // Cropping keeps the width under 41, so every output pixel is sampled inside the
                // source and none is 0.
                using (var cropped = UndistortImageFilter.Create(Lens, img.Size, true))
                using (var result = cropped.Undistort(img))
                {
                    Assert.InRange(cropped.OutputSize.Width, 1, 40);
                    for (int y = 0; y < result.Height; y++)
                        for (int x = 0; x < result.Width; x++)
                            Assert.NotEqual(0, result.Planes[0].GetPixel(new Point2D(x, y)));
                }
            }
            // A lens text that is not JSON throws.
            Assert.Throws<CvbException>(() => UndistortImageFilter.Create("fx=20 fy=20", new Size2D(4, 4), false));
        }

        [Fact]
        public void ConverterWeighsColourIntoWiderMono()
        {
            // mono = round(0.3 * 100 + 0.59 * 50 + 0.11 * 200) = 82, eight bits wider: 82 * 256
            using (var rgb = Image.FromPixelFormat(4, 2, PfncFormat.RGB8))
            using (var mono = Image.FromPixelFormat(4, 2, PfncFormat.Mono16))
            using (var converter = new PixelFormatConverter(PfncFormat.RGB8, PfncFormat.Mono16))
            {
                // All eight pixels get red 100, green 50 and blue 200.
                rgb.Initialize(100, 50, 200);
                converter.Execute(rgb, mono);
                Assert.Equal(16, mono.Planes[0].DataType.BitsPerPixel);
                // 82 * 256 = 20992.
                Assert.Equal(82 * 256, mono.Planes[0].GetPixel(new Point2D(3, 1)));
                // Swapping source and target fails, since the converter was built for RGB8 to
                // Mono16.
                Assert.Throws<CvbException>(() => converter.Execute(mono, rgb));
            }
        }

        [Fact]
        public void BayerMosaicIsInterpolatedPerColour()
        {
            using (var raw = Image.FromPixelFormat(4, 4, PfncFormat.BayerRG8))
            using (var rgb = Image.FromPixelFormat(4, 4, PfncFormat.RGB8))
            using (var converter = new PixelFormatConverter(PfncFormat.BayerRG8, PfncFormat.RGB8))
            {
                // R G / G B cells: red 200, green 100, blue 50
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 4; x++)
                        raw.Initialize(new Rect(x, y, x, y), (x & 1) + (y & 1) == 0 ? 200 : (x & y & 1) == 1 ? 50 : 100);
                converter.Execute(raw, rgb);
                // (2, 1) is a green site and (3, 3) a blue site. Each colour is uniform across the
                // mosaic, so the interpolated values are exactly 200, 100 and 50.
                Assert.Equal(new double[] { 200, 100, 50 }, rgb.GetPixel(2, 1));
                Assert.Equal(new double[] { 200, 100, 50 }, rgb.GetPixel(3, 3));
            }
        }
    }
}
