/*
 * Tests the classic Core3D wrappers. Bad matrix shapes and null arguments must return error codes
 * without creating objects. A small range map becomes a dense point cloud that is rotated and
 * shifted in place, measured with a bounding box, and cropped to a smaller box.
 */
using System;
using System.Linq;
using Xunit;
using ClassicImage = Cvb.Image;
using Core3D = Cvb.Core3D;
using SharedComposite = Cvb.SharedComposite;
using SharedImg = Cvb.SharedImg;

namespace Evtetix.Tests
{
    public class ClassicCore3DTests
    {
        /// <summary>
        /// The error values expected from the wrappers, built from the core error enum with
        /// CVC_ERROR.
        /// </summary>
        private static readonly int InvalidPointer = global::Cvb.Error.CVC_ERROR(global::Cvb.Core.CvbError.InvalidPointer);
        private static readonly int IndexOutOfRange = global::Cvb.Error.CVC_ERROR(global::Cvb.Core.CvbError.IndexOutOfRange);

        [Fact]
        public void MatrixArgumentsAreCheckedBeforeTheNativeCall()
        {
            // A null matrix gives InvalidPointer and a null calibrator, while a 3 x 4 matrix has
            // the wrong shape and gives IndexOutOfRange.
            Assert.Equal(InvalidPointer, Core3D.CreateMatrixHCalibrator(null, out Core3D.CALIBRATOR calibrator));
            Assert.Null(calibrator);
            Assert.Equal(IndexOutOfRange, Core3D.CreateMatrixHCalibrator(new double[3, 4], out calibrator));
            // The 3 x 3 by 3 x 2 product is rejected, but r is still set to a 3 x 3 array of
            // zeros.
            Assert.Equal(IndexOutOfRange, Core3D.MultiplyMatrices(new double[3, 3], new double[3, 2], out double[,] r));
            Assert.Equal(new double[3, 3], r);
            // A null cloud with a 4 x 3 matrix gives IndexOutOfRange rather than InvalidPointer.
            Assert.Equal(IndexOutOfRange, Core3D.CreateTransformedPointCloud(null, new double[4, 3], out global::Cvb.Core.COMPOSITE cloud));
            Assert.Null(cloud);
        }

        [Fact]
        public void ClassicCloudIsTransformedInPlaceAndCroppedToABox()
        {
            // A 3 x 2 single-plane range map in which pixel (x, y) holds 10x + y, e.g. 21 at (2,
            // 1).
            Assert.True(ClassicImage.CreateGenericImage(1, 3, 2, false, out SharedImg map));
            using (map)
            {
                for (int y = 0; y < 2; ++y)
                    for (int x = 0; x < 3; ++x)
                    {
                        int value = 10 * x + y;
                        Assert.True(ClassicImage.SetPixel(map, 0, x, y, ref value));
                    }
                Assert.Equal(0, Core3D.CreateDensePointCloudFromRangeMap(map, new Core3D.Factors { X = 1, Y = 1, Z = 1 }, out SharedComposite cloud));
                using (cloud)
                {
                    // yaw 90 degrees: (x, y) becomes (-y, x), then 5 is added to x
                    Assert.Equal(0, Core3D.RotationMatrixFromRollPitchYaw(0, 0, 90, out double[,] r));
                    // With x in 0..2 and y in 0..1, the new X is 5 - y in 4..5 and the new Y is x
                    // in 0..2, while Z keeps the range values 0..21.
                    var trafo = new[,] { { r[0, 0], r[0, 1], r[0, 2], 5 }, { r[1, 0], r[1, 1], r[1, 2], 0 }, { r[2, 0], r[2, 1], r[2, 2], 0 }, { 0, 0, 0, 1 } };
                    // Passing the same cloud as source and target transforms it in place.
                    Assert.Equal(0, Core3D.TransformPointCloud(cloud, trafo, cloud));
                    Assert.Equal(0, Core3D.PointCloudCalculateBoundingBox(cloud, out Core3D.Cuboid box));
                    // Rounding to 9 places removes the small error that the rotation matrix
                    // carries.
                    Assert.Equal(new[] { 4, 5, 0, 2, 0, 21.0 }, new[] { box.X.Min, box.X.Max, box.Y.Min, box.Y.Max, box.Z.Min, box.Z.Max }.Select(v => Math.Round(v, 9)));

                    // Capping Y at 1 keeps only points from x = 0 and 1, whose Z is at most 11,
                    // while X stays 4..5.
                    box.Y.Max = 1;
                    Assert.Equal(0, Core3D.CreateCroppedPointCloud(cloud, box, out SharedComposite cropped));
                    using (cropped)
                    {
                        Assert.Equal(0, Core3D.PointCloudCalculateBoundingBox(cropped, out Core3D.Cuboid kept));
                        Assert.Equal(new[] { 4, 5, 0, 1, 0, 11.0 }, new[] { kept.X.Min, kept.X.Max, kept.Y.Min, kept.Y.Max, kept.Z.Min, kept.Z.Max }.Select(v => Math.Round(v, 9)));
                    }
                }
            }
        }
    }
}
