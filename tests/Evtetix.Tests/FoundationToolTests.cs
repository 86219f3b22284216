/*
 * Exercises image-processing and 3D calibration tools on small synthetic images and clouds whose
 * correct results can be worked out by hand. Put sets single pixels, and PieceZ, PieceLines,
 * FaceCentres and PieceRangeMap describe one stepped twelve-face piece that the last three tests
 * share. Because that piece is fixed in advance, segmentors, calibrators and transformation
 * fitters can be checked against a known mapping. Each test disposes its images through using
 * blocks, and the calibrator test removes its temporary file in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Foundation;
using Xunit;

namespace Evtetix.Tests
{
    public class FoundationToolTests
    {
        /// <summary>
        /// A rectangle whose two corners are both (x, y) covers exactly one pixel, so this sets
        /// that pixel to one value per plane.
        /// </summary>
        static void Put(Image img, int x, int y, params double[] values) => img.Initialize(new Rect(x, y, x, y), values);

        // An AQS-12 piece as a laser profiler sees it: twelve flat faces 8 columns wide, face k at
        // height PieceZ(k) from line 0 to line PieceLines(k) - 1, nothing (0) below.
        static double PieceZ(int k) => 20 + 2 * (5 * k % 12);
        /// <summary>
        /// Because 5 and 7 share no factor with 12, the faces get twelve distinct heights from 20
        /// to 42 and twelve distinct lengths from 10 to 21; for k = 1 the face is at height 30 and
        /// 17 lines long, and for k = 5 it is 21 lines long.
        /// </summary>
        static int PieceLines(int k) => 10 + 7 * k % 12;
        // the centre of face k's planar pixels, which lie half the window size (2) inside the face
        static Point3Dd FaceCentre(int k) => new Point3Dd(8 * k + 3.5, (PieceLines(k) - 1) / 2.0, PieceZ(k));
        /// <summary>
        /// Applying f to the twelve centres in face order lets one helper give expected points
        /// either in map coordinates (identity) or in any transformed frame.
        /// </summary>
        static Point3Dd[] FaceCentres(Func<Point3Dd, Point3Dd> f) => Enumerable.Range(0, 12).Select(k => f(FaceCentre(k))).ToArray();

        /// <summary>
        /// Twelve faces of 8 columns fill the 96 columns, and 24 lines exceed the longest face
        /// (21), so every face has zero rows beneath it.
        /// </summary>
        static Image PieceRangeMap()
        {
            var map = new Image(96, 24, 1, PixelDataType.Float, 32);
            // Zero is written first, so everything below a face reads as no measured range.
            map.Initialize(0);
            // Face k covers columns 8k to 8k + 7 inclusive, since Rect takes corner coordinates
            // rather than a size.
            for (int k = 0; k < 12; k++)
                map.Initialize(new Rect(8 * k, 0, 8 * k + 7, PieceLines(k) - 1), PieceZ(k));
            return map;
        }

        /// <summary>
        /// Rounding to 9 places hides floating-point error in fitted values before exact
        /// comparison, and adding 0 turns a negative zero into positive zero.
        /// </summary>
        static double[] Round(params double[] values) => values.Select(v => Math.Round(v, 9) + 0).ToArray();

        [Fact]
        public void EdgeIsFoundAtTheDrawnStep()
        {
            using (var img = new Image(40, 10))
            {
                img.Initialize(10);
                // A background of 10 with columns 25 to 39 raised to 200 gives one rising step of
                // 190 between columns 24 and 25 on every line.
                img.Initialize(new Rect(25, 0, 39, 9), 200);
                var plane = img.Planes[0];
                var edge = Edge.FindFirst(plane, EdgeSearchMode.Contrast, EdgeType.Positive, 50);
                Assert.Equal((25.0, 4.5, 190.0, EdgeType.Positive), (edge.X, edge.Y, edge.Quality, edge.Type));
                Assert.Equal(24.5, Edge.FindFirst(plane, EdgeSearchMode.ContrastSubPixel, EdgeType.Positive, 50).X);
                // 105 is midway between 10 and 200, so the interpolated intensity crossing also
                // falls at 24.5.
                Assert.Equal(24.5, Edge.FindFirst(plane, EdgeSearchMode.IntensitySubPixel, EdgeType.Positive, 105).X);
                // The image holds only a rising step, so negative searches find nothing, whether
                // they look for the first edge or for all of them.
                Assert.Equal(EdgeResult.Empty, Edge.FindFirst(plane, EdgeSearchMode.Contrast, EdgeType.Negative, 50));
                Assert.Empty(Edge.FindAll(plane, EdgeSearchMode.SecondDerivativeSubPixel, EdgeType.Negative, 50));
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
                    // With the RedGreen pattern the first 2 by 2 cell holds red at (0, 0), green
                    // at (1, 0) and (0, 1) and blue at (1, 1), each taken from the matching colour
                    // plane.
                    Assert.Equal(new[] { 200.0, 100, 100, 50 }, new[] { (0, 0), (1, 0), (0, 1), (1, 1) }.Select(p => bayer.Planes[0].GetPixel(p.Item1, p.Item2)));
                    Put(bayer, 2, 0, 100); // a darker red right of the green at (1, 0)
                    using (var back = BayerConversion.ToRgb(bayer, BayerPattern.RedGreen, RgbConversion.Linear))
                    {
                        Assert.Equal(new[] { 200.0, 100, 50 }, back.GetPixel(0, 0));
                        // Linear interpolation gives the green site (1, 0) the mean of its red
                        // neighbours 200 and 100, i.e. 150, while green and blue stay at the
                        // uniform 100 and 50.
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
                // Half resolution folds each 2 by 2 cell into one pixel, so the result is 2 by 1
                // with one plane per angle, ordered 0, 45, 90, 135 as the next assertion shows.
                using (var planes = Polarization.ConvertToPlanes(raw, Polarization.Pattern.Square_90_45_135_0, Polarization.ImageResolution.Half))
                using (var stokes = Polarization.CalculateStokesImage(planes))
                using (var minReflection = Polarization.CalculateMinReflectionImage(planes))
                {
                    Assert.Equal(new[] { 100.0, 70, 20, 50 }, planes.GetPixel(0, 0));
                    // For the left cell the first component is the mean 240 / 4 = 60, the second
                    // (100 − 20) / 2 = 40 and the third (70 − 50) / 2 = 10; the signed parts are
                    // offset by 128, so the unpolarised cell gives 128 and 128.
                    Assert.Equal(new[] { 60.0, 128 + 40, 128 + 10 }, stokes.GetPixel(0, 0));
                    Assert.Equal(new[] { 60.0, 128, 128 }, stokes.GetPixel(1, 0));
                    // Minimum reflection is the intensity minus the polarised magnitude, 60 −
                    // √1700 ≈ 18.77, which rounds to 19.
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
                // The mean is 240 / 8 = 30; squared deviations 3·400 + 2·100 + 0 + 100 + 4900 =
                // 6400 over 8 pixels give a variance of 800; the sorted fourth and fifth values
                // are both 20, giving the median.
                Assert.Equal((8L, 30.0, 10.0, 10.0, 100.0, 800.0, 20L), (all.NumPixels, all.Mean, all.Mode, all.Min, all.Max, all.Variance, all.Median));
                // The 2 by 2 rectangle holds 10, 10, 20 and 30, so its mean is 70 / 4 = 17.5.
                Assert.Equal(17.5, HistogramAnalyzer.Create(img, new Rect(0, 0, 1, 1))[0].Mean);
            }
        }

        [Fact]
        public void AffineCalibrationIsFittedFromThePatternPoints()
        {
            var measured = new[] { new Point3Dd(0, 0, 0), new Point3Dd(1, 0, 0), new Point3Dd(0, 1, 0), new Point3Dd(0, 0, 1), new Point3Dd(1, 2, 3) };
            var reference = measured.Select(p => new Point3Dd(2 * p.X + 1, p.Y - p.Z + 2, 3 * p.Z)).ToArray();
            // The origin and the three unit points fix the affine map, and the fifth point agrees
            // with it, so the fit reproduces the map exactly.
            var m = Metric.CalculateAffineTransformation(reference, measured);
            var expected = new double[] { 2, 0, 0, 1, 0, 1, -1, 2, 0, 0, 3, 0 };
            // m is read as 3 rows of 4, and the last column holds the translation (1, 2, 0).
            for (int i = 0; i < 12; i++)
                Assert.Equal(expected[i], m[i / 4, i % 4], 9);
        }

        [Fact]
        public void ProjectionSumsTheAreaAcrossItsScanLine()
        {
            using (var img = new Image(5, 3))
            {
                var columns = new double[] { 0, 10, 40, 10, 0 };
                for (int x = 0; x < 5; x++)
                    img.Initialize(new Rect(x, 0, x, 2), columns[x]);
                var area = new Area2D(new Rect(0, 0, 4, 2));
                using (var sum = new Projection(img.Planes[0], area))
                using (var average = new Projection(img.Planes[0], area, ProjectionMode.Average))
                using (var slope = sum.Derive())
                {
                    Assert.Equal(columns.Select(v => 3 * v), sum.Values.Select(v => v.Value));
                    Assert.Equal((1.0, 1.0), (sum.Values[1].X, sum.Values[1].Y));
                    Assert.Equal(columns, average.Values.Select(v => v.Value));
                    // The summed profile 0, 30, 120, 30, 0 is symmetric about column 2, so its
                    // slope has a single zero crossing there.
                    var peak = slope.CalculateZeroCrossings().Single();
                    Assert.Equal((2.0, 1.0), (peak.X, peak.Y));
                }
            }
        }

        [Fact]
        public void LaserLineIsTheBrightestLineOrTheCentreOfGravityOfEachColumn()
        {
            using (var mono = new Image(4, 8))
            using (var range = new Image(4, 2, 1, PixelDataType.Float, 32))
            using (var intensity = new Image(4, 1, 1, PixelDataType.Float, 32))
            {
                mono.Initialize(10);
                for (int x = 0; x < 3; x++) // column 3 stays dark
                {
                    Put(mono, x, 2 + x, 200);
                    Put(mono, x, 3 + x, 100);
                }
                LaserLineExtraction.ExtractLaserLineFromMonoImage(mono, new LineExtractionParameters(PeakLocalizationMethod.ArgMax, 50, FIRFilter.None, 1), 0, range, intensity);
                LaserLineExtraction.ExtractLaserLineFromMonoImage(mono, new LineExtractionParameters(PeakLocalizationMethod.CoG, 50, FIRFilter.None, 1), 1, range);
                Func<Image, int, double[]> line = (img, y) => Enumerable.Range(0, 4).Select(x => Math.Round(img.Planes[0].GetPixel(x, y), 5)).ToArray();
                // ArgMax takes the line of the brightest pixel, and a column with nothing above
                // the threshold yields 0 in both range and intensity.
                Assert.Equal(new[] { 2.0, 3, 4, 0 }, line(range, 0));
                Assert.Equal(new[] { 200.0, 200, 200, 0 }, line(intensity, 0));
                // The centre of gravity uses only the pixels above the threshold: (2·200 + 3·100)
                // / 300 = 7/3 for column 0.
                Assert.Equal(new[] { 7 / 3.0, 10 / 3.0, 13 / 3.0, 0 }.Select(v => Math.Round(v, 5)), line(range, 1));
            }
        }

        [Fact]
        public void Aqs12FacesOfARangeMapAreLabelledBySizeAndGiveTheirCentres()
        {
            using (var map = PieceRangeMap())
            using (var segmentor = new AQS12RangeMapSegmentor(SegmentationMethod.KmeansClustering))
            using (var labels = segmentor.FaceSegmentationFromPiece(map.Planes[0]))
            {
                // face 5 is the longest (21 lines), face 0 the shortest (10); pixels next to a step are no face's
                Assert.Equal(new[] { 1.0, 12, 0 }, new[] { (43, 5), (3, 4), (7, 4) }.Select(p => labels.Planes[0].GetPixel(p.Item1, p.Item2)));
                // Centres come back in face order k = 0 to 11, not in label order, as (column,
                // line, range).
                Assert.Equal(FaceCentres(p => p), segmentor.ExtractProjectedPointsFromPiece(map.Planes[0]));
            }
        }

        [Fact]
        public void Aqs12CalibratorMapsTheRangeMapOntoThePieceAndSavesAs3DCalibrator()
        {
            // the piece: x = 2 column + 1, y = line / 4, z = range / 2 + 3, given from its top plane 4 higher
            Func<Point3Dd, Point3Dd> world = p => new Point3Dd(2 * p.X + 1, p.Y / 4, p.Z / 2 + 3);
            // The reference points are the world face centres lowered by the top base plane
            // distance 4, yet the calibrated cloud is expected to land on world(p), so the 4 is
            // added back.
            var piece = new AQS12Piece { TopBasePlaneDistance = 4, ReferencePoints = FaceCentres(p => world(p) - new Point3Dd(0, 0, 4)) };
            // A unique temporary name keeps concurrent runs from sharing the file.
            string path = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N") + ".cal");
            using (var map = PieceRangeMap())
            using (var segmentor = new AQS12RangeMapSegmentor(SegmentationMethod.KmeansClustering))
            using (var config = CalibrationConfiguration.FromAQS12Piece(piece))
            using (var calibrator = Metric.CalibratorFromAqs12Piece(map.Planes[0], segmentor, config, out var residuals))
            {
                Assert.All(residuals, r => Assert.Equal(new double[3], Round(r.X, r.Y, r.Z)));
                // YFactor matches the 1/4 line scale of world.
                Assert.Equal(0.25, calibrator.YFactor, 9);
                try
                {
                    calibrator.Save(path);
                    using (var loaded = Calibrator3D.FromFile<LaserPlaneHomographyCalibrator3D>(path))
                    using (var cloud = (DensePointCloud)loaded.CreatePointCloud<Point3Dd>(map))
                    {
                        var p = cloud.GetComponentsPointer3D<Point3Dd>()[10, 3];
                        var q = world(new Point3Dd(10, 3, PieceZ(1)));
                        Assert.Equal(Round(q.X, q.Y, q.Z), Round(p.X, p.Y, p.Z));
                    }
                }
                finally
                {
                    // Deleting in finally removes the file even when an assertion fails.
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void Aqs12PieceInADenseCloudGivesTheInclinationCorrectionAndTheRigidBodyMotion()
        {
            using (var cloud = DensePointCloud.Create<Point3Dd>(96, 24))
            using (var segmentor = new AQS12DensePointCloudSegmentor(SegmentationMethod.KmeansClustering))
            {
                var access = cloud.GetComponentsPointer3D<Point3Dd>();
                for (int y = 0; y < 24; y++)
                    for (int x = 0; x < 96; x++)
                        access[x, y] = y < PieceLines(x / 8) ? new Point3Dd(x, y, PieceZ(x / 8)) : new Point3Dd(double.NaN, double.NaN, double.NaN);
                // the references: the cloud scaled by (2, 1/4, 1/2) and moved by (1, 0, 3)
                var scaled = new AQS12Piece { TopBasePlaneDistance = 4, ReferencePoints = FaceCentres(p => new Point3Dd(2 * p.X + 1, p.Y / 4, p.Z / 2 - 1)) };
                using (var config = CalibrationConfiguration.FromAQS12Piece(scaled))
                {
                    var correction = Metric.CalculateCorrectionOfLaserPlaneInclinationFromAqs12Piece(cloud, segmentor, config, out var residuals);
                    Factors3D s = correction.Item2.Value.Scale;
                    Point3Dd t = correction.Item1.Translation;
                    // Item2 carries the scale (2, 1/4, 1/2) and Item1 the translation; its z of 3
                    // is −1 plus the plane distance 4.
                    Assert.Equal(new[] { 2, 0.25, 0.5, 1, 0, 3 }, Round(s.X, s.Y, s.Z, t.X, t.Y, t.Z));
                }
                // the references: the cloud turned by 90 degrees about z and moved by (5, 0, 0)
                var turned = new AQS12Piece { ReferencePoints = FaceCentres(p => new Point3Dd(5 - p.Y, p.X, p.Z)) };
                // (x, y) → (5 − y, x) is a +90 degree turn about z plus a shift of 5 in x; no top
                // base plane distance is set here, and the expected z translation is 0.
                var rigid = Metric.CalculateRigidBodyTransformationFromAqs12Piece(cloud, segmentor, turned, out var rigidResiduals);
                Point3Dd a = rigid.Item2.RotationAngles, u = rigid.Item1.Translation;
                Assert.Equal(new[] { 0, 0, 90.0, 5, 0, 0 }, Round(a.X, a.Y, a.Z, u.X, u.Y, u.Z));
            }
        }
    }
}
