using System;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Floating point 3D point with double precision.
    /// </summary>
    public struct Point3Dd : IEquatable<Point3Dd>
    {
        /// <summary>
        /// Construct new point instance.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        public Point3Dd(double x, double y, double z)
            : this()
        {
            // The this() call zeroes the backing fields, which allows property setters in a struct
            // constructor.
            X = x;
            Y = y;
            Z = z;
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
        /// Compute the norm of the vector associated with this point.
        /// </summary>
        public double Length
        {
            get
            {
                // Euclidean norm. For example, (2,3,6) gives sqrt(4+9+36) = 7.
                return Math.Sqrt(X * X + Y * Y + Z * Z);
            }
        }

        /// <summary>
        /// Indexed coordinate access.
        /// </summary>
        /// <param name="row">0: x, 1: y, 2: z.</param>
        /// <returns>Value of x, y or z respectively.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="row"/> &lt; 0 or &gt; 2.</exception>
        public double this[int row]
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

        /// <exclude/>
        public static Point3Dd operator +(Point3Dd lhs, Point3Dd rhs)
        {
            return new Point3Dd(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
        }

        /// <exclude/>
        public static Point3Dd operator -(Point3Dd lhs, Point3Dd rhs)
        {
            return new Point3Dd(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
        }

        /// <summary>
        /// Multiplication. This is the *equivalent* to the dot product of the vectors given by the points.
        /// </summary>
        /// <param name="lhs">Left-hand side point.</param>
        /// <param name="rhs">Right-hand side point.</param>
        /// <returns>Equivalent to the dot product/vector product of the points.</returns>
        public static double operator *(Point3Dd lhs, Point3Dd rhs)
        {
            // Scalar product, not a point. For example, (1,0,2)*(3,5,1) gives 3+0+2 = 5.
            return lhs.X * rhs.X + lhs.Y * rhs.Y + lhs.Z * rhs.Z;
        }

        /// <exclude/>
        public static Point3Dd operator *(double lhs, Point3Dd rhs)
        {
            // Forwards to the point-times-scalar overload, so both operand orders behave the same.
            return rhs * lhs;
        }

        /// <exclude/>
        public static Point3Dd operator *(Point3Dd lhs, double rhs)
        {
            return new Point3Dd(lhs.X * rhs, lhs.Y * rhs, lhs.Z * rhs);
        }

        /// <exclude/>
        public static Point3Dd operator /(Point3Dd lhs, double rhs)
        {
            // Dividing by zero yields infinite or NaN components, with no exception.
            return new Point3Dd(lhs.X / rhs, lhs.Y / rhs, lhs.Z / rhs);
        }

        /// <exclude/>
        public static Point3Dd operator *(Matrix3D lhs, Point3Dd rhs)
        {
            return new Point3Dd(
                lhs.A11 * rhs.X + lhs.A12 * rhs.Y + lhs.A13 * rhs.Z,
                lhs.A21 * rhs.X + lhs.A22 * rhs.Y + lhs.A23 * rhs.Z,
                lhs.A31 * rhs.X + lhs.A32 * rhs.Y + lhs.A33 * rhs.Z);
        }

        /// <exclude/>
        public static Point3Dd operator *(AffineMatrix3D m, Point3Dd p)
        {
            // Matrix first, then translation. For example, the identity matrix with translation
            // (1,2,3) maps (0,0,0) to (1,2,3).
            return m.Matrix*p + m.Translation;
        }

        /// <summary>
        /// Reduce to a Point3Df instance.
        /// </summary>
        /// <returns>A Point3Df.</returns>
        public Point3Df ToPoint3Df()
        {
            // Narrowing to float rounds each component. Values beyond the float range become
            // infinity.
            return new Point3Df((float)X, (float)Y, (float)Z);
        }

        /// <exclude/>
        public static bool operator ==(Point3Dd lhs, Point3Dd rhs)
        {
            // Exact double comparison. A NaN component makes a point unequal to itself.
            return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z;
        }

        /// <exclude/>
        public static bool operator !=(Point3Dd lhs, Point3Dd rhs)
        {
            return !(lhs == rhs);
        }

        /// <exclude/>
        public override bool Equals(Object obj)
        {
            return obj is Point3Dd && Equals((Point3Dd)obj);
        }

        /// <exclude/>
        public bool Equals(Point3Dd obj)
        {
            // Same rule as ==, so Equals and the operators agree.
            return X == obj.X && Y == obj.Y && Z == obj.Z;
        }

        /// <exclude/>
        public override int GetHashCode()
        {
            // The component hashes are combined with OR, so equal points give equal hashes.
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
        public Point3Dd CrossProduct(Point3Dd v2)
        {
            // Standard cross product. For example, (0,0,1)×(1,0,0) gives (0,1,0).
            var x = this.Y * v2.Z - this.Z * v2.Y;
            var y = this.Z * v2.X - this.X * v2.Z;
            var z = this.X * v2.Y - this.Y * v2.X;
            return new Point3Dd(x, y, z);
        }
    }
}
