/*
 * Draws synthetic mono scenes and uses them to train, query, save and reload the learning tools of
 * the Polimago, Manto and ShapeFinder2 namespaces. Scenes.Draw paints patterns such as a cross, a
 * hollow box, a filled block or an L over a grey-20 background, and samples are taken at the
 * pattern centres. A factory then learns a predictor or classifier, and each test checks its
 * results on a second scene with moved shapes and changed greys. Most tests also check the same
 * results after loading the saved file. Each test class owns a temp directory that is made and
 * removed for every test.
 */
using System;
using System.IO;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Polimago;
using Evtetix.Cvb.Polimago.Testing;
using Evtetix.Cvb.Polimago.Training;
using Evtetix.Cvb.SampleDatabase;
using Xunit;
using MantoClassifier = Evtetix.Cvb.Manto.Classifier;
using MantoFactory = Evtetix.Cvb.Manto.ClassifierFactory;
using MantoList = Evtetix.Cvb.Manto.SampleImageList;
using ShapeClassifier = Evtetix.Cvb.ShapeFinder2.Classifier;
using ShapeFactory = Evtetix.Cvb.ShapeFinder2.ClassifierFactory;

namespace Evtetix.Tests
{
    /// <summary>Scenes the learning tool tests draw: patterns around centres on a dark image.</summary>
    internal static class Scenes
    {
        /// <summary>
        /// A plus sign with arms of 5 pixels: 11 pixels along each axis sharing the centre, 21 in
        /// all.
        /// </summary>
        public static bool Cross(int dx, int dy) { return (dx == 0 || dy == 0) && Math.Abs(dx) <= 5 && Math.Abs(dy) <= 5; }

        /// <summary>
        /// Only the ring at Chebyshev distance 4: the outline of a 9 x 9 square, 81 - 49 = 32
        /// pixels, with a dark inside.
        /// </summary>
        public static bool Box(int dx, int dy) { return Math.Max(Math.Abs(dx), Math.Abs(dy)) == 4; }

        public static bool Block(int dx, int dy) { return Math.Abs(dx) <= 3 && Math.Abs(dy) <= 3; }

        /// <summary>A width x height mono image of grey 20 with the patterns drawn in their grey values.</summary>
        public static unsafe Image Draw(int width, int height, params (int X, int Y, Func<int, int, bool> Pattern, byte Value)[] shapes)
        {
            var image = new Image(width, height, 1);
            var access = image.Planes[0].GetLinearAccess();
            for (int y = 0; y < height; ++y)
                for (int x = 0; x < width; ++x)
                {
                    byte value = 20;
                    // Every shape is tested at every pixel, and a later shape overwrites an
                    // earlier one where they overlap; with no shapes the image stays uniformly 20.
                    foreach (var s in shapes)
                        if (s.Pattern(x - s.X, y - s.Y))
                            value = s.Value;
                    *((byte*)access.BasePtr + x * (long)access.XInc + y * (long)access.YInc) = value;
                }
            return image;
        }

        public static Image Draw(params (int X, int Y, Func<int, int, bool> Pattern, byte Value)[] shapes)
        {
            return Draw(100, 60, shapes);
        }
    }

    public class PolimagoTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public PolimagoTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>11 x 11 samples with their origin in the middle.</summary>
        private static SampleListImageDataType Type()
        {
            // The 11 x 11 window with origin (5, 5) reaches exactly to the cross's arm ends at ±5;
            // one 8-bit plane matches the drawn scenes.
            return new SampleListImageDataType(new Size2D(11, 11), 1, new DataType(8), new Point2D(5, 5));
        }

        /// <summary>Two crosses and two boxes, drawn at two places each.</summary>
        private static SampleClassificationImageList CrossesAndBoxes()
        {
            // Classes take their index in the order first added, cross 0 and box 1, which the
            // expected holdout indices { 0, 1, 0, 1 } follow.
            var list = new SampleClassificationImageList(Type());
            // The list is used after a and b are disposed, so the tests rely on Add extracting
            // each sample when it is called.
            using (var a = Scenes.Draw((20, 20, Scenes.Cross, 220), (60, 30, Scenes.Box, 220)))
            using (var b = Scenes.Draw((40, 40, Scenes.Cross, 180), (80, 20, Scenes.Box, 200)))
            {
                list.Classes.Add("cross", a, new Point2D(20, 20), SampleExtractionMode.OriginPosition);
                list.Classes.Add("box", a, new Point2D(60, 30), SampleExtractionMode.OriginPosition);
                list.Classes.Add("cross", b, new Point2D(40, 40), SampleExtractionMode.OriginPosition);
                list.Classes.Add("box", b, new Point2D(80, 20), SampleExtractionMode.OriginPosition);
            }
            return list;
        }

