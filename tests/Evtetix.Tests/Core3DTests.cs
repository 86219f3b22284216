/*
 * Checks the 3D layer: a 16-bit range map becomes a dense cloud through a factors calibrator with
 * a translation, a dense cloud survives a PLY save and load, a second wrapper of a cloud handle,
 * bounding box and plane fit, and ICP alignment. Each instance works in its own temp directory,
 * removed with its contents on Dispose. Sparse builds sparse clouds from point lists.
 */
using System;
using System.IO;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Match3D;
using Xunit;

namespace Evtetix.Tests
{
    public class Core3DTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a class instance per test, so each test gets a fresh directory name.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public Core3DTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private static SparsePointCloud Sparse(params Point3Dd[] points)
        {
            // Sized for all points, then filled by index through the component pointer.
            var cloud = SparsePointCloud.Create<Point3Dd>(points.Length);
            var access = cloud.GetComponentsPointer3D<Point3Dd>();
            for (int i = 0; i < points.Length; ++i)
                access[i] = points[i];
            return cloud;
        }

        [Fact]
        public unsafe void RangeMapBecomesADenseCloudThroughAFactorsCalibrator()
        {
            using (var map = new Image(4, 3, 1, PixelDataType.UInt, 16))
            using (var calibrator = new FactorsCalibrator3D(0.5, 2, 0.25))
            {
                var access = map.Planes[0].GetLinearAccess();
                for (int y = 0; y < 3; ++y)
                    for (int x = 0; x < 4; ++x)
                        *(ushort*)((byte*)access.BasePtr + x * (long)access.XInc + y * (long)access.YInc) = (ushort)(x == 1 && y == 2 ? 0 : 100 + 10 * x + y);
                // Zero marks a pixel without range, and its point gets a NaN z.
                calibrator.RangeMapIgnoreValue = 0;
                // Identity rotation plus a translation of (1, 2, 3) added to every point.
                calibrator.ExtrinsicMatrix = new AffineMatrix3D(Matrix3D.Identity, new Point3Dd(1, 2, 3));
                using (var cloud = (DensePointCloud)calibrator.CreatePointCloud<Point3Df>(map))
                {
                    Assert.Equal(new Size2D(4, 3), cloud.LatticeSize);
                    var points = cloud.TryEnumeratePointsAs<Point3Df>().ToArray();
                    for (int y = 0; y < 3; ++y)
                        for (int x = 0; x < 4; ++x)
                            if (x == 1 && y == 2)
                                Assert.True(float.IsNaN(points[y * 4 + x].Z));
                            else
                                Assert.Equal(new Point3Df(0.5f * x + 1, 2 * y + 2, 0.25f * (100 + 10 * x + y) + 3), points[y * 4 + x]);
                }
            }
        }

        [Fact]
        public void SavedCloudLoadsBackWithItsLatticeAndPoints()
        {
            string path = Path.Combine(_dir, "cloud.ply");
            using (var cloud = DensePointCloud.Create<Point3Df>(3, 2))
            {
                var access = cloud.GetComponentsPointer3D<Point3Df>();
                for (int y = 0; y < 2; ++y)
                    for (int x = 0; x < 3; ++x)
                        access[x, y] = new Point3Df(x / 3f, -y, x == 2 && y == 1 ? float.NaN : 1e6f + x + y);
                cloud.Save(path);
            }
            // The loaded cloud is still dense, with its 3 x 2 lattice.
            using (var loaded = (DensePointCloud)PointCloud.FromFile(path))
            {
                Assert.Equal(new Size2D(3, 2), loaded.LatticeSize);
                var access = loaded.GetComponentsPointer3D<Point3Df>();
                for (int y = 0; y < 2; ++y)
                    for (int x = 0; x < 3; ++x)
                        if (x == 2 && y == 1)
                            Assert.True(float.IsNaN(access[x, y].Z));
                        else
                            Assert.Equal(new Point3Df(x / 3f, -y, 1e6f + x + y), access[x, y]);
            }
        }

        [Fact]
        public void SecondWrapperOfACloudLeavesTheFirstUsable()
        {
            using (var cloud = DensePointCloud.Create<Point3Df>(2, 2))
            {
                // With ShareObject.Yes the second wrapper takes its own reference, so disposing it
                // leaves the first one usable with all 4 points.
                PointCloud.FromHandle(cloud.Handle, Evtetix.Cvb.Runtime.InteropServices.ShareObject.Yes).Dispose();
                Assert.Equal(4, cloud.NumPoints);
            }
        }

        [Fact]
        public void BoundingBoxAndPlaneFitFollowThePoints()
        {
            // points on z = x + 5 and one far above it
            var points = Enumerable.Range(0, 12).Select(i => new Point3Dd(i % 4, i / 4, i % 4 + 5)).Concat(new[] { new Point3Dd(1, 1, 100) }).ToArray();
            using (var cloud = Sparse(points))
            {
                var box = cloud.CalculateBoundingBox();
                // The box spans all 13 points, the outlier at z 100 included.
                Assert.Equal(new[] { 0, 3, 0, 2, 5, 100.0 }, new[] { box.X.Min, box.X.Max, box.Y.Min, box.Y.Max, box.Z.Min, box.Z.Max });

                // Capping z at 50 leaves out the outlier, so only the 12 points on the plane are
                // fitted.
                box.Z = new ValueRange<double>(0, 50);
                var plane = cloud.FitPlane(box);
                // z = x + 5 is -x + z = 5. Dividing by the square root of 2 gives normal (-sqrt
                // 0.5, 0, sqrt 0.5) and distance 5 * sqrt 0.5, compared to 9 decimals.
                Assert.Equal(new[] { -Math.Sqrt(0.5), 0, Math.Sqrt(0.5), 5 * Math.Sqrt(0.5) }.Select(v => Math.Round(v, 9)),
                             new[] { plane.Normal.X, plane.Normal.Y, plane.Normal.Z, plane.DistanceToOrigin }.Select(v => Math.Round(v, 9)));
            }
        }

        [Fact]
        public void MatchMovesTheSceneOntoTheModelAndMeasuresTheDistance()
        {
            var model = new[] { new Point3Dd(0, 0, 0), new Point3Dd(10, 0, 0), new Point3Dd(0, 20, 0), new Point3Dd(0, 0, 30), new Point3Dd(10, 20, 30) };
            using (var modelCloud = Sparse(model))
            using (var sceneCloud = Sparse(model.Select(p => new Point3Dd(p.X + 1, p.Y + 2, p.Z + 3)).ToArray()))
            {
                // Every scene point is shifted by (1, 2, 3), so the RMS distance is sqrt(1 + 4 +
                // 9) = sqrt 14.
                Assert.Equal(Math.Sqrt(14), Align.RootMeanSquareDistance(sceneCloud, modelCloud), 9);

                // ICP recovers the opposite shift with no rotation, leaving zero distance and a
                // reliable result.
                var result = Align.IcpMatch(sceneCloud, modelCloud, new AlignmentParameters());
                var t = result.Transformation.Translation;
                Assert.Equal(new[] { -1, -2, -3.0 }, new[] { t.X, t.Y, t.Z }.Select(v => Math.Round(v, 9)));
                Assert.Equal(Matrix3D.Identity, result.Transformation.Matrix);
                Assert.Equal(0, result.RootMeanSquareDistance, 9);
                Assert.False(result.IsUnreliable);
            }
        }
    }
}
