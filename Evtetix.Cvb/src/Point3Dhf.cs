using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Homogeneous 3D point with single precision: (x,y,z,w) components.
    /// </summary>
    public struct Point3Dhf
    {
        /// <summary>
        /// Construct new point instance with w = 1.
        /// </summary>
        public Point3Dhf(float x, float y, float z)
            : this(x, y, z, 1f)
        { }

        /// <summary>
        /// Construct new point instance.
        /// </summary>
        public Point3Dhf(float x, float y, float z, float w)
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
        public float X { get; set; }

        /// <summary>
        /// Y coordinate.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Z coordinate.
        /// </summary>
        public float Z { get; set; }

        /// <summary>
        /// Homogeneous component.
        /// </summary>
        public float W { get; set; }

        /// <exclude/>
        public override string ToString()
        {
            return String.Format("[x={0:g}; y={1:g}, z={2:g}, w={3:g}]", X, Y, Z, W);
        }
    }
}