        [Fact]
        public void ClassifierNamesTheNearestClassAndLoadsBack()
        {
            string path = Path.Combine(_dir, "shapes.pcc");
            using (var list = CrossesAndBoxes())
            using (var scene = Scenes.Draw((30, 30, Scenes.Box, 210), (70, 35, Scenes.Cross, 200)))
            {
                ClassificationResult box;
                using (var predictor = new ClassificationPredictorFactory(ClassificationType.OneVersusAll).TrainPredictor(list))
                {
                    Assert.Equal(new[] { "cross", "box" }, predictor.Classes);
                    // The query scene puts the box at (30, 30) in grey 210 and the cross at (70,
                    // 35) in grey 200, places and greys that none of the samples had.
                    box = predictor.Classify(scene, new Point2D(30, 30));
                    Assert.Equal("box", box.Name);
                    Assert.True(box.Quality > 0.5);
                    Assert.Equal("cross", predictor.Classify(scene, new Point2D(70, 35), out double[] confidences).Name);
                    // The confidences must sum to 1 to six decimal places.
                    Assert.Equal(1.0, confidences.Sum(), 6);
                    predictor.Save(path);
                }
                using (var loaded = new ClassificationPredictor(path))
                {
                    Assert.Equal(new[] { "cross", "box" }, loaded.Classes);
                    // The result from the reloaded predictor must equal the whole result taken
                    // before saving, not just share its name.
                    Assert.Equal(box, loaded.Classify(scene, new Point2D(30, 30)));
                }
            }
        }

        [Fact]
        public void HoldoutTestOfSeparateClassesMakesNoErrorsAndLoadsBack()
        {
            string path = Path.Combine(_dir, "holdout.pct");
            using (var list = CrossesAndBoxes())
            {
                var result = new HoldoutTestResultFactory().RunTest(1, ClassificationType.OneVersusAll, list);
                Assert.Equal(4, result.NumExamples);
                // True indices follow the order the four samples were added: cross, box, cross,
                // box.
                Assert.Equal(new[] { 0, 1, 0, 1 }, result.TrueClassIndices);
                Assert.Equal(result.TrueClassIndices, result.PredictedClassIndices);
                Assert.Equal(0.0, result.ErrorRate);
                result.Save(path);
                // FromFile returns the base type; IsType fails the test unless the file loads back
                // as a ClassificationTestResult.
                var loaded = Assert.IsType<ClassificationTestResult>(TestResultBase.FromFile(path));
                Assert.Equal(new[] { "cross", "box" }, loaded.Classes);
                Assert.Equal(result.ExampleConfidences, loaded.ExampleConfidences);
            }
        }

