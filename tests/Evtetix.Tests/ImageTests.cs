/*
 * Round-trips images through bitmap files with two APIs, the Image wrapper and the handle-based
 * functions aliased as ClassicImage, and checks that missing or non-bitmap files fail to load. The
 * constructor makes a temp directory with a fresh Guid in its name, and Dispose deletes it
 * recursively. xUnit builds a new instance of the class for every test, so each test writes into
 * its own empty directory.
 */
using System;
using System.IO;
using Evtetix.Cvb;
using Xunit;
using ClassicImage = Cvb.Image;
using SharedImg = Cvb.SharedImg;

namespace Evtetix.Tests
{
    public class ImageTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public ImageTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public unsafe void ImageSavedAsBitmapLoadsBackWithSamePixels()
        {
            string path = Path.Combine(_dir, "mono.bmp");
            using (var image = new Image(13, 7, 1))
            {
                Assert.Equal(1, ClassicImage.RefCount(image.Handle));
                var access = image.Planes[0].GetLinearAccess();
                for (int y = 0; y < 7; ++y)
                    for (int x = 0; x < 13; ++x)
                        *((byte*)access.BasePtr + x * (long)access.XInc + y * (long)access.YInc) = (byte)(x * 10 + y);
                image.Save(path);
            }
            // Loading happens after the writing image is disposed, so the check sees only what
            // reached the file.
            using (var loaded = Image.FromFile(path))
            {
                Assert.Equal(13, loaded.Width);
                Assert.Equal(7, loaded.Height);
                for (int y = 0; y < 7; ++y)
                    for (int x = 0; x < 13; ++x)
                        Assert.Equal(x * 10 + y, loaded.Planes[0].GetPixel(x, y));
            }
        }

        [Fact]
        public void ColorImageKeepsItsPlanesThroughTheClassicApi()
        {
            string path = Path.Combine(_dir, "rgb.bmp");
            Assert.True(ClassicImage.CreateGenericImage(3, 5, 4, false, out SharedImg image));
            using (image)
            {
                for (int plane = 0; plane < 3; ++plane)
                {
                    // The planes get 7, 47 and 87, so a mixed-up plane order would fail the check
                    // after loading.
                    int value = 40 * plane + 7;
                    Assert.True(ClassicImage.SetPixel(image, plane, 4, 3, ref value));
                }
                Assert.True(ClassicImage.WriteImageFile(image, path));
            }
            Assert.True(ClassicImage.LoadImageFile(path, out SharedImg loaded));
            using (loaded)
            {
                Assert.Equal(3, ClassicImage.ImageDimension(loaded));
                for (int plane = 0; plane < 3; ++plane)
                    Assert.Equal(40 * plane + 7, ClassicImage.PixVal(loaded, plane, 4, 3));
            }
        }

        [Fact]
        public void MissingOrForeignFilesFailToLoad()
        {
            Assert.Throws<FileNotFoundException>(() => Image.FromFile(Path.Combine(_dir, "missing.bmp")));
            string text = Path.Combine(_dir, "text.bmp");
            File.WriteAllText(text, "not a bitmap");
            // The classic call reports the bad file by returning false; the wrapper throws
            // FileLoadException here and FileNotFoundException for an absent file.
            Assert.False(ClassicImage.LoadImageFile(text, out SharedImg img));
            Assert.Throws<FileLoadException>(() => Image.FromFile(text));
        }
    }
}
