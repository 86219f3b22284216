/*
 * Checks the 2D and 3D geometry value types against hand-computed results: angle trimming and
 * arithmetic, matrix and affine products, element indexers, rectangle operations and containment,
 * areas, line rasterising and distances. Near compares doubles to 9 decimal places, which absorbs
 * rounding from trigonometry.
 */
using System;
using Evtetix.Cvb;
using Xunit;
using static Evtetix.Tests.Core034ImageTests;
using G2 = Evtetix.Cvb.Geometry2D;
using G3 = Evtetix.Cvb.Geometry3D;

namespace Evtetix.Tests
{
    public class Core034GeometryTests
    {
        static void Near(double e, double a) => Assert.Equal(e, a, 9);
        static void Near(Point2Dd e, Point2Dd a) { Near(e.X, a.X); Near(e.Y, a.Y); }
        static void Near(Point3Dd e, Point3Dd a) { Near(e.X, a.X); Near(e.Y, a.Y); Near(e.Z, a.Z); }
        static Angle Deg(double d, bool trim = false) => Angle.FromDegrees(d, trim);
        static Point2D P(int x, int y) => new Point2D(x, y);

        [Fact]
        public void TrimmedAnglesWrapIntoHalfOpenTurn()
        {
            // Trimming maps angles into (-180, 180]: 450 becomes 90, -190 becomes 170, and both -π
            // and π end up as π.
            Near(90, Deg(450, true).Deg);
            Near(170, Deg(-190, true).Deg);
            Assert.Equal(new[] { Math.PI, Math.PI }, new[] { Angle.FromRadians(-Math.PI, true).Rad, Angle.FromRadians(Math.PI, true).Rad });
            Near(270, Deg(270).Deg);
            var a = Deg(270);
            a.IsTrimmed = true;
            Near(-90, a.Deg);
            // Running in a task with a 5-second wait makes a hang on a huge input fail the test
            // instead of blocking the run.
            var huge = System.Threading.Tasks.Task.Run(() => Angle.FromRadians(1e20, true).Rad);
            Assert.True(huge.Wait(5000));
            Assert.InRange(huge.Result, -Math.PI, Math.PI);
        }

        [Fact]
        public void AngleArithmeticKeepsTrimOnlyWhenAllOperandsAreTrimmed()
        {
            // 170 + 20 = 190 wraps to -170 only when both sides are trimmed; with one untrimmed
            // operand the sum stays 190, and the product 200 below wraps to -160.
            Near(-170, (Deg(170, true) + Deg(20, true)).Deg);
            Near(190, (Deg(170, true) + Deg(20)).Deg);
            Near(170, (Deg(-170, true) - Deg(20, true)).Deg);
            Near(-160, (Deg(100, true) * 2).Deg);
            Assert.True(AngleMath.Abs(Deg(-90, true)).IsTrimmed);
        }

        [Fact]
        public void PolarPropertiesTurnOrScaleTheVector()
        {
            Near(new Point2Dd(-3, -4), new Point2Dd(3, 4) { Length = -5 });
            Assert.Equal(P(2, -2), new Point2Dd(2.5, -2.5).ToPoint2D());
        }

        [Fact]
        public void MatrixProductsInversesAndRotationsAgree()
        {
            var a = new Matrix2D(1, 2, 3, 4);
            var b = new Matrix2D(0, 1, -1, 2);
            Near((a * b) * new Point2Dd(5, -3), a * (b * new Point2Dd(5, -3)));
            Assert.Equal(new Matrix2D(-2, 1, 1.5, -0.5), a.Inverse());
            Near(new Point2Dd(0, 2), new Matrix2D(Deg(90), 2) * new Point2Dd(1, 0));
            // Elements are read row by row: rows (1, 2, 0), (0, 1, 3) and (4, 0, 1) on (1, -2, 3)
            // give -3, 7 and 7.
            Near(new Point3Dd(-3, 7, 7), new Matrix3D(1, 2, 0, 0, 1, 3, 4, 0, 1) * new Point3Dd(1, -2, 3));
        }

        [Fact]
        public void AffineTransformsApplyRightOperandFirstAndInvert()
        {
            var a = new AffineMatrix2D(new Matrix2D(Deg(90)), new Point2Dd(1, 0));
            var b = new AffineMatrix2D(new Matrix2D(2, 3), new Point2Dd(0, 3));
            var p = new Point2Dd(2, 1);
            Near(a * (b * p), (a * b) * p);
            Near(p, a.Inverse() * (a * p));
            // The indexer exposes the homogeneous form: the last column holds the translation, so
            // a[0, 2] is 1, and the bottom row reads 0, 0, 1.
            Assert.Equal(new[] { 1.0, 0, 1 }, new[] { a[0, 2], a[2, 0], a[2, 2] });
            b[1, 2] = 9;
            b[0, 1] = 4;
            Assert.Equal(new[] { 9.0, 4 }, new[] { b.Translation.Y, b.Matrix.A12 });
            var a3 = new AffineMatrix3D(new Matrix3D(0, -1, 0, 1, 0, 0, 0, 0, 1), new Point3Dd(1, 0, 0));
            var b3 = new AffineMatrix3D(new Matrix3D(2, 0, 0, 0, 1, 0, 0, 0, 1), new Point3Dd(0, 2, 0));
            var v = new Point3Dd(1, 2, 3);
            Near(a3 * (b3 * v), (a3 * b3) * v);
            Assert.Equal(new[] { 1.0, 0, 1 }, new[] { a3[0, 3], a3[3, 0], a3[3, 3] });
            a3[2, 3] = 4;
            a3[2, 2] = 3;
            Assert.Equal(new[] { 4.0, 3 }, new[] { a3.Translation.Z, a3.Matrix.A33 });
            // The fixed bottom row can be read, but writing b[2, 0] or a3[3, 3] is expected to
            // throw.
            Throws<ArgumentOutOfRangeException>(() => b[2, 0] = 0, () => a3[3, 3] = 1);
        }

