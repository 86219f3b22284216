using System;
using System.Diagnostics;

namespace Evtetix.Cvb {
	/// <summary>
	/// A CVB 2d affine matrix
	/// </summary>
	public struct AffineMatrix2D {
		/// <summary>
		/// The identity matrix
		/// </summary>
		public static readonly AffineMatrix2D Identity = new AffineMatrix2D(Matrix2D.Identity, Point2Dd.Empty);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Point2Dd _translation;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Matrix2D _matrix;

		/// <summary>
		/// Gets or sets the translation vector (c_x, c_y)
		/// </summary>
		public Point2Dd Translation {
			get { return _translation; }
			set { _translation = value; }
		}

		/// <summary>
		/// Gets or sets the rotation and/or scaling matrix
		/// </summary>
		public Matrix2D Matrix {
			get { return _matrix; }
			set { _matrix = value; }
		}

		/// <summary>
		/// Gets or sets a value within the matrix
		/// </summary>
		public double this[int row, int column] {
			// Reads the value as a 3x3 homogeneous matrix: columns 0 and 1 come from Matrix,
			// column 2 from Translation, and row 2 is always [0, 0, 1]. For example, this[2,0]
			// gives 0.0 and this[2,2] gives 1.0.
			get {
				if (row < 0 || row > 2) throw new ArgumentOutOfRangeException("row");
				if (column < 0 || column > 2) throw new ArgumentOutOfRangeException("column");

				if (column < 2) {
					return row < 2 ? _matrix[row, column] : 0.0;
				}
				else {
					return row < 2 ? _translation[row] : 1.0;
				}
			}
			set {
				// Only rows 0 and 1 can be written, because row 2 is the fixed [0, 0, 1] row that
				// the getter derives.
				if (row < 0 || row > 1) throw new ArgumentOutOfRangeException("row");
				if (column < 0 || column > 2) throw new ArgumentOutOfRangeException("column");

				if (column < 2) _matrix[row, column] = value;
				else _translation[row] = value;
			}
		}

		/// <summary>
		/// Creates a new AffineMatrix2D from matrix and translation
		/// </summary>
		/// <param name="m">matrix</param>
		/// <param name="p">translation</param>
		public AffineMatrix2D(Matrix2D m, Point2Dd p) : this() {
			_translation = p;
			_matrix = m;
		}

		/// <summary>
		/// Inverses the affine transformation.
		/// </summary>
		public void Invert() {
			// Replaces this struct's own value. Called on a copy, such as a value returned from a
			// property, it changes only that copy.
			this = Inverse();
		}

		/// <summary>
		/// Inverses the affine transformation.
		/// </summary>
		public AffineMatrix2D Inverse() {
			Matrix2D inverseMatrix = _matrix.Inverse();

			Point2Dd inverseTranslation = inverseMatrix * (-1.0 * Translation);

			return new AffineMatrix2D(inverseMatrix, inverseTranslation);
		}

		/// <summary>
		/// Gets a value indicating whether the matrix is an identity translation matrix.
		/// </summary>
		public bool IsTranslation {
			// Translation is ignored here, so any pure shift reports true.
			get { return Matrix == Matrix2D.Identity; }
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString() {
			return "[" + Matrix.ToString() + "; " + Translation.ToString() + "]";
		}

		/// <summary>
		/// Combines the transformations represented by lhs and rhs and returns the result.
		/// </summary>
		/// <param name="lhs">Left hand side (LHS) of the expression</param>
		/// <param name="rhs">Right hand side (RHS) of the expression</param>
		/// <returns>The combination of the transformations represented by both affine matrices <paramref name="lhs"/> and <paramref name="rhs"/> </returns>
		public static AffineMatrix2D operator *(AffineMatrix2D lhs, AffineMatrix2D rhs) {
			// Applies rhs first, then lhs: (lhs*rhs)(p) = lhs.M*(rhs.M*p + rhs.t) + lhs.t.
			return new AffineMatrix2D(
				lhs.Matrix * rhs.Matrix,
				lhs.Matrix * rhs.Translation + lhs.Translation
				);
		}
	}
}
