/*
 * Builds a classification sample list from a synthetic ramp image, checks class and sample counts
 * and the extracted pixels, then saves it to a temp file and loads it back. Each test instance
 * creates its own temp directory in the constructor and deletes it in Dispose. The loaded list
 * must keep class labels, the comment, the removal done before saving, and the pixel data of the
 * sample that was kept.
 */
using System;
using System.IO;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.SampleDatabase;
using Xunit;

namespace Evtetix.Tests
{
    public class SampleListTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public SampleListTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>A 20 x 10 mono image whose pixel (x, y) is x + 20 * y.</summary>
        private static unsafe Image Ramp()
        {
            // Ramp values reach at most 19 + 20 * 9 = 199, so every pixel fits in one byte and no
            // two pixels share a value.
            var image = new Image(20, 10, 1);
            var access = image.Planes[0].GetLinearAccess();
            // Each byte is written through XInc and YInc, so the fill works whatever the plane's
            // memory layout; the increments are widened to long before multiplying.
            for (int y = 0; y < 10; ++y)
                for (int x = 0; x < 20; ++x)
                    *((byte*)access.BasePtr + x * (long)access.XInc + y * (long)access.YInc) = (byte)(x + 20 * y);
            return image;
        }

        [Fact]
        public void ClassificationListKeepsItsSamplesThroughSaveAndLoad()
        {
            string path = Path.Combine(_dir, "list.sil");
            // Samples are 4 x 3 pixels, one 8-bit plane, with their origin at (1, 1) inside the
            // sample.
            var type = new SampleListImageDataType(new Size2D(4, 3), 1, new DataType(8), new Point2D(1, 1));
            using (var source = Ramp())
            using (var list = new SampleClassificationImageList(type))
            {
                // Without an extraction mode, the given point is used as the sample's top-left
                // corner, as the pixel check on the reloaded list confirms.
                list.Classes.Add("a", source, new Point2D(2, 1));
                // With OriginPosition, the point marks where the sample's origin falls, so the
                // sample starts at (4, 4) in the source.
                list.Classes.Add("b", source, new Point2D(5, 5), SampleExtractionMode.OriginPosition);
                list.Classes.Add("a", source, new Point2D(10, 0));
                Assert.Equal(2, list.NumClasses);
                Assert.Equal(3, list.NumSamples);
                Assert.Equal(2, list.Classes[0].Samples.Count);
                using (var sample = list.Classes[1].Samples[0])
                    Assert.Equal(4 + 20 * 4, sample.Planes[0].GetPixel(0, 0)); // (5, 5) less the origin (1, 1)
                // Removing the first "a" sample leaves the one taken at (10, 0); class "a" still
                // exists with one sample.
                list.Classes[0].Samples.Remove(0);
                list.Comment = "two classes";
                list.Save(path);
            }
            using (var loaded = (SampleClassificationImageList)SampleList.FromFile(path))
            {
                Assert.Equal(new[] { "a", "b" }, loaded.Classes.Select(c => c.Label));
                Assert.Equal("two classes", loaded.Comment);
                // The expected result implies the overall sample index follows the order of
                // adding: with the first "a" sample gone, index 0 is the "b" sample.
                Assert.Equal("b", loaded.GetClassFromSample(0).Label);
                using (var sample = loaded.Classes[0].Samples[0])
                    Assert.Equal(10 + 3 + 20 * 2, sample.Planes[0].GetPixel(3, 2));
            }
        }
    }
}
