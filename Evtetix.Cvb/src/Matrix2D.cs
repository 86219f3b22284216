using System;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Two Dimensional Affine Matrix structure
	/// </summary>
	public struct Matrix2D
	{
		#region --- Constructors ---

#pragma warning disable MA0023
		/// <summary>
		/// Creates a new instance of a matrix with the given parameters
		/// </summary>
		/// <param name="a11">Value A11 of the Matrix.</param>
		/// <param name="a12">Value A12 of the Matrix.</param>
		/// <param name="a21">Value A21 of the Matrix.</param>
		/// <param name="a22">Value A22 of the Matrix.</param>
		public Matrix2D(double a11, double a12, double a21, double a22)
		{
			// Arguments are in row order: first row (a11, a12), then second row (a21, a22).
			A11 = a11;
			A12 = a12;
			A21 = a21;
			A22 = a22;
		}
#pragma warning restore MA0023


		/// <summary>
		/// Initializes a new instance of the <see cref="Matrix2D"/> class.
        /// The resulting matrix is a rotation matrix.
		/// </summary>
		/// <param name="rotation">The rotation angle by which the matrix shall rotate.</param>
        public Matrix2D(Angle rotation) : this(rotation, 1) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Matrix2D"/> class.
		/// </summary>
		/// <param name="rotation">The rotation angle used to compute the matrix.</param>
		/// <param name="scale">The scaling factor used to compute the matrix.</param>
		public Matrix2D(Angle rotation, double scale) : this()
		{
			// Builds scale times the rotation [[cos, -sin], [sin, cos]]. Example: 90 degrees with
			// scale 2 gives about A11 = 0, A12 = -2, A21 = 2, A22 = 0, so (1, 0) maps to (0, 2).
			A11 = scale * AngleMath.Cos(rotation);
			A22 = A11;
			A21 = scale * AngleMath.Sin(rotation);
			A12 = -A21;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Matrix2D"/> class.
		/// </summary>
		/// <param name="scale">The scaling factor by which the matrix shall scale the values.</param>
		public Matrix2D(double scale) : this(scale, scale) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Matrix2D"/> class.
		/// </summary>
		/// <param name="scaleX">The scale to apply in x direction.</param>
		/// <param name="scaleY">The scale to apply in y direction.</param>
		public Matrix2D(double scaleX, double scaleY) : this()
		{
			// The this() call zeroes all four entries first, so A12 and A21 stay 0 and the matrix
			// only scales each axis.
			A11 = scaleX;
			A22 = scaleY;
		}

		/// <summary>
        /// Initializes a new instance of the <see cref="Matrix2D"/> class.
		/// </summary>
        /// <param name="column1">Values for (A11; A21).</param>
        /// <param name="column2">Values for (A12; A22).</param>
        public Matrix2D(Point2Dd column1, Point2Dd column2)
          : this(column1.X, column2.X, column1.Y, column2.Y) { }

		#endregion

		#region --- Public Properties ---

		/// <summary>
		/// Row-1/Column-1 value of the two-dimensional matrix
		/// </summary>
		public double A11 { get; set; }
		
		/// <summary>
		/// Row-1/Column-2 value of the two-dimensional matrix
		/// </summary>
		public double A12 { get; set; }
		
		/// <summary>
		/// Row-2/Column-1 value of the two-dimensional matrix
		/// </summary>
		public double A21 { get; set; }
		
		/// <summary>
		/// Row-2/Column-2 value of the two-dimensional matrix
		/// </summary>
		public double A22 { get; set; }

		//Matrix Indexer allows access of the matrix elements using Matrix[row, col] Notation
		/// <summary>
		/// Simplified access to the values using a [row, column] like notation
		/// </summary>
        /// <param name="row">The number of the row</param>
        /// <param name="column">The number of the column</param>
		public double this[int row, int column]
		{
			get
			{
				// Only indices 0 and 1 are valid; this check must stay ahead of the pointer
				// access, which has no bounds of its own.
				if (row < 0 || row > 1) throw new ArgumentOutOfRangeException(nameof(row));
                if (column < 0 || column > 1) throw new ArgumentOutOfRangeException(nameof(column));
				unsafe
				{
					// The pointer cast relies on the four backing fields lying in declaration
					// order A11, A12, A21, A22, so row * 2 + column picks the entry; [1, 0] is
					// index 2, which is A21. fixed pins the struct in case it lives inside a heap
					// object.
					fixed (Matrix2D* pThis = &this)
						return ((double*)pThis)[row * 2 + column];
				}
			}
			set
            {
                if (row < 0 || row > 1) throw new ArgumentOutOfRangeException(nameof(row));
                if (column < 0 || column > 1) throw new ArgumentOutOfRangeException(nameof(column));
				unsafe
                {
					// The write goes to this instance; used on a copy, such as a value returned
					// from a property, only the copy changes.
					fixed (Matrix2D* pThis = &this)
						((double*)pThis)[row * 2 + column] = value;
				}

            }
		}

        /// <summary>
        /// Determinant of the two-dimensional matrix
        /// </summary>
        public double Det => A11 * A22 - A21 * A12;
		#endregion


		#region --- Public Methods ---

		/// <summary>
		/// Invert Matrix
		/// </summary>
        public void Invert()
        {
            // Replaces all four entries at once with the inverse.
            this = Inverse();
        }

		/// <summary>
		/// Calculates the inverse matrix 
		/// </summary>
        public Matrix2D Inverse()
        {
            // A zero determinant gives an infinite reciprocal, so the entries become infinite or
            // NaN; no exception is thrown. Example: [[2, 0], [0, 4]] has Det 8 and inverse [[0.5,
            // 0], [0, 0.25]].
            double det = 1.0 / Det;
            return new Matrix2D(A22 * det, -A12 * det, -A21 * det, A11 * det);
        }
		#endregion


		#region --- Operators ---

		/// <summary>
		/// Binary Minus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static Matrix2D operator -(Matrix2D lhs, Matrix2D rhs)
		{
			return new Matrix2D(lhs.A11 - rhs.A11, lhs.A12 - rhs.A12,
                                     lhs.A21 - rhs.A21, lhs.A22 - rhs.A22);
		}

		/// <summary>
		/// Binary Plus
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static Matrix2D operator +(Matrix2D lhs, Matrix2D rhs)
		{
			return new Matrix2D(lhs.A11 + rhs.A11, lhs.A12 + rhs.A12,
                                     lhs.A21 + rhs.A21, lhs.A22 + rhs.A22);
		}

		/// <summary>
		/// Binary Multiply
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static Matrix2D operator *(Matrix2D lhs, Matrix2D rhs)
		{
			// Row-by-column product; (lhs * rhs) * p equals lhs * (rhs * p), so rhs acts on a
			// point first.
			return new Matrix2D(lhs.A11 * rhs.A11 + lhs.A12 * rhs.A21, 
				lhs.A11 * rhs.A12 + lhs.A12 * rhs.A22,
				lhs.A21 * rhs.A11 + lhs.A22 * rhs.A21, 
				lhs.A21 * rhs.A12 + lhs.A22 * rhs.A22);
		}

		/// <summary>
		/// Not Equals Operator
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static bool operator !=(Matrix2D lhs, Matrix2D rhs)
		{
			// Exact floating-point comparison with no tolerance; a NaN entry makes a matrix
			// unequal even to itself.
			return (lhs.A11 != rhs.A11 || lhs.A12 != rhs.A12 || 
                    lhs.A21 != rhs.A21 || lhs.A22 != rhs.A22);
		}

		/// <summary>
		/// Equals Operator
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
		public static bool operator ==(Matrix2D lhs, Matrix2D rhs)
		{
			return !(lhs != rhs);
		}

		/// <summary>
		/// Binary Multiply (Scaling)
		/// </summary>
		/// <param name="lhs">Left-Hand-Side</param>
		/// <param name="rhs">Right-Hand-Side</param>
        public static Matrix2D operator *(double lhs, Matrix2D rhs)
        {
            // Only the scalar-on-the-left form is defined.
            return new Matrix2D(lhs * rhs.A11, lhs * rhs.A12, lhs * rhs.A21, lhs * rhs.A22);
        }

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="obj">Object</param>
		public override bool Equals(object obj)
		{
			// Any object that is not a Matrix2D, including null, is unequal.
			if (!(obj is Matrix2D)) return false;
            return (Matrix2D)obj == this;
		}

        /// <summary>
		/// Hash code
        /// </summary>
		/// <returns>The hash code, representing the struct only approximatly correct</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

		/// <summary>
		/// String Representation
		/// </summary>
		public override string ToString()
		{
			return $"[11={A11:g}; 12={A12:g}; 21={A21:g}; 22={A22:g}]";
		}

		#endregion

		#region --- Constants ---

		/// <summary>
		/// Unity Matrix
		/// </summary>
		public static readonly Matrix2D Identity = new Matrix2D(1, 0, 0, 1);

		/// <summary>
		/// Empty Matrix
		/// </summary>
		public static readonly Matrix2D Empty = new Matrix2D();
        #endregion
    }
}
