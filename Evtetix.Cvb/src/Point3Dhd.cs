using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Homogeneous 3D point with double precision: (x,y,z,w) components.
    /// </summary>
    public struct Point3Dhd
    {
        /// <summary>
        /// Construct new point instance with w = 1.
        /// </summary>
        public Point3Dhd(double x, double y, double z)
            : this(x, y, z, 1.0)
        { }

        /// <summary>
        /// Construct new point instance.
        /// </summary>
        public Point3Dhd(double x, double y, double z, double w)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// X coordinate.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y coordinate.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Z coordinate.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Homogeneous component.
        /// </summary>
        public double W { get; set; }

        /// <exclude/>
        public override string ToString()
        {
            return String.Format("[x={0:g}; y={1:g}, z={2:g}, w={3:g}]", X, Y, Z, W);
        }
    }
}
