/*
 * Tests the Foundation algorithms on tiny images whose expected pixels can be worked out by hand:
 * histogram helpers, lookup tables, blob search, morphology, the Gaussian pyramid, thresholds,
 * FFT, moments, bitwise and scale operations, geometric transforms, colour conversion, test-image
 * generators and OPC UA node id checks. Drawn builds 8 bit images from filled rectangles and Px
 * reads one pixel as a double. The tests share no state, and each disposes its images.
 */
using System;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Foundation;
using Evtetix.Cvb.Foundation.OpcUa;
using Xunit;

namespace Evtetix.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void HistogramFilterCorrelatesWithRepeatedBorderBins()
        {
            // The histogram's border bins are repeated, giving 1,1,2,4,4, and the kernel -1,0,1 is
            // correlated with it: bin 0 is -1+2 = 1, bin 1 is -1+4 = 3 and bin 2 is -2+4 = 2.
            Assert.Equal(new[] { 1.0, 3.0, 2.0 }, new[] { 1, 2, 4 }.Filter(new[] { -1.0, 0.0, 1.0 }));
            // A kernel longer than the histogram throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1, 2 }.Filter(new double[3]));
        }

        [Fact]
        public void PeaksComeHighestFirstAndAtLeastMinDiffApart()
        {
            var histogram = new int[30];
            histogram[5] = 10;
            histogram[20] = 20;
            // With a minimum distance of 1, bin 20 (value 20) and bin 5 (value 10) come first and
            // bin 12 follows. With 10, bin 12 is dropped, because it is 8 from bin 20 and 7 from
            // bin 5, while 20 and 5 are 15 apart. An all-zero histogram gives no peaks, and a
            // first argument of 31 on 30 bins throws.
            Assert.Equal(new[] { 20, 5, 12 }, histogram.FindPeaks(1, 1));
            Assert.Equal(new[] { 20, 5 }, histogram.FindPeaks(1, 10));
            Assert.Empty(new int[8].FindPeaks(2, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => histogram.FindPeaks(31, 1));
        }

        [Fact]
        public void SumBetweenIncludesBothLimits()
        {
            // Both limits count: indices 1 and 2 give 2 + 4 = 6, so on a two-item array an upper
            // limit of 2 is out of range.
            Assert.Equal(6, new[] { 1, 2, 4, 8 }.SumBetween(1, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => new long[] { 1, 2 }.SumBetween(0, 2));
        }

        [Fact]
        public void LookupTablesAreCheckedBeforeTheNativeCall()
        {
            using (var mono16 = new Image(2, 2, 1, PixelDataType.UInt, 16))
            using (var mono8 = new Image(2, 2, 1))
            {
                // A 16 bit plane with an int table throws CvbException; for an 8 bit plane a table
                // of 255 instead of 256 entries, or the undefined interpolation value 7, throws
                // ArgumentException.
                Assert.Throws<CvbException>(() => Lut.Apply(mono16.Planes[0], new int[256]));
                Assert.Throws<ArgumentException>(() => Lut.Apply(mono8.Planes[0], new byte[255]));
                Assert.Throws<ArgumentException>(() => Lut.Apply(mono8.Planes[0], new LutLevel[0], (LutInterpolation)7));
                // The plane is kept after its image is disposed, and using it then throws
                // ObjectDisposedException.
                var plane = mono8.Planes[0];
                mono8.Dispose();
                Assert.Throws<ObjectDisposedException>(() => Lut.Apply(plane, new LutLevel[0], LutInterpolation.Linear));
            }
        }

        /// <summary>An 8 bit image of w x h zeros with the given rectangles filled.</summary>
        static Image Drawn(int w, int h, params (Rect area, double value)[] rects)
        {
            var img = new Image(w, h);
            // Rect is given as left, top, right, bottom with both ends included, so Rect(2, 3, 4,
            // 4) covers 3 x 2 = 6 pixels.
            foreach (var (area, value) in rects)
                img.Initialize(area, value);
            return img;
        }

        static double Px(Image img, int x, int y, int plane = 0) => img.Planes[plane].GetPixel(x, y);

        [Fact]
        public void BlobSearchLabelsConnectedPixelsLargestFirst()
        {
            using (var img = Drawn(20, 16, (new Rect(2, 3, 4, 4), 200), (new Rect(10, 8, 13, 11), 255)))
            {
                // Both the 200 and the 255 rectangles lie in the 128 to 255 range, so both become
                // blobs.
                var blobs = Blob.BinarizeAndSearchAll(img.Planes[0], 128, 255);
                // The 4 x 4 block from (10,8) to (13,11) has 16 pixels and centre (11.5, 9.5), so
                // it comes before the 6-pixel block.
                Assert.Equal(new[] { 16.0, 6.0 }, new[] { blobs[0].Size, blobs[1].Size });
                Assert.Equal(new Point2Dd(11.5, 9.5), blobs[0].Center);
                Assert.Equal(new Rect(2, 3, 4, 4), blobs[1].BoundingBox);
                // The size filter from 1 to 10 keeps only the 6-pixel blob, whose centre is (3,
                // 3.5).
                var small = Blob.BinarizeAndSearch(img.Planes[0], 128, 255, new BlobFilterBuilder().WithSizeFilter(1, 10).Build());
                Assert.Equal(new Point2Dd(3, 3.5), Assert.Single(small).Center);
            }
        }

        [Fact]
        public void MorphologyTakesMaxAndMinOverTheMaskAndThePyramidSmoothes()
        {
            using (var dot = Drawn(9, 9, (new Rect(4, 4, 4, 4), 255)))
            using (var grown = Morphology.Dilate(dot, MorphologyMask.Rectangular, new Size2D(3, 3)))
            using (var shrunk = Morphology.Erode(grown, MorphologyMask.Cross, new Size2D(3, 3)))
            using (var down = GaussianPyramid.Down(grown))
            {
                // The single pixel at (4,4), dilated by a 3 x 3 rectangle, becomes the block from
                // (3,3) to (5,5), so (6,4) stays 0.
                Assert.Equal(new[] { 255.0, 255.0, 0.0 }, new[] { Px(grown, 3, 5), Px(grown, 5, 3), Px(grown, 6, 4) });
                // Eroding with a cross keeps (4,4), whose four neighbours are all in the block,
                // and clears (3,4), whose left neighbour (2,4) is 0.
                Assert.Equal(new[] { 255.0, 0.0 }, new[] { Px(shrunk, 4, 4), Px(shrunk, 3, 4) });
                // Going down one level turns 9 pixels into 5 in each direction.
                Assert.Equal(new Size2D(5, 5), down.Size);
                // The expected value is 255 scaled by 0.875 in x and again in y, 195.2, rounded to
                // 195.
                Assert.Equal(Math.Round(255 * 0.875 * 0.875), Px(down, 2, 2));
            }
        }

        [Fact]
        public void ThresholdsComparePixelsWithTheirLimits()
        {
            using (var ramp = TestImages.Ramp(new Size2D(8, 1), 1, TestImageDataType.Unsigned8, Axis.X))
            using (var above = Threshold.Static(ramp, new[] { 4.0 }, StaticThresholding.Greater))
            using (var band = Threshold.RangeThreshold(ramp.Planes[0], new ValueRange<int>(2, 5)))
            {
                // The 8 x 1 ramp holds 0 to 7; only 5, 6 and 7 are greater than 4, and the range 2
                // to 5 includes both limits.
                Assert.Equal(new[] { 0.0, 0, 0, 0, 0, 255, 255, 255 }, Enumerable.Range(0, 8).Select(x => Px(above, x, 0)));
                Assert.Equal(new[] { 0.0, 0, 255, 255, 255, 255, 0, 0 }, Enumerable.Range(0, 8).Select(x => Px(band, x, 0)));
            }
        }

        [Fact]
        public void FftOfACosineHasItsAmplitudeAtItsFrequencyAndTurnsBack()
        {
            using (var img = new Image(16, 4))
            {
                // Four cosine periods over 16 columns, around 100 with amplitude 50; each column
                // is filled on all four rows.
                for (int x = 0; x < 16; x++)
                    img.Initialize(new Rect(x, 0, x, 3), 100 + 50 * Math.Cos(2 * Math.PI * 4 * x / 16));
                using (var fft = Fft.Forward(img.Planes[0], FftNormalization.Forward, FftWindow.None))
                using (var amplitude = fft.ToAmplitudeImage())
                using (var back = Fft.Inverse(fft))
                {
                    // With forward normalisation bin 0 holds the mean 100, and bin 4 and its
                    // mirror bin 12 each hold half the amplitude, 25, while bin 1 is empty.
                    Assert.Equal(new[] { 100.0, 0, 25, 25 }, new[] { 0, 1, 4, 12 }.Select(x => Math.Round(Px(amplitude, x, 0), 3)));
                    Assert.Equal(Px(img, 3, 2), Px(back, 3, 2), 3);
                }
            }
        }

        [Fact]
        public void MomentsAreSumsOverThePixels()
        {
            // Rect(3, 5, 6, 6) is 4 x 2 = 8 pixels of value 1, so m00 is 8 and the mean x is 4.5.
            // mu20 is 2 x (2.25+0.25+0.25+2.25) = 10 and mu02 is 4 x (0.25+0.25) = 2, and the
            // first Hu moment is (10+2)/8^2.
            using (var img = Drawn(12, 10, (new Rect(3, 5, 6, 6), 1)))
            using (var moments = ImageMoments.Calculate(img.Planes[0]))
            {
                double m00 = moments.CalculateGetSpatialMoment(MomentsOrder.Order0, MomentsOrder.Order0, MomentsNormalization.Unnormalized);
                Assert.Equal(8, m00);
                Assert.Equal(4.5, moments.CalculateGetSpatialMoment(MomentsOrder.Order1, MomentsOrder.Order0, MomentsNormalization.Unnormalized) / m00);
                Assert.Equal(10, moments.CalculateCentralMoment(MomentsOrder.Order2, MomentsOrder.Order0, MomentsNormalization.Unnormalized), 9);
                Assert.Equal((10 + 2) / 64.0, moments.CaltulateHuMoments().M1, 9);
            }
        }

        [Fact]
        public void LookupBitwiseAndScaleMapEachPixel()
        {
            using (var ramp = TestImages.Ramp(new Size2D(16, 1), 1, TestImageDataType.Unsigned8, Axis.X))
            using (var inverted = Lut.Apply(ramp.Planes[0], Enumerable.Range(0, 256).Select(v => (byte)(255 - v)).ToArray()))
            using (var linear = Lut.Apply(ramp.Planes[0], new[] { new LutLevel(0, 0), new LutLevel(10, 100) }, LutInterpolation.Linear))
            using (var masked = Bitwise.And(ramp, 0x0C))
            using (var wide = new Image(2, 1, 1, PixelDataType.UInt, 16))
            {
                // At x = 13 the inverting table gives 255-13 = 242. The levels (0,0) and (10,100)
                // give 30 at x = 3 and stay at 100 past the last level at x = 12. 13 AND 0x0C is
                // 12.
                Assert.Equal(new[] { 242.0, 30, 100, 12 }, new[] { Px(inverted, 13, 0), Px(linear, 3, 0), Px(linear, 12, 0), Px(masked, 13, 0) });
                wide.Initialize(65535);
                // The full-scale 16 bit value 65535 scales to the 8 bit maximum 255.
                using (var narrow = Scale.To8BppUnsigned(wide))
                    Assert.Equal(255, Px(narrow, 1, 0));
            }
        }

        [Fact]
        public void RotationTurnsTheContentCounterClockwise()
        {
            // One pixel of 200 in the top right corner (3,0) of a 4 x 3 image.
            using (var img = Drawn(4, 3, (new Rect(3, 0, 3, 0), 200)))
            using (var turned = Transform2D.Rotate(img, Angle.FromDegrees(90)))
            using (var mirrored = Transform2D.Mirror(img, Axis.X))
            {
                // Rotating by 90 degrees swaps the size to 3 x 4 and brings the corner pixel to
                // (0,0); mirroring on Axis.X also moves it from x = 3 to x = 0.
                Assert.Equal(new Size2D(3, 4), turned.Size);
                Assert.Equal(new[] { 200.0, 0 }, new[] { Px(turned, 0, 0), Px(turned, 2, 3) });
                Assert.Equal(200, Px(mirrored, 0, 0));
            }
        }

        [Fact]
        public void ColourConversionsFollowTheModelFormulas()
        {
            using (var rgb = new Image(2, 1, 3))
            {
                // Pixel 0 is pure red and pixel 1 pure green.
                rgb.Initialize(new Rect(0, 0, 0, 0), 255, 0, 0);
                rgb.Initialize(new Rect(1, 0, 1, 0), 0, 255, 0);
                using (var hsv = Evtetix.Cvb.Foundation.ConvertColorSpace.ToHSV(rgb))
                using (var mono = Evtetix.Cvb.Foundation.ConvertColorSpace.ToMono(rgb))
                {
                    // Hue runs over 0 to 255 for a full circle, so red is 0 and green's 120
                    // degrees give 85, with saturation and value both 255.
                    Assert.Equal(new[] { 0.0, 85, 255, 255 }, new[] { Px(hsv, 0, 0), Px(hsv, 1, 0), Px(hsv, 1, 0, 1), Px(hsv, 1, 0, 2) });
                    // Mono weights red by 0.299 and green by 0.587: 255 x 0.299 = 76.2 gives 76
                    // and 255 x 0.587 = 149.7 gives 150.
                    Assert.Equal(new[] { 76.0, 150 }, new[] { Px(mono, 0, 0), Px(mono, 1, 0) });
                }
            }
        }

        [Fact]
        public void TestImagesAreDrawnFromTheirParametersInFoundationsFloatType()
        {
            using (var ramp = TestImages.Ramp(new Size2D(5, 3), 1, TestImageDataType.Float32, Axis.X | Axis.Y, 10, 2))
            using (var rings = TestImages.Jaehne(new Size2D(9, 9), 1, TestImageDataType.Unsigned8))
            using (var made = new Image(1, 1, 1, PixelDataType.Float, 32))
            {
                // With offset 10 and step 2 on both axes, pixel (4,2) is 10 + 2 x (4+2) = 22.
                Assert.Equal(10 + 2 * (4 + 2), Px(ramp, 4, 2));
                Assert.Equal(DataTypes.Float32Bpp, ramp.Planes[0].DataType);
                Assert.Equal(DataTypes.Float32Bpp, made.Planes[0].DataType);
                // The 9 x 9 rings have 128 at the centre (4,4), and columns 1 and 7, each 3 from
                // the centre, hold equal values.
                Assert.Equal(128, Px(rings, 4, 4));
                Assert.Equal(Px(rings, 1, 4), Px(rings, 7, 4));
            }
        }

        [Fact]
        public void NodeIdsCheckNamespaceAndIdentifierRanges()
        {
            // A negative namespace, an identifier of 2^32 or more and Guid.Empty are out of range,
            // and a null string identifier is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumericNodeId(-1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumericNodeId(1, 1L << 32));
            Assert.Throws<ArgumentOutOfRangeException>(() => new GuidNodeId(0, Guid.Empty));
            Assert.Throws<ArgumentNullException>(() => new StringNodeId(1, null));
        }
    }
}
