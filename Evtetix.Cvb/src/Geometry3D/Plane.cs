using System;

namespace Evtetix.Cvb.Geometry3D
{
    /// <summary>
    /// Represents a plane in 3D space, defined by its normal and its distance to the origin.
    /// </summary>
    public struct Plane
    {
        /// <summary>
        /// Creates a plane from the components of its normal and its distance to the origin.
        /// </summary>
        /// <param name="nx">X component of the normal.</param>
        /// <param name="ny">Y component of the normal.</param>
        /// <param name="nz">Z component of the normal.</param>
        /// <param name="distanceToOrigin">Distance of the plane to the origin.</param>
        public Plane(double nx, double ny, double nz, double distanceToOrigin)
            : this(new Point3Dd(nx, ny, nz), distanceToOrigin)
        {
        }

        /// <summary>
        /// Creates a plane from its normal and its distance to the origin.
        /// </summary>
        /// <param name="normal">Normal of the plane.</param>
        /// <param name="distanceToOrigin">Distance of the plane to the origin.</param>
        public Plane(Point3Dd normal, double distanceToOrigin)
            : this()
        {
            // The normal need not be of unit length, because DistanceToPoint scales it before use.
            Normal = normal;
            DistanceToOrigin = distanceToOrigin;
        }

        /// <summary>
        /// Normal vector of the plane.
        /// </summary>
        public Point3Dd Normal { get; set; }

        /// <summary>
        /// Distance of the plane to the origin.
        /// </summary>
        public double DistanceToOrigin { get; set; }

        /// <summary>
        /// Gets the distance of the given point to this plane.
        /// </summary>
        /// <param name="pt">Point to measure.</param>
        /// <returns>Distance to the plane.</returns>
        public double DistanceToPoint(Point3Df pt)
        {
            // Each float is widened to double before the calculation.
            return DistanceToPoint((double)pt.X, (double)pt.Y, (double)pt.Z);
        }

        /// <summary>
        /// Gets the distance of the given point to this plane.
        /// </summary>
        /// <param name="pt">Point to measure.</param>
        /// <returns>Distance to the plane.</returns>
        public double DistanceToPoint(Point3Dd pt)
        {
            return DistanceToPoint(pt.X, pt.Y, pt.Z);
        }

        /// <summary>
        /// Gets the distance of the given point to this plane.
        /// </summary>
        /// <param name="x">X coordinate of the point.</param>
        /// <param name="y">Y coordinate of the point.</param>
        /// <param name="z">Z coordinate of the point.</param>
        /// <returns>Distance to the plane.</returns>
        public double DistanceToPoint(double x, double y, double z)
        {
            // The normal is scaled to unit length, so DistanceToOrigin is measured along that unit
            // normal. For example, with normal (0, 0, 2), distance 3 and point (1, 1, 5), the unit
            // normal is (0, 0, 1) and the result is |5 - 3| = 2.
            var normal = Normal / Normal.Length;
            // The absolute value makes points on either side of the plane give a positive
            // distance.
            return Math.Abs(normal.X * x + normal.Y * y + normal.Z * z - DistanceToOrigin);
        }

        /// <summary>
        /// Calculates the transformation that aligns this plane to the xy plane.
        /// </summary>
        /// <returns>The aligning transformation.</returns>
        public AffineMatrix3D AlignToXYPlane()
        {
            AffineMatrix3D matrix;
            // The struct is passed by ref, so native code reads this plane in place.
            CVCore3DLib.AlignToXYPlane(ref this, out matrix);
            return matrix;
        }
    }
}
