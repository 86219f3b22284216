/*
 * Learns a classifier from a training set holding one drawn scene with a cross at (20, 20) and a
 * box at (60, 30). The tests check what the classifier finds, and where, in other scenes, and that
 * a saved copy searches alike. They also check that a blank scene yields no match, that a model
 * window leaving the image is refused, and that Filter.Dilate spreads a bright pixel. Scene draws
 * each pattern only inside the 11 x 11 square around its centre, in grey 220 over a background of
 * 20.
 */
using System;
using System.IO;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Minos;
using Xunit;
using ClassicImage = Cvb.Image;
using SearchResult = Evtetix.Cvb.Minos.SearchResult;

namespace Evtetix.Tests
{
    public class MinosTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public MinosTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>11 x 11 patterns around their centre: a cross and a hollow square.</summary>
        private static bool Cross(int dx, int dy) { return dx == 0 || dy == 0; }

        private static bool Box(int dx, int dy) { return Math.Max(Math.Abs(dx), Math.Abs(dy)) == 4; }

        /// <summary>A dark 100 x 60 image with the patterns drawn bright around the given centres.</summary>
        private static unsafe Image Scene(params (int X, int Y, Func<int, int, bool> Pattern)[] shapes)
        {
            var image = new Image(100, 60, 1);
            var access = image.Planes[0].GetLinearAccess();
            for (int y = 0; y < 60; ++y)
                for (int x = 0; x < 100; ++x)
                {
                    byte value = 20;
                    foreach (var s in shapes)
                        if (Math.Abs(x - s.X) <= 5 && Math.Abs(y - s.Y) <= 5 && s.Pattern(x - s.X, y - s.Y))
                            value = 220;
                    *((byte*)access.BasePtr + x * (long)access.XInc + y * (long)access.YInc) = value;
                }
            return image;
        }

        /// <summary>A classifier learned from a training set with a cross at (20, 20) and a box at (60, 30).</summary>
        private static Classifier LearnCrossAndBox()
        {
            // The image and set are disposed when the method returns, so the tests rely on the
            // learned classifier not needing them afterwards.
            using (var image = Scene((20, 20, Cross), (60, 30, Box)))
            using (var set = new TrainingSet())
            {
                set.Images.Add(image);
                // The model window (-6, -6, 6, 6) is relative to the centre and one pixel wider
                // than the ±5 pattern; each Add is expected to create one instance, two in all.
                set.Models.Add(set.Images[0], "cross", new Point2D(20, 20), new Rect(-6, -6, 6, 6));
                set.Models.Add(set.Images[0], "box", new Point2D(60, 30), new Rect(-6, -6, 6, 6));
                Assert.Equal(2, set.Instances.Count);
                return new ClassifierFactory().Learn(set);
            }
        }

        [Fact]
        public void LearnedClassifierFindsTheRightModelAtItsPlace()
        {
            using (var classifier = LearnCrossAndBox())
            using (var scene = Scene((35, 40, Box), (80, 15, Cross)))
            {
                Assert.Equal(new[] { "cross", "box" }, classifier.Models.Select(m => m.Name));
                // The extent is the model window given when the models were added.
                Assert.Equal(new Rect(-6, -6, 6, 6), classifier.Extent);
                // The search area holds the box at (35, 40) but not the cross at (80, 15), so the
                // best hit must be the box.
                var best = classifier.Search(scene.Planes[0], SearchMode.FindBest, new Area2D(new Rect(20, 25, 50, 55)), 1.0);
                Assert.Equal("box", best.Name);
                Assert.Equal(new Point2Dd(35, 40), best.Position);
                Assert.True(best.Quality > 0.99);
                var all = classifier.SearchAll(scene.Planes[0], 8);
                Assert.Equal(new[] { "box", "cross" }, all.Select(r => r.Name).OrderBy(n => n));
                Assert.Equal(new Point2Dd(80, 15), all.Single(r => r.Name == "cross").Position);
            }
        }

        [Fact]
        public void SavedClassifierLoadsBackAndSearchesAlike()
        {
            string path = Path.Combine(_dir, "shapes.clf");
            SearchResult before;
            using (var scene = Scene((70, 25, Cross)))
            {
                using (var classifier = LearnCrossAndBox())
                {
                    classifier.Save(path);
                    // The result is taken from the original classifier before it is disposed and
                    // compared with the loaded one's by value.
                    before = classifier.Search(scene.Planes[0], SearchMode.FindBest);
                }
                using (var loaded = new Classifier(path))
                {
                    Assert.Equal(path, loaded.FileName);
                    Assert.Equal(new[] { "cross", "box" }, loaded.Models.Select(m => m.Name));
                    Assert.Equal(before, loaded.Search(scene.Planes[0], SearchMode.FindBest));
                    Assert.Equal("cross", before.Name);
                    Assert.Equal(new Point2Dd(70, 25), before.Position);
                }
            }
        }

        [Fact]
        public void SearchOnAnImageWithoutPatternFindsNothing()
        {
            using (var classifier = LearnCrossAndBox())
            using (var blank = Scene())
            {
                var result = classifier.Search(blank.Planes[0], SearchMode.FindBest);
                // No match is reported as an empty name with quality 0, not as null or an
                // exception.
                Assert.Equal(string.Empty, result.Name);
                Assert.Equal(0.0, result.Quality);
                Assert.Empty(classifier.SearchAll(blank.Planes[0], 5));
            }
        }

        [Fact]
        public void ModelWhoseWindowLeavesTheImageIsRefused()
        {
            using (var image = Scene((20, 20, Cross)))
            using (var set = new TrainingSet())
            {
                set.Images.Add(image);
                Assert.Throws<InvalidOperationException>(() =>
                    set.Models.Add(set.Images[0], "cross", new Point2D(3, 20), new Rect(-6, -6, 6, 6)));
                Assert.Equal(0, set.Models.Count);
            }
        }

        [Fact]
        public void DilateGrowsABrightPixelIntoAnOwnedImage()
        {
            using (var image = Scene((50, 30, (dx, dy) => dx == 0 && dy == 0)))
            using (var dilated = Filter.Dilate(image))
            {
                // The filter result holds the only reference to its handle.
                Assert.Equal(1, ClassicImage.RefCount(dilated.Handle));
                // Dilation turns the pixel at (50, 30) into a bright 3 x 3 block; the 5 x 5 check
                // area also confirms that the ring around it stays 20.
                for (int y = 28; y <= 32; ++y)
                    for (int x = 48; x <= 52; ++x)
                        Assert.Equal(Math.Abs(x - 50) <= 1 && Math.Abs(y - 30) <= 1 ? 220 : 20, dilated.Planes[0].GetPixel(x, y));
            }
        }
    }
}
