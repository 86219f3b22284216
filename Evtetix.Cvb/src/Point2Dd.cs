using System;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Simple point with double X and Y coordinates
	/// </summary>
	public struct Point2Dd : IPosition, IEquatable<Point2Dd>
	{
		#region --- Constructors ---

		/// <summary>
		/// Initializes a new instance of the <see cref="Point2Dd"/> struct.
		/// </summary>
		/// <param name="pt">The source to copy.</param>
		public Point2Dd(Point2D pt)
			: this(pt.X, pt.Y)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Point2Dd"/> struct.
		/// </summary>
		/// <param name="x">The X-coordinate value.</param>
		/// <param name="y">The Y-coordinate value.</param>
		public Point2Dd(double x, double y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Point2Dd"/> struct.
		/// </summary>
		/// <param name="phi">Angle to rotate a unit vector.</param>
		/// <param name="r">The Length of the point.</param>
        public Point2Dd(Angle phi, double r)
            : this(r * AngleMath.Cos(phi), r * AngleMath.Sin(phi))
		{
		}

		#endregion


		#region --- Interop ---

		/// <summary>
		/// Expects at least two values, x then y.
		/// </summary>
		internal Point2Dd(double[] xy) : this(xy[0], xy[1])
		{
		}

		#endregion


		#region --- Public Properties ---

		/// <summary>
		/// X-coordinate.
		/// </summary>
		/// <remarks>
		/// This is the row side of the vector.
		/// </remarks>
		public double X { get; set; }
		/// <summary>
		/// Y-coordinate.
		/// </summary>
		/// <remarks>
		/// This is the column side of the vector.
		/// </remarks>
		public double Y { get; set; }

		/// <summary>
		/// Provides direct access to the row-th element of the vector.
		/// </summary>
		/// <param name="row">Vector row index, which must be either 0 or 1</param>
        public double this[int row]
        {
            get
            {
				// Index 0 is X and 1 is Y; anything else throws.
				switch (row)
				{
					case 0: return X;
					case 1: return Y;
					default: throw new ArgumentOutOfRangeException(nameof(row));
				}
            }
            set
            {
				switch (row)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					default: throw new ArgumentOutOfRangeException(nameof(row));
				}
            }
        }

        /// <summary>
        /// Length of the vector.
        /// </summary>
        public double Length
        {
            get
            {
                // Example: (3, 4) has length 5.
                return Math.Sqrt(X * X + Y * Y);
            }
            set
            {
                // Keeps the direction and rescales. Example: (3, 4) with Length = 10 becomes (6,
                // 8). A negative value points the vector the opposite way, and Length then reads
                // back positive.
                this = new Point2Dd(Phi, value);
            }
        }

		/// <summary>
		/// The angle of the vector.
		/// </summary>
		public Angle Phi
        {
            get
            {
                // Y comes first, as in Math.Atan2; (0, 1) gives 90 degrees.
                return AngleMath.Atan2(Y, X);
            }
            set
            {
                // Keeps the length and turns the vector. Example: (3, 4) with Phi = 0 becomes (5,
                // 0); Phi = 90 degrees gives about (0, 5), since cos 90 is not exactly 0 in
                // floating point.
                this = new Point2Dd(value, Length);
            }
        }

		#endregion


		#region --- Operators ---

        ///<summary>
        ///Used to test equality of a Point2Dd objects
        ///</summary>
		public override bool Equals(object obj)
        {
			return obj is Point2Dd dd && Equals(dd);
        }

        /// <summary>
		/// Used to test equality of two <see cref="Point2Dd"/> objects.
        /// </summary>
		public bool Equals(Point2Dd rhs)
        {
            // Exact comparison without tolerance; NaN coordinates never compare equal.
            return X == rhs.X && Y == rhs.Y;
        }

        /// <summary>
		/// Generates a hash code for an <see cref="Point2Dd"/> object.
        /// </summary>
        /// <returns>Hash code of this object</returns>
        public override int GetHashCode()
        {
            return X.GetHashCode() | Y.GetHashCode();
        }

        /// <summary>
		/// String representation of the value
        /// </summary>
        /// <returns>The string to represent this object</returns>
        public override string ToString()
        {
            return $"[x={X:g}; y={Y:g}]";
        }


        /// <summary>
        /// Convert to integer value <see cref="Point2D"/> representation
        /// </summary>
        /// <returns>Integer value <see cref="Point2D"/> of the value</returns>
        public Point2D ToPoint2D()
        {
			// Math.Round defaults to round-half-to-even: 2.5 gives 2, 3.5 gives 4, -2.5 gives -2.
			// Coordinates outside the int range give an unspecified value in an unchecked context
			// instead of throwing.
			return new Point2D((int)Math.Round(X), (int)Math.Round(Y));
        }

		/// <summary>
		/// Binary Minus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static Point2Dd operator -(Point2D lhs, Point2Dd rhs)
		{
			// Mixed integer and double operands always give a Point2Dd result.
			return new Point2Dd(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}

		/// <summary>
		/// Binary Plus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static Point2Dd operator +(Point2D lhs, Point2Dd rhs)
		{
			return new Point2Dd(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}

		/// <summary>
		/// Binary Minus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
        public static Point2Dd operator -(Point2Dd lhs, Point2D rhs)
		{
			return new Point2Dd(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}

		/// <summary>
		/// Binary Plus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
        public static Point2Dd operator +(Point2Dd lhs, Point2D rhs)
		{
			return new Point2Dd(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}

		/// <summary>
		/// Binary Minus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static Point2Dd operator -(Point2Dd lhs, Point2Dd rhs)
		{
			return new Point2Dd(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}

		/// <summary>
		/// Binary Plus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
        public static Point2Dd operator +(Point2Dd lhs, Point2Dd rhs)
		{
			return new Point2Dd(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}

		/// <summary>
		/// Non-Equality Operator
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static bool operator !=(Point2Dd lhs, Point2Dd rhs)
		{
            return (lhs.X != rhs.X || lhs.Y != rhs.Y);
		}

		/// <summary>
		/// Equality Operator
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
        public static bool operator ==(Point2Dd lhs, Point2Dd rhs)
		{
			return !(lhs != rhs);
		}

		/// <summary>
		/// Multiply matrix vector.
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
        public static Point2Dd operator *(Matrix2D lhs, Point2Dd rhs)
		{
			// Matrix times column vector. Example: the 90-degree rotation [[0, -1], [1, 0]] maps
			// (1, 0) to (0, 1).
			return new Point2Dd(lhs.A11 * rhs.X + lhs.A12 * rhs.Y, 
                                lhs.A21 * rhs.X + lhs.A22 * rhs.Y);
		}

		/// <summary>
		/// Scalar product
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static double operator *(Point2Dd lhs, Point2Dd rhs)
		{
			// Dot product, a scalar; perpendicular vectors give 0.
			return (lhs.X * rhs.X + lhs.Y * rhs.Y);
		}

		/// <summary>
		/// Scalar multiplication.
		/// </summary>
		/// <param name="lhs">The scalar factor.</param>
		/// <param name="rhs">Vector to multiply.</param>
        public static Point2Dd operator *(double lhs, Point2Dd rhs)
		{
			return new Point2Dd(lhs * rhs.X, lhs * rhs.Y);
		}

		/// <summary>
		/// Multiply affine matrix vector.
		/// </summary>
		/// <param name="m">Left-Hand-Side</param>
		/// <param name="p">Right-Hand-Side</param>
		public static Point2Dd operator *(AffineMatrix2D m, Point2Dd p)
		{
			// The linear part is applied first, then the translation is added.
			return m.Matrix * p + m.Translation;
		}

		/// <summary>
		/// Division by scalar
		/// </summary>
		/// <param name="p">Left-Hand-Side</param>
		/// <param name="d">Right-Hand-Side</param>
		public static Point2Dd operator /(Point2Dd p, double d)
		{
			// Dividing by 0 gives infinite or NaN coordinates rather than an exception.
			return new Point2Dd(p.X / d, p.Y / d);
		}
        #endregion


        #region --- Public Constant ---
        /// <summary>
        /// Empty vector.
        /// </summary>
        public static readonly Point2Dd Empty = new Point2Dd();

        /// <summary>
		/// Unit vector in x-direction.
        /// </summary>
        public static readonly Point2Dd UnitVectorX = new Point2Dd(1, 0);

        /// <summary>
		/// Unit vector in y-direction.
        /// </summary>
        public static readonly Point2Dd UnitVectorY = new Point2Dd(0, 1);
		#endregion
	}
}
