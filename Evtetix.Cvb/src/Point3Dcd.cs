using System;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Confidence weighed 3D point with double precision. Floating point vector with (x,y,z,c)
    /// components, all are double.
    /// </summary>
    public struct Point3Dcd : IEquatable<Point3Dcd>
    {
        /// <summary>
        /// Construct new point instance.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        public Point3Dcd(double x, double y, double z)
            : this(x, y, z, 1.0)
        { }

        /// <summary>
        /// Construct new point instance.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        /// <param name="confidence">Confidence.</param>
        public Point3Dcd(double x, double y, double z, double confidence)
            : this()
        {
            // The this() call zero-initializes the auto-property backing fields, which a struct
            // constructor must do before it uses the setters. The three-argument constructor
            // arrives here with confidence 1.0.
            X = x;
            Y = y;
            Z = z;
            C = confidence;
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
        /// Confidence.
        /// </summary>
        public double C { get; set; }

        /// <summary>
        /// Indexed coordinate access.
        /// </summary>
        /// <param name="row">0: x, 1: y, 2: z, 3: c.</param>
        /// <returns>Value of x, y, z or c respectively.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="row"/> &lt; 0 or &gt; 3.</exception>
        public double this[int row]
        {
            get
            {
                switch (row)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    case 3: return C;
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
                    case 3: C = value; break;
                    default: throw new ArgumentOutOfRangeException("row");
                }
            }
        }

        /// <exclude/>
        public static bool operator ==(Point3Dcd lhs, Point3Dcd rhs)
        {
            // Exact floating-point comparison of all four components, confidence included. A NaN
            // component makes a point unequal even to itself.
            return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z && lhs.C == rhs.C;
        }

        /// <exclude/>
        public static bool operator !=(Point3Dcd lhs, Point3Dcd rhs)
        {
            return !(lhs == rhs);
        }

        /// <exclude/>
        public static Point3Dcd operator -(Point3Dcd lhs, Point3Dcd rhs)
        {
            // Coordinates are subtracted and the confidence becomes the smaller of the two. For
            // example, c=0.8 and c=0.5 gives c=0.5.
            return new Point3Dcd(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z, Math.Min(lhs.C, rhs.C));
        }

        /// <exclude/>
        public static Point3Dcd operator +(Point3Dcd lhs, Point3Dcd rhs)
        {
            // Coordinates are added, and the confidence is again the minimum rather than a sum.
            return new Point3Dcd(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z, Math.Min(lhs.C, rhs.C));
        }

        /// <exclude/>
        public override bool Equals(Object obj)
        {
            return obj is Point3Dcd && Equals((Point3Dcd)obj);
        }

        /// <exclude/>
        public bool Equals(Point3Dcd obj)
        {
            // Same rule as ==, so Equals and the operators always agree.
            return X == obj.X && Y == obj.Y && Z == obj.Z && C == obj.C;
        }

        /// <exclude/>
        public override int GetHashCode()
        {
            // Bitwise OR of the four component hashes, so equal points give equal hashes.
            return X.GetHashCode() | Y.GetHashCode() | Z.GetHashCode() | C.GetHashCode();
        }

        /// <summary>
        /// Reduce to a Point3Dd instance.
        /// </summary>
        /// <returns>A Point3Dd.</returns>
        public Point3Dd ToPoint3Dd()
        {
            // The confidence is dropped and the coordinates are kept at double precision.
            return new Point3Dd(X, Y, Z);
        }

        /// <exclude/>
        public override string ToString()
        {
            return String.Format("[x={0:g}; y={1:g}, z={2:g}, c={3:g}]", X, Y, Z, C);
        }

        /// <summary>
        /// Calculate the cross product between this point and v2, ignoring the confidence
        /// components.
        /// </summary>
        /// <param name="v2">Another point.</param>
        /// <returns>A Point3Dd that is the cross (or vector) product between this point and <paramref name="v2"/>.</returns>
        public Point3Dd CrossProduct(Point3Dcd v2)
        {
            // Uses only x, y and z. For example, (1,0,0)×(0,1,0) gives (0,0,1), whatever the
            // confidences are.
            var x = this.Y * v2.Z - this.Z * v2.Y;
            var y = this.Z * v2.X - this.X * v2.Z;
            var z = this.X * v2.Y - this.Y * v2.X;
            return new Point3Dd(x, y, z);
        }
    }
}
