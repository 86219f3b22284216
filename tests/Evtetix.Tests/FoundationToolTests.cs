using System;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Foundation;
using Xunit;

namespace Evtetix.Tests
{
    public class FoundationToolTests
    {
        static void Put(Image img, int x, int y, params double[] values) => img.Initialize(new Rect(x, y, x, y), values);

        [Fact]
        public void EdgeIsFoundAtTheDrawnStep()
        {
            using (var img = new Image(40, 10))
            {
                img.Initialize(10);
                img.Initialize(new Rect(25, 0, 39, 9), 200);
                var plane = img.Planes[0];
                var edge = Edge.FindFirst(plane, EdgeSearchMode.Contrast, EdgeType.Positive, 50);
                Assert.Equal((25.0, 4.5, 190.0, EdgeType.Positive), (edge.X, edge.Y, edge.Quality, edge.Type));
                Assert.Equal(24.5, Edge.FindFirst(plane, EdgeSearchMode.ContrastSubPixel, EdgeType.Positive, 50).X);
                Assert.Equal(24.5, Edge.FindFirst(plane, EdgeSearchMode.IntensitySubPixel, EdgeType.Positive, 105).X);
                Assert.Equal(EdgeResult.Empty, Edge.FindFirst(plane, EdgeSearchMode.Contrast, EdgeType.Negative, 50));
            }
        }

        [Fact]
        public void BayerImageConvertsBackToTheColoursPutIn()
        {
            using (var rgb = new Image(4, 4, 3))
            {
                rgb.Initialize(200, 100, 50);
                using (var bayer = BayerConversion.ToBayer(rgb, BayerPattern.RedGreen))
                {
                    Assert.Equal(new[] { 200.0, 100, 100, 50 }, new[] { (0, 0), (1, 0), (0, 1), (1, 1) }.Select(p => bayer.Planes[0].GetPixel(p.Item1, p.Item2)));
                    Put(bayer, 2, 0, 100); // a darker red right of the green at (1, 0)
                    using (var back = BayerConversion.ToRgb(bayer, BayerPattern.RedGreen, RgbConversion.Linear))
                    {
                        Assert.Equal(new[] { 200.0, 100, 50 }, back.GetPixel(0, 0));
                        Assert.Equal(new[] { 150.0, 100, 50 }, back.GetPixel(1, 0));
                    }
                }
            }
        }

        [Fact]
        public void PolarisationComesFromTheFourAngleChannels()
        {
            using (var raw = new Image(4, 2))
            {
                raw.Initialize(60); // right cell unpolarised
                // left cell: 90 and 45 in the first line, 135 and 0 in the second
                Put(raw, 0, 0, 20); Put(raw, 1, 0, 70); Put(raw, 0, 1, 50); Put(raw, 1, 1, 100);
                using (var planes = Polarization.ConvertToPlanes(raw, Polarization.Pattern.Square_90_45_135_0, Polarization.ImageResolution.Half))
                using (var stokes = Polarization.CalculateStokesImage(planes))
                using (var minReflection = Polarization.CalculateMinReflectionImage(planes))
                {
                    Assert.Equal(new[] { 100.0, 70, 20, 50 }, planes.GetPixel(0, 0));
                    Assert.Equal(new[] { 60.0, 128 + 40, 128 + 10 }, stokes.GetPixel(0, 0));
                    Assert.Equal(new[] { 60.0, 128, 128 }, stokes.GetPixel(1, 0));
                    Assert.Equal(Math.Round(60 - Math.Sqrt(40 * 40 + 10 * 10)), minReflection.Planes[0].GetPixel(0, 0));
                }
            }
        }

        [Fact]
        public void LightMeterCountsThePixelsOfTheArea()
        {
            using (var img = new Image(4, 2))
            {
                var values = new double[] { 10, 10, 10, 20, 20, 30, 40, 100 };
                for (int i = 0; i < values.Length; i++)
                    Put(img, i % 4, i / 4, values[i]);
                var all = HistogramAnalyzer.Create(img)[0];
                Assert.Equal((256, 3L, 2L), (all.Count, all[10], all[20]));
                Assert.Equal((8L, 30.0, 10.0, 10.0, 100.0, 800.0), (all.NumPixels, all.Mean, all.Mode, all.Min, all.Max, all.Variance));
                Assert.Equal(17.5, HistogramAnalyzer.Create(img, new Rect(0, 0, 1, 1))[0].Mean);
            }
        }

        [Fact]
        public void AffineCalibrationIsFittedFromThePatternPoints()
        {
            var measured = new[] { new Point3Dd(0, 0, 0), new Point3Dd(1, 0, 0), new Point3Dd(0, 1, 0), new Point3Dd(0, 0, 1), new Point3Dd(1, 2, 3) };
            var reference = measured.Select(p => new Point3Dd(2 * p.X + 1, p.Y - p.Z + 2, 3 * p.Z)).ToArray();
            var m = Metric.CalculateAffineTransformation(reference, measured);
            var expected = new double[] { 2, 0, 0, 1, 0, 1, -1, 2, 0, 0, 3, 0 };
            for (int i = 0; i < 12; i++)
                Assert.Equal(expected[i], m[i / 4, i % 4], 9);
        }
    }
}