        [Fact]
        public void RegressionInterpolatesBetweenTheNearestSamples()
        {
            string path = Path.Combine(_dir, "grey.pcr");
            using (var list = new SampleRegressionImageList(Type(), 1))
            using (var scene = Scenes.Draw((50, 30, Scenes.Block, 160)))
            {
                // Samples are the block in grey 40, 120 and 200, labelled grey / 10 as a float: 4,
                // 12 and 20.
                foreach (byte grey in new byte[] { 40, 120, 200 })
                    using (var sample = Scenes.Draw((50, 30, Scenes.Block, grey)))
                        list.Values.Add(new[] { grey / 10f }, sample, new Point2D(50, 30), SampleExtractionMode.OriginPosition);
                using (var predictor = new RegressionPredictorFactory().TrainPredictor(list))
                {
                    // The scene's grey 160 lies midway between the samples at 120 and 200, so the
                    // expected 16 is midway between their labels 12 and 20; Single also requires a
                    // one-value prediction, compared to three decimals.
                    Assert.Equal(16.0, predictor.PredictVector(scene, new Point2D(50, 30)).Single(), 3);
                    predictor.Save(path);
                }
                using (var loaded = new RegressionPredictor(path))
                    Assert.Equal(16.0, loaded.PredictVector(scene, new Point2D(50, 30)).Single(), 3);
            }
        }
    }

    public class MantoTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public MantoTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>An empty list of 11 x 11 windows around their middle, shifts up to 2.</summary>
        private static MantoList NewList()
        {
            return new MantoList(new Size2D(11, 11), 1, new Point2D(5, 5), new Point2D(2, 2), Angle.FromDegrees(0));
        }

        [Fact]
        public void ClassifierLearnedFromASavedListFindsTheClassAtItsPlaceAndLoadsBack()
        {
            string listPath = Path.Combine(_dir, "shapes.sil"), path = Path.Combine(_dir, "shapes.clf");
            using (var list = NewList())
            using (var image = Scenes.Draw((20, 20, Scenes.Cross, 220), (60, 30, Scenes.Box, 220)))
            {
                list.AddClassSample("cross", image, new Point2D(20, 20));
                list.AddClassSample("box", image, new Point2D(60, 30));
                // The list is saved and read back before learning, so the classifier is trained
                // from the reloaded list.
                list.Save(listPath);
            }
            using (var list = new MantoList(listPath))
            using (var scene = Scenes.Draw((35, 40, Scenes.Box, 200), (80, 15, Scenes.Cross, 200)))
            {
                Assert.Equal(new[] { "cross", "box" }, list.Classes.Select(c => c.Name));
                Evtetix.Cvb.Manto.SearchResult best;
                using (var classifier = new MantoFactory().Learn(list, out double learnResult))
                {
                    Assert.Equal(0.0, learnResult);
                    // The box at (35, 40) lies in the search rectangle, while the cross at (80,
                    // 15) is above its top edge at 25, so only the box can be found.
                    best = classifier.Search(scene, new Rect(20, 25, 50, 55), false, 0.5);
                    Assert.Equal("box", best.Name);
                    Assert.Equal(new Point2Dd(35, 40), best.Position);
                    Assert.True(best.Confidence > 0.99);
                    var all = classifier.SearchAll(scene, scene.Bounds, false, 0.8, 5);
                    Assert.Equal(new[] { "box", "cross" }, all.Select(r => r.Name).OrderBy(n => n));
                    Assert.Equal(new Point2Dd(80, 15), all.Single(r => r.Name == "cross").Position);
                    classifier.Save(path);
                }
                using (var loaded = new MantoClassifier(path))
                    Assert.Equal(best, loaded.Search(scene, new Rect(20, 25, 50, 55), false, 0.5));
            }
        }

        [Fact]
        public void SampleOutsideTheExtractableRectangleIsRefused()
        {
            using (var list = NewList())
            using (var image = Scenes.Draw())
            {
                // The margin is the window origin 5 plus the shift 2, that is 7 on each side: on
                // the 100 x 60 image x runs from 7 to 99 - 7 = 92 and y from 7 to 59 - 7 = 52.
                Assert.Equal(new Rect(7, 7, 92, 52), list.MaximumExtractableRectangle(image));
                // x = 3 is left of 7, so the sample is refused with ArgumentOutOfRangeException
                // and no class named cross is left behind.
                Assert.Throws<ArgumentOutOfRangeException>(() => list.AddClassSample("cross", image, new Point2D(3, 20)));
                Assert.Equal(0, list.Classes.Count);
            }
        }
    }

    public class ShapeFinderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public ShapeFinderTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>An L, 17 pixels wide and high, its arms 4 thick, around its centre.</summary>
        private static bool L(int dx, int dy)
        {
            // Within the 17 x 17 square, rows dy 5 to 8 form the bottom arm and columns dx -8 to
            // -5 the left arm, each 4 thick.
            return Math.Abs(dx) <= 8 && Math.Abs(dy) <= 8 && (dy >= 5 || dx <= -5);
        }

        [Fact]
        public void LearnedEdgeModelIsFoundTurnedAtItsPlace()
        {
            using (var model = Scenes.Draw((30, 30, L, 220)))
            using (var scene = Scenes.Draw((70, 35, (dx, dy) => L(dy, -dx), 200), (25, 25, Scenes.Box, 200)))
            using (var classifier = new ShapeFactory { FeatureCount = 20 }.Learn(model.Planes[0], new Point2D(30, 30), new Rect(18, 18, 42, 42)))
            {
                // The extent is one pixel beyond the L's half size of 8.
                Assert.Equal(new Rect(-9, -9, 9, 9), classifier.Extent);
                var hit = classifier.SearchAll(scene.Planes[0], scene.Bounds, Evtetix.Cvb.ShapeFinder2.PrecisionMode.CorrelationFine, 0.8, 10, 10).Single();
                Assert.Equal(new Point2Dd(70, 35), hit.Position);
                Assert.Equal(90.0, hit.Rotation.Deg, 6);
                // A perfect match is expected to score a quality equal to the number of fine
                // features.
                Assert.Equal(classifier.FineFeatures.Count, hit.Quality, 6);
            }
        }

        [Fact]
        public void FileThatIsNoClassifierDoesNotLoad()
        {
            string path = Path.Combine(_dir, "no.sf2");
            File.WriteAllText(path, "no classifier");
            Assert.Throws<FileLoadException>(() => new ShapeClassifier(path));
        }
    }
}
