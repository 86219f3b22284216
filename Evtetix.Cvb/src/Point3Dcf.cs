using System;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Confidence weighed 3D point with single precision. Floating point vector with (x,y,z,c)
    /// components, all are single.
    /// </summary>
    public struct Point3Dcf : IEquatable<Point3Dcf>
    {
        /// <summary>
        /// Construct new point instance.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        public Point3Dcf(float x, float y, float z)
            : this(x, y, z, 1f)
        { }

        /// <summary>
        /// Construct new point instance.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        /// <param name="confidence">Confidence.</param>
        public Point3Dcf(float x, float y, float z, float confidence)
            : this()
        {
            // The this() call sets the backing fields to zero before the setters run. Confidence
            // defaults to 1 when the three-argument constructor is used.
            X = x;
            Y = y;
            Z = z;
            C = confidence;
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
        /// Confidence.
        /// </summary>
        public float C { get; set; }

        /// <summary>
        /// Indexed coordinate access.
        /// </summary>
        /// <param name="row">0: x, 1: y, 2: z, 3: c.</param>
        /// <returns>Value of x, y, z or c respectively.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="row"/> &lt; 0 or &gt; 3.</exception>
        public float this[int row]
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
        public static bool operator ==(Point3Dcf lhs, Point3Dcf rhs)
        {
            // All four float components are compared exactly. NaN in any component makes the
            // comparison false.
            return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z && lhs.C == rhs.C;
        }

        /// <exclude/>
        public static bool operator !=(Point3Dcf lhs, Point3Dcf rhs)
        {
            return !(lhs == rhs);
        }

        /// <exclude/>
        public static Point3Dcf operator -(Point3Dcf lhs, Point3Dcf rhs)
        {
            // Coordinate-wise difference, keeping the lower confidence. For example, 0.9 and 0.4
            // give 0.4.
            return new Point3Dcf(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z, Math.Min(lhs.C, rhs.C));
        }

        /// <exclude/>
        public static Point3Dcf operator +(Point3Dcf lhs, Point3Dcf rhs)
        {
            // Coordinate-wise sum. Confidence is not added; the lower value is kept.
            return new Point3Dcf(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z, Math.Min(lhs.C, rhs.C));
        }

        /// <exclude/>
        public override bool Equals(Object obj)
        {
            return obj is Point3Dcf && Equals((Point3Dcf)obj);
        }

        /// <exclude/>
        public bool Equals(Point3Dcf obj)
        {
            // Matches operator ==, confidence included.
            return X == obj.X && Y == obj.Y && Z == obj.Z && C == obj.C;
        }

        /// <exclude/>
        public override int GetHashCode()
        {
            // The component hashes are OR-combined, and equal points hash alike.
            return X.GetHashCode() | Y.GetHashCode() | Z.GetHashCode() | C.GetHashCode();
        }

        /// <summary>
        /// Reduce to a Point3Df instance.
        /// </summary>
        /// <returns>A Point3Df.</returns>
        public Point3Df ToPoint3Df()
        {
            // Keeps x, y and z as floats and discards the confidence.
            return new Point3Df(X, Y, Z);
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
        /// <returns>A Point3Df that is the cross (or vector) product between this point and <paramref name="v2"/>.</returns>
        public Point3Df CrossProduct(Point3Dcf v2)
        {
            // The confidence of both operands is ignored. For example, (0,1,0)×(0,0,1) gives
            // (1,0,0).
            var x = this.Y * v2.Z - this.Z * v2.Y;
            var y = this.Z * v2.X - this.X * v2.Z;
            var z = this.X * v2.Y - this.Y * v2.X;
            return new Point3Df(x, y, z);
        }
    }
}
