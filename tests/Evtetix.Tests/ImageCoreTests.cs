/*
 * Tests the image core by mixing the classic Cvb.Image functions (aliased Img) with the managed
 * Image type: sub images, resampling transforms, drawing, pixel lists and overlays, histograms and
 * local maxima, writing to memory and back, coordinate maps, and linked versus copied planes. Ramp
 * gives every pixel a value that shows where it came from, and Set writes through the classic
 * SetPixel on the managed handle, so a value can be traced after any transform. Classic handles
 * created in a test are released with ReleaseObj in that test.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Evtetix.Cvb;
using Evtetix.Cvb.Extensions;
using Xunit;
using Img = Cvb.Image;

namespace Evtetix.Tests
{
    public class ImageCoreTests
    {
        // an image whose pixel (x, y) of plane p is 10 * y + x + 100 * p
        static Image Ramp(int width, int height, int planes = 1)
        {
            // Values must fit in 8 bits: Ramp(5, 3, 3) reaches 10 x 2 + 4 + 200 = 224.
            var img = new Image(width, height, planes);
            for (int p = 0; p < planes; p++)
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        Set(img, p, x, y, 10 * y + x + 100 * p);
            return img;
        }

        static void Set(Image img, int plane, int x, int y, int v) => Assert.True(Img.SetPixel(img.Handle, plane, x, y, ref v));

        /// <summary>
        /// Scans every pixel of the parent image and counts those equal to v.
        /// </summary>
        static int Count(ImagePlane plane, double v)
        {
            int n = 0;
            for (int y = 0; y < plane.Parent.Height; y++)
                for (int x = 0; x < plane.Parent.Width; x++)
                    if (plane.GetPixel(new Point2D(x, y)) == v) n++;
            return n;
        }

        [Fact]
        public void SubImagesShareOrCopyTheNamedArea()
        {
            using (var img = Ramp(6, 4))
            {
                // Moves the coordinate origin to pixel (1,2).
                img.CoordinateSystem = new AffineMatrix2D(Matrix2D.Identity, new Point2Dd(1, 2));
                // The area is given by an origin (2,1), a corner along x (4,1) and a corner along
                // y (2,3), giving 3 x 3 pixels. The sub image's (0,0) is 12 and its (2,2) is
                // parent (4,3), which is 34.
                Img.SetArea(2, 1, 4, 1, 2, 3, out Img.TArea rect);
                Assert.True(Img.CreateSubImage(img.Handle, rect, out Img.IMG shared));
                Assert.Equal(new[] { 3, 3, 12, 34 }, new[] { Img.ImageWidth(shared), Img.ImageHeight(shared), Img.PixVal(shared, 0, 0, 0), Img.PixVal(shared, 0, 2, 2) });
                int v = 99;
                // Writing 99 at sub pixel (1,1) changes parent pixel (3,2), which shows the memory
                // is shared.
                Assert.True(Img.SetPixel(shared, 0, 1, 1, ref v));
                Assert.Equal(99, img.Planes[0].GetPixel(new Point2D(3, 2)));
                // The coordinate origin sits at parent pixel (1,2); from the sub image's origin at
                // (2,1) that is (1-2, 2-1) = (-1, 1).
                Img.ImageToPixel(shared, 0, 0, out double px, out double py);
                Assert.Equal(new[] { -1.0, 1 }, new[] { px, py });
                Assert.True(Img.ReleaseObj(shared));

                // The x axis runs from (4,1) toward (4,3) and the y axis toward (2,1), so turned
                // (0,0), (2,0), (0,2) and (1,1) read parent (4,1) = 14, (4,3) = 34, (2,1) = 12 and
                // (3,2) = 99.
                using (var turned = img.SubImage(new Area2D(new Point2Dd(4, 1), new Point2Dd(4, 3), new Point2Dd(2, 1))))
                    Assert.Equal(new[] { 14.0, 34, 12, 99 }, new[] { turned.GetPixel(0, 0)[0], turned.GetPixel(2, 0)[0], turned.GetPixel(0, 2)[0], turned.GetPixel(1, 1)[0] });

                // The rectangle reaches past the 6 x 4 image, and pixels outside it read 0.
                // Writing 7 into the cut leaves the parent unchanged, so this sub image is a copy.
                using (var cut = img.SubImage(new Rect(4, 2, 7, 5)))
                {
                    Assert.Equal(new[] { 24.0, 35, 0, 0 }, new[] { cut.GetPixel(0, 0)[0], cut.GetPixel(1, 1)[0], cut.GetPixel(2, 0)[0], cut.GetPixel(0, 2)[0] });
                    Set(cut, 0, 0, 0, 7);
                    Assert.Equal(24, img.Planes[0].GetPixel(new Point2D(4, 2)));
                }
            }
        }

        [Fact]
        public void TransformsResampleTheImage()
        {
            using (var img = Ramp(5, 4))
            {
                using (var turned = img.LinearTransform(new Matrix2D(Angle.FromDegrees(90))))
                {
                    // source (x, y) lands at (3 - y, x): the result is 4 x 5
                    Assert.Equal(new[] { 4, 5 }, new[] { turned.Width, turned.Height });
                    Assert.Equal(new[] { 30.0, 4, 22 }, new[] { turned.GetPixel(0, 0)[0], turned.GetPixel(3, 4)[0], turned.GetPixel(1, 2)[0] });
                    // The coordinate system is turned with the pixels, so image point (2,1) still
                    // finds source pixel (2,1) with its value 12.
                    var p = turned.ImageToPixelCoordinates(new Point2Dd(2, 1));
                    Assert.Equal(12, turned.Planes[0].GetPixel(new Point2D((int)Math.Round(p.X), (int)Math.Round(p.Y))));
                }
                // Translating by (1,2) moves source (2,1) = 12 to (3,3); (0,0) and (4,1) have no
                // source pixel, so they are 0.
                using (var moved = img.AffineTransform(new AffineMatrix2D(Matrix2D.Identity, new Point2Dd(1, 2))))
                    Assert.Equal(new[] { 12.0, 0, 0 }, new[] { moved.GetPixel(3, 3)[0], moved.GetPixel(0, 0)[0], moved.GetPixel(4, 1)[0] });
            }
        }

        [Fact]
        public void DrawingSetsThePixelsOfTheShape()
        {
            using (var img = new Image(9, 9, 2))
            {
                var plane = img.Planes[0];
                // The 7 x 7 outline has 49-25 = 24 pixels; the fill from (4,4) covers the 5 x 5
                // inside, 25 pixels, and 81-49 = 32 stay 0.
                ImageDrawer.DrawRectangle(plane, 255, 1, new Rect(1, 1, 7, 7));
                ImageDrawer.FloodFill(plane, 100, 0, 4, 4);
                Assert.Equal(new[] { 24, 25, 32 }, new[] { Count(plane, 255), Count(plane, 100), Count(plane, 0) });
                var other = img.Planes[1];
                // The radius-2 circle has 13 pixels. The 9-pixel line crosses the centre and
                // overwrites 3 of them, leaving 10 at 50.
                ImageDrawer.FillCircle(other, 50, 4, 4, 2);
                ImageDrawer.DrawLine(other, 7, 1, 0, 8, 8, 0);
                Assert.Equal(new[] { 10, 9 }, new[] { Count(other, 50), Count(other, 7) });
                Assert.Equal(7, other.GetPixel(new Point2D(4, 4)));
            }
        }

        [Fact]
        public void PixelListsHoldSortAndTransformPointsAndBecomeOverlays()
        {
            // Each item is x, y and value. Sorting by value puts (1,1,30) first.
            Img.PIXELLIST list = Img.CreatePixelList(3);
            foreach (var e in new[] { new double[] { 5, 1, 10 }, new double[] { 1, 1, 30 }, new double[] { 3, 4, 20 } })
                Assert.True(Img.AddPixel(list, e));
            Assert.True(Img.SortPixelsByValue(list));
            Assert.True(Img.ListPixel(list, 0, out int x, out int y, out int z) && x == 1 && y == 1 && z == 30);
            // Scaling by 2 and shifting by (1,-1) maps (5,1), (1,1) and (3,4) to (11,1), (3,1) and
            // (7,7).
            Assert.True(Img.TransformPixelListMatrix(list, new Img.TMatrix { A11 = 2, A22 = 2 }, 1, -1));
            // The resulting order matches increasing distance from (10,0): about 1.4, 7.1 and 7.6.
            Assert.True(Img.SortPixelsByPosition(list, 10, 0));
            var points = Points(list);
            Assert.Equal(new[] { new Point2Dd(11, 1), new Point2Dd(3, 1), new Point2Dd(7, 7) }, points);

            Assert.True(Img.CreateGenericImage(1, 12, 8, false, out Img.IMG img));
            Assert.True(Img.CreateOverlayFromPixelList(list, img, out Img.IMG overlay));
            Assert.True(Img.IsOverlayImage(overlay) && !Img.IsOverlayImage(img));
            // Reading the overlay back over (0,0) to (11,7) returns the points row by row, so
            // (3,1) now comes before (11,1).
            Assert.True(Img.CreatePixelListFromOverlay(overlay, 2, 0, 0, 11, 7, out Img.PIXELLIST back));
            Assert.Equal(new[] { new Point2Dd(3, 1), new Point2Dd(11, 1), new Point2Dd(7, 7) }, Points(back));
            Assert.True(Img.ReleaseObj(back) && Img.ReleaseObj(overlay) && Img.ReleaseObj(img) && Img.ReleaseObj(list));
        }

        static Point2Dd[] Points(Img.PIXELLIST list) =>
            Evtetix.Cvb.Runtime.InteropServices.PixelListConversion.ToPoints(list.ToIntPtr());

        [Fact]
        public void HistogramCountsAndMaximaAreFound()
        {
            using (var img = new Image(8, 6))
            {
                // Four pixels are set, so the other 44 of the 48 stay 0.
                Set(img, 0, 2, 2, 50);
                Set(img, 0, 5, 3, 80);
                Set(img, 0, 6, 3, 60);
                Set(img, 0, 0, 5, 30);
                var h = img.Planes[0].Histogram();
                Assert.Equal(new[] { 44, 1, 1, 1, 1 }, new[] { h[0], h[30], h[50], h[60], h[80] });
                // 30 is below 40, and 60 at (6,3) sits next to 80, so only 80 and 50 are maxima,
                // highest first.
                var maxima = img.Planes[0].FindLocalMaxima(1, 40);
                Assert.Equal(new[] { new Point2Dd(5, 3), new Point2Dd(2, 2) }, maxima.Select(m => m.Position));
                Assert.Equal(new[] { 80.0, 50 }, maxima.Select(m => m.Value));
                // The parabola through 0, 80, 60 at x = 4, 5, 6 peaks at 5 + 60/(2 x (160-60)) =
                // 5.3; y is symmetric, so it stays 3.
                var fine = img.Planes[0].FindLocalMaxima(1, 40, SubPixelMode.ParabolicFast, Neighborhood.Use3x3);
                Assert.Equal(5.3, fine[0].X, 9);
                Assert.Equal(3, fine[0].Y, 9);
            }
        }

        [Fact]
        public void ImagesGoToMemoryAndBack()
        {
            using (var img = Ramp(5, 3, 3))
            {
                // A non-identity coordinate system lets the round trip check that it is kept.
                img.CoordinateSystem = new AffineMatrix2D(new Matrix2D(2), new Point2Dd(4, -1));
                Img.ImageToMemorySize(img.Handle, out long size);
                var bytes = new byte[size];
                // The array is pinned so the native call can write into it, and it is unpinned in
                // finally.
                var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try { Assert.True(Img.ImageToMemory(img.Handle, pin.AddrOfPinnedObject(), size)); }
                finally { pin.Free(); }
                using (var back = Image.FromObjectBuffer(bytes))
                {
                    Assert.Equal(new[] { 5, 3, 3 }, new[] { back.Width, back.Height, back.Planes.Count });
                    // Pixel (4,2) on planes 0, 1 and 2 is 24, 124 and 224.
                    Assert.Equal(new[] { 24.0, 124, 224 }, back.GetPixel(4, 2));
                    Assert.Equal(img.CoordinateSystem, back.CoordinateSystem);
                }
                // 5 x 3 pixels x 3 planes is 45 bytes; interleaved puts each pixel's plane values
                // side by side.
                var raw = img.ToPixelBuffer<byte>(RawPixelBufferLayout.Interleaved);
                Assert.Equal(45, raw.Length);
                Assert.Equal(new byte[] { 0, 100, 200, 1, 101, 201 }, raw.Take(6));
                // A buffer one byte short is refused with InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => Image.FromObjectBuffer(bytes.Take(bytes.Length - 1).ToArray()));
            }
        }

        [Fact]
        public void CoordinateMapsComposeLikeTheManagedProductAndInvert()
        {
            Img.TCoordinateMap a = Classic(new AffineMatrix2D(new Matrix2D(Angle.FromDegrees(90)), new Point2Dd(1, 0)));
            Img.TCoordinateMap b = Classic(new AffineMatrix2D(new Matrix2D(2, 3), new Point2Dd(0, 3)));
            // The composed map must equal a applied after b, as the managed product a * (b * p)
            // is.
            Img.ComposeCoordinateMaps(a, b, out Img.TCoordinateMap ab);
            Img.CoordinateMapTransform(2, 1, ab, out double x, out double y);
            var expected = new AffineMatrix2D(new Matrix2D(Angle.FromDegrees(90)), new Point2Dd(1, 0)) * (new AffineMatrix2D(new Matrix2D(2, 3), new Point2Dd(0, 3)) * new Point2Dd(2, 1));
            Assert.Equal(expected.X, x, 9);
            Assert.Equal(expected.Y, y, 9);
            Assert.True(Img.CoordinateMapInverseTransform(x, y, ab, out double bx, out double by));
            Assert.Equal(new[] { 2.0, 1 }, new[] { Math.Round(bx, 9), Math.Round(by, 9) });
            // Rows (1,2) and (2,4) give determinant 1x4 - 2x2 = 0, so the map has no inverse.
            Img.TCoordinateMap flat = Classic(new AffineMatrix2D(new Matrix2D(1, 2, 2, 4), new Point2Dd(0, 0)));
            Assert.False(Img.InverseCoordinateMap(flat, out _));
        }

        /// <summary>
        /// Copies the translation and the four matrix entries of a managed affine matrix into the
        /// classic struct.
        /// </summary>
        static Img.TCoordinateMap Classic(AffineMatrix2D m) => new Img.TCoordinateMap
        {
            OrgX = m.Translation.X, OrgY = m.Translation.Y,
            Matrix = new Img.TMatrix { A11 = m.Matrix.A11, A12 = m.Matrix.A12, A21 = m.Matrix.A21, A22 = m.Matrix.A22 }
        };

        [Fact]
        public void LinkedPlanesShareTheSourceMemoryAndCopiesDoNot()
        {
            using (var a = Ramp(4, 3))
            using (var b = Ramp(4, 3))
            using (var linked = Image.FromImages(MappingOption.LinkPixels, a, b))
            using (var copied = Image.FromImages(MappingOption.CopyPixels, a, b))
            {
                // Linked plane 1 reads b's memory and shows the 77; the copy keeps the old value
                // 23.
                Set(b, 0, 3, 2, 77);
                Assert.Equal(new[] { 23.0, 77 }, linked.GetPixel(3, 2));
                Assert.Equal(new[] { 23.0, 23 }, copied.GetPixel(3, 2));
            }
        }
    }
}
