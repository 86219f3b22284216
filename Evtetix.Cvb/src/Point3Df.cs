using System;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Floating point 3D point.
    /// </summary>
    public struct Point3Df : IEquatable<Point3Df>
    {
        /// <summary>
        /// Construct new point instance.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        public Point3Df(float x, float y, float z)
            : this()
        {
            // The this() call zeroes the backing fields so the property setters may be used in the
            // struct constructor.
            X = x;
            Y = y;
            Z = z;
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
        /// Indexed coordinate access.
        /// </summary>
        /// <param name="row">0: x, 1: y, 2: z.</param>
        /// <returns>Value of x, y or z respectively.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="row"/> &lt; 0 or &gt; 2.</exception>
        public float this[int row]
        {
            get
            {
                switch (row)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new ArgumentOutOfRangeException("row");
                }
            }
            set
            {
                switch (row)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new ArgumentOutOfRangeException("row");
                }
            }
        }

        /// <summary>
        /// Length of the vector provided by the coordinates.
        /// </summary>
        public float Length
        {
            // The squares are summed in float before the square root. For example, (3,4,0) gives
            // 5. Components above about 1.8e19 overflow to infinity.
            get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        /// <exclude/>
        public static Point3Df operator +(Point3Df lhs, Point3Df rhs)
        {
            return new Point3Df(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
        }

        /// <exclude/>
        public static Point3Df operator -(Point3Df lhs, Point3Df rhs)
        {
            return new Point3Df(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
        }

        /// <summary>
        /// Multiplication. This is the *equivalent* to the dot product of the vectors given by the points.
        /// </summary>
        /// <param name="lhs">Left-hand side point.</param>
        /// <param name="rhs">Right-hand side point.</param>
        /// <returns>Equivalent to the dot product/vector product of the points.</returns>
        public static float operator *(Point3Df lhs, Point3Df rhs)
        {
            // Returns a scalar, not a point. For example, (1,2,3)*(4,5,6) gives 4+10+18 = 32.
            return lhs.X * rhs.X + lhs.Y * rhs.Y + lhs.Z * rhs.Z;
        }

        /// <exclude/>
        public static Point3Df operator *(float lhs, Point3Df rhs)
        {
            // Forwards to the point-times-scalar overload, so both orders give the same result.
            return rhs * lhs;
        }

        /// <exclude/>
        public static Point3Df operator *(Point3Df lhs, float rhs)
        {
            return new Point3Df(lhs.X * rhs, lhs.Y * rhs, lhs.Z * rhs);
        }

        /// <exclude/>
        public static Point3Df operator /(Point3Df lhs, float rhs)
        {
            // A zero divisor gives infinity or NaN components, following IEEE rules, rather than
            // throwing.
            return new Point3Df(lhs.X / rhs, lhs.Y / rhs, lhs.Z / rhs);
        }

        /// <exclude/>
        public static Point3Df operator *(Matrix3D lhs, Point3Df rhs)
        {
            // Each row's result is narrowed to float.
            return new Point3Df(
                (float)(lhs.A11 * rhs.X + lhs.A12 * rhs.Y + lhs.A13 * rhs.Z),
                (float)(lhs.A21 * rhs.X + lhs.A22 * rhs.Y + lhs.A23 * rhs.Z),
                (float)(lhs.A31 * rhs.X + lhs.A32 * rhs.Y + lhs.A33 * rhs.Z));
        }

        /// <exclude/>
        public static Point3Df operator *(AffineMatrix3D m, Point3Df p)
        {
            // Rotation is applied first, then the translation, which is narrowed to single
            // precision before it is added.
            return m.Matrix * p + m.Translation.ToPoint3Df();
        }

        /// <exclude/>
        public static bool operator ==(Point3Df lhs, Point3Df rhs)
        {
            // Exact float comparison, so values differing only by rounding are unequal.
            return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z;
        }

        /// <exclude/>
        public static bool operator !=(Point3Df lhs, Point3Df rhs)
        {
            return !(lhs == rhs);
        }

        /// <exclude/>
        public override bool Equals(Object obj)
        {
            return obj is Point3Df && Equals((Point3Df)obj);
        }

        /// <exclude/>
        public bool Equals(Point3Df obj)
        {
            return X == obj.X && Y == obj.Y && Z == obj.Z;
        }

        /// <exclude/>
        public override int GetHashCode()
        {
            // OR of the component hashes keeps equal points on equal hashes.
            return X.GetHashCode() | Y.GetHashCode() | Z.GetHashCode();
        }

        /// <exclude/>
        public override string ToString()
        {
            return String.Format("[x={0:g}; y={1:g}, z={2:g}]", X, Y, Z);
        }

        /// <summary>
        /// Cross product of this and v2.
        /// </summary>
        /// <param name="v2">Another point.</param>
        /// <returns>New point with the cross/vector product of this and v2.</returns>
        public Point3Df CrossProduct(Point3Df v2)
        {
            // Right-handed cross product. For example, (1,0,0)×(0,1,0) gives (0,0,1).
            var x = this.Y * v2.Z - this.Z * v2.Y;
            var y = this.Z * v2.X - this.X * v2.Z;
            var z = this.X * v2.Y - this.Y * v2.X;
            return new Point3Df(x, y, z);
        }
    }
}
