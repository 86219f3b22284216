using System;
using System.Diagnostics;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents an affine transformation without projection (it is a 4 x 4 matrix and multiplication by 
	/// a (x, y, z, 1) point vector has (a, b, c, 1) as result, so w is always 1). 
	/// </summary>
	public struct AffineMatrix3D : IEquatable<AffineMatrix3D>
	{
		/// <summary>
		/// Creates a new 3D affine transformation matrix out of the specified parameters.
		/// </summary>
		/// <param name="matrix">The matrix.</param>
		/// <param name="translation">A 3D-Point composing the translation. Not used as "Point"!</param>
		public AffineMatrix3D(Matrix3D matrix, Point3Dd translation)
		{
			_matrix = matrix;
			_translation = translation;
		}

		/// <summary>
		/// Returns the unity matrix 3D
		/// </summary>
		public static AffineMatrix3D Identity => new AffineMatrix3D(Matrix3D.Identity, new Point3Dd(0, 0, 0));


		/// <summary>
		/// Gets/sets the translation vector.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public Point3Dd Translation
		{
			get { return _translation; }
			set { _translation = value; }
		}

		/// <summary>
		/// Gets/sets the matrix
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public Matrix3D Matrix
		{
			get { return _matrix; }
			set { _matrix = value; }
		}

		/// <summary>
		/// Returns a specific element of the matrix.
		/// </summary>
		/// <param name="row">Index of the row.</param>
		/// <param name="column">Index of the column.</param>
		public double this[int row, int column]
		{
			get
			{
				// The getter accepts the full 4 x 4 range. Row 3 is not stored and always reads as
				// (0, 0, 0, 1): this[3, 3] is 1 and this[3, 0] is 0.
				if (row < 0 || row > 3) throw new ArgumentOutOfRangeException("row");
				if (column < 0 || column > 3) throw new ArgumentOutOfRangeException("column");

				if (column < 3)
				{
					return (row < 3) ? _matrix[row, column] : 0;
				}
				else // column == 3
				{
					return (row < 3) ? _translation[row] : 1;
				}
			}
			set
			{
				// Only rows 0 to 2 can be set, because row 3 is fixed and has no storage.
				if (row < 0 || row > 2) throw new ArgumentOutOfRangeException("row");
				if (column < 0 || column > 3) throw new ArgumentOutOfRangeException("column");

				if (column < 3)
				{
					// This writes through the field, not the Matrix property. Going through the
					// property would change only a returned copy.
					_matrix[row, column] = value;
				}
				else // column == 3
				{
					_translation[row] = value;
				}
			}
		}

		/// <summary>
		/// Multiplies the matrix with another matrix.
		/// </summary>
		/// <param name="lhs">The matrix to multiply with rhs from the left.</param>
		/// <param name="rhs">The matrix to multiply with lhs from the right.</param>
		/// <returns>The matrix result of lhs and rhs multiplied together.</returns>
		public static AffineMatrix3D operator *(AffineMatrix3D lhs, AffineMatrix3D rhs)
		{
			// Composition applies rhs first, then lhs: (A1, t1) * (A2, t2) = (A1 A2, A1 t2 + t1).
			// With identity matrices, translations (1, 0, 0) and (0, 2, 0) give (1, 2, 0).
			// Swapping the operands changes the result once the matrices are not identity.
			return new AffineMatrix3D(lhs.Matrix * rhs.Matrix, (lhs.Matrix * rhs.Translation) + lhs.Translation);
		}


		/// <summary>
		/// Determines whether two matrices are equal.
		/// </summary>
		/// <param name="obj">An object that is converted to a 3D affine transformation matrix for comparison.</param>
		/// <returns><b>true</b> when the matrices are equal; otherwise, <b>false</b>.</returns>
		public override bool Equals(object obj)
		{
			return obj is AffineMatrix3D && Equals((AffineMatrix3D)obj);
		}

		/// <summary>
		/// Determines whether a specified matrix is equal to the current matrix.
		/// </summary>
		/// <param name="t2">The Affine3D matrix to compare with the current matrix.</param>
		/// <returns><b>true</b> when the specified matrix is equal to the current matrix; otherwise, <b>false</b>.</returns>
		public bool Equals(AffineMatrix3D t2)
		{
			return Translation.Equals(t2.Translation) && Matrix.Equals(t2.Matrix);
		}

		/// <summary>
		/// Returns a hash code for the current matrix instance.
		/// </summary>
		/// <returns>A hash code for the current <see cref="AffineMatrix3D"/></returns>
		public override int GetHashCode()
		{
			// Equal instances give equal hashes, because Equals compares these same two parts.
			return Translation.GetHashCode() | Matrix.GetHashCode();
		}


		/// <summary>
		/// Retrieves a text representation of the current matrix.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return @"[" + Matrix + @"; " + Translation + @"]";
		}

		/// <summary>
		/// Inverts the matrix.
		/// </summary>
		/// <exception cref="CvbException">
		/// An error occurred during the matrix inversion. Please check the exception code and message to get more details.
		/// </exception>
		public void Invert()
		{
			// this is replaced only after Inverse returns. If inversion throws, the instance is
			// left unchanged.
			this = Inverse();
		}

		/// <summary>
		/// Retrieves the inverted matrix.
		/// </summary>
		/// <returns>matrix.Invert()</returns>
		/// <exception cref="CvbException">
		/// An error occurred during the matrix inversion. Please check the exception code and message to get more details.
		/// </exception>
		public AffineMatrix3D Inverse()
		{
			AffineMatrix3D result;
			// This instance is passed by reference and the result goes into a separate local. The
			// input is never overwritten, and the result is returned only when reval is not
			// negative.
			var reval = CVCore3DLib.InvertTransformation(ref this, out result);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, @"Error inverting matrix");
			}
			return result;
		}

		#region Fields

		/// <summary>
		/// Field declaration order sets the memory layout passed by ref to native calls. Keep
		/// _translation before _matrix.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Point3Dd _translation;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Matrix3D _matrix;

		#endregion
	}
}
