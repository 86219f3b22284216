using System;
using System.Linq;
using Evtetix.Cvb.Geometry3D;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Provides methods for straightening a geometry.
    /// </summary>
    public static class GeometryFit
    {
        /// <summary>
        /// Calculates a plane from the given point array.
        /// Passes are repeated, each filtering all points outside the locality
        /// around the plane of the previous pass, until no more points are removed.
        /// </summary>
        /// <param name="points">The points to be used.</param>
        /// <param name="locality">The locality used to filter outliers.</param>
        /// <returns>The calculated plane.</returns>
        /// <exception cref="ArgumentNullException"/>
        public static Geometry3D.Plane Plane(Point3Dd[] points, double locality)
        {
            var pl = new Geometry3D.Plane();
            // Because pts starts empty, an empty input skips the loop and returns a default Plane
            // without calling native code.
            var pts = new Point3Dd[0];
            while (points.Length != pts.Length)
            {
                pts = points;
                pl = Plane(pts);
                // Points at a distance exactly equal to locality are kept.
                points = pts.Where(pt => pl.DistanceToPoint(pt) <= locality).ToArray();
            }
            return pl;
        }

        /// <summary>
        /// Calculates a plane from the given point array.
        /// </summary>
        /// <param name="points">The points to be used.</param>
        /// <returns>The calculated plane.</returns>
        /// <exception cref="ArgumentNullException"/>
        public unsafe static Geometry3D.Plane Plane(Point3Dd[] points)
        {
            // The null check comes before fixed, so a null array gets ArgumentNullException rather
            // than a null pointer passed to native code.
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            // fixed pins the array so the GC cannot move it while native code reads it. An empty
            // array pins to a null pointer.
            fixed (Point3Dd* pointsPtr = points)
            {
                Geometry3D.Plane plane;
                // The length is passed as a count of points, not bytes.
                var result = CVCore3DLib.CalculatePlaneFromPointDs(new IntPtr(pointsPtr), (UIntPtr) points.Length, out plane);
                if (result < 0)
                {
                    // On a negative result the plane output is discarded and the result code
                    // becomes the exception.
                    throw CvbException.FromCvbResult(result);
                }
                return plane;
            }
        }

        /// <summary>
        /// Calculates a plane from the given point array.
        /// Passes are repeated, each filtering all points outside the locality
        /// around the plane of the previous pass, until no more points are removed.
        /// </summary>
        /// <param name="points">The points to be used.</param>
        /// <param name="locality">The locality used to filter outliers.</param>
        /// <returns>The calculated plane.</returns>
        /// <exception cref="ArgumentNullException"/>
        public static Geometry3D.Plane Plane(Point3Df[] points, float locality)
        {
            var pl = new Geometry3D.Plane();
            // Because pts starts empty, an empty input skips the loop and returns a default Plane.
            var pts = new Point3Df[0];
            while (points.Length != pts.Length)
            {
                pts = points;
                pl = Plane(pts);
                points = pts.Where(pt => pl.DistanceToPoint(pt) <= locality).ToArray();
            }
            return pl;
        }

        /// <summary>
        /// Calculates a plane from the given point array.
        /// </summary>
        /// <param name="points">The points to be used.</param>
        /// <returns>The calculated plane.</returns>
        /// <exception cref="ArgumentNullException"/>
        public unsafe static Geometry3D.Plane Plane(Point3Df[] points)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            // The array is pinned for the duration of the native read. An empty array yields a
            // null pointer with a count of zero.
            fixed (Point3Df* pointsPtr = points)
            {
                Geometry3D.Plane plane;
                // The float overload passes Point3Df elements, so the native function must be the
                // one that reads single-precision points.
                var result = CVCore3DLib.CalculatePlaneFromPointFs(new IntPtr(pointsPtr), (UIntPtr) points.Length, out plane);
                if (result < 0)
                {
                    throw CvbException.FromCvbResult(result);
                }
                return plane;
            }
        }
    }
}