        [Fact]
        public void RectIntersectionReordersEdgesAndContainsWidensByEpsilon()
        {
            Assert.Equal(new Rect(5, 2, 9, 4), Rect.Intersect(new Rect(9, 4, 0, 0), new Rect(5, 2, 20, 20)));
            Assert.False(new Rect(0, 0, 4, 4).IntersectsWith(new Rect(6, 6, 9, 9)));
            Assert.Equal(new Rect(0, -1, 9, 9), Rect.Union(new Rect(0, 0, 4, 4), new Rect(6, -1, 9, 9)));
            Assert.Equal(new RectD(5, 2, 9, 4), RectD.Intersect(new RectD(9, 4, 0, 0), new RectD(5, 2, 20, 20)));
            // The crop keeps the negative left and top and sets right to 640 - 630 - 1 = 9 and
            // bottom to 5 - 3 - 1 = 1.
            Assert.Equal(new Rect(-5, -3, 9, 1), Rect.CropExtent(new Rect(-5, -3, 20, 4), new Point2D(630, 3), new Size2D(640, 5)));
            var r = new Rect(0, 0, 9, 4);
            // Integer points count right and bottom as inside; double points get a tiny default
            // tolerance, so 1e-11 past the edge passes but 0.1 does not unless 0.2 is given.
            Assert.True(r.Contains(P(9, 4)) && !r.Contains(P(10, 4)));
            Assert.True(r.Contains(new Point2Dd(9 + 1e-11, 0)) && !r.Contains(new Point2Dd(9.1, 0)));
            Assert.True(r.Contains(new Point2Dd(9.1, 0), 0.2));
        }

        [Fact]
        public void Area2DSpansRectAndBoundsAnyParallelogram()
        {
            var a = new Area2D(new Rect(0, 0, 9, 4));
            Assert.Equal(36, a.Area);
            var diamond = new Area2D(new Point2Dd(10, 5), new Point2Dd(5, 0), new Point2Dd(5, 10));
            Assert.Equal(new RectD(0, 0, 10, 10), diamond.BoundingRectangle);
            a.Transform(new AffineMatrix2D(new Matrix2D(2), new Point2Dd(1, 1)));
            // P3 is the (9, 4) corner: scaled by 2 and moved by (1, 1) it lands at (19, 9).
            Assert.Equal(new Point2Dd(19, 9), a.P3);
        }

        [Fact]
        public void LineSegmentsRasterBothEndpoints()
        {
            Func<int, int, int, int, Point2D[]> raster = (x0, y0, x1, y1) => new G2.LineSegment(x0, y0, x1, y1).CalculatePointsOnLine();
            // Both endpoints are included with one point per step along the longer axis, so 5
            // steps in x give 6 points.
            Assert.Equal(new[] { P(0, 0), P(1, 0), P(2, 1), P(3, 1), P(4, 2), P(5, 2) }, raster(0, 0, 5, 2));
            Assert.Equal(new[] { P(0, 0), P(0, 1), P(0, 2), P(0, 3) }, raster(0, 0, 0, 3));
            Assert.Equal(new[] { P(0, 0), P(-1, -1), P(-2, -2) }, raster(0, 0, -2, -2));
            Assert.Equal(new[] { P(7, 7) }, raster(7, 7, 7, 7));
        }

        [Fact]
        public void LinesAndPlanesMeasureAlongTheUnitNormal()
        {
            var l = new G2.Line(new Point2Dd(1, 1), new Point2Dd(4, 5));
            // The direction (3, 4) / 5 turned gives the normal (0.8, -0.6), and 0.8 * 1 - 0.6 * 1
            // = 0.2 is the line's distance from the origin.
            Near(new Point2Dd(0.8, -0.6), l.Normal);
            Near(0.2, l.Distance);
            var plane = new G3.Plane(0, 0, 2, 3);
            // The expected 2 equals 3 minus the point's z of 1, which fits the normal (0, 0, 2)
            // being scaled to unit length first.
            Assert.Equal(2, plane.DistanceToPoint(new Point3Dd(7, -4, 1)));
        }
    }
}
