/*
 * 2x2 double matrices and affine transforms built from them, where a point x maps to Matrix * x +
 * Translation. MatrixD supplies construction from rotation, scale or columns, arithmetic, a
 * determinant and in-place inversion; AffineMatrixD composes and inverts through those operators.
 * Equality compares the four entries exactly.
 */
using System;

namespace Evtetix.Cvb
{
public struct AffineMatrixD
{
	public Point2Dd Translation
	{
		get;
		set;
	}

	public MatrixD Matrix
	{
		get;
		set;
	}

	public AffineMatrixD( MatrixD m, Point2Dd p )
		: this()
	{
		Translation = p;
		Matrix = m;
	}

	public void	Invert()
	{
		// Matrix is replaced by its inverse before Translation is updated, so the new translation
		// is the inverted matrix times -t, undoing x -> Mx + t.
		MatrixD inverted = Matrix;
		inverted.Invert();
		Matrix = inverted;
		Translation = Matrix * ( -1.0 * Translation );
	}

	public bool	IsTranslation
	{
		// Exact comparison: any rounding residue in the matrix makes this false.
		get { return Matrix == MatrixD.Identity; }
	}

	public static readonly AffineMatrixD	Identity = new AffineMatrixD( MatrixD.Identity, Point2Dd.Empty );

	public override string	ToString()
	{
		return "[" + Matrix + "; " + Translation + "]";
	}

	public static AffineMatrixD	operator * (AffineMatrixD lhs, AffineMatrixD rhs)
	{
		// The composite applies rhs first, then lhs: M1(M2 x + t2) + t1.
		return new AffineMatrixD( lhs.Matrix * rhs.Matrix, lhs.Matrix * rhs.Translation + lhs.Translation );
	}
}

public struct MatrixD
{
	public MatrixD( double a11, double a12, double a21, double a22 )
		: this()
	{
		A11 = a11;
		A12 = a12;
		A21 = a21;
		A22 = a22;
	}

	public MatrixD( Angle rotation )
		: this( rotation, 1.0 )
	{ }

	public MatrixD( Angle rotation, double scale )
		: this()
	{
		// Scaled rotation [[s cos, -s sin], [s sin, s cos]]; for example 90 degrees with scale 2
		// maps (1,0) to approximately (0,2).
		A11 = scale * AngleMath.Cos( rotation );
		A22 = A11;
		A21 = scale * AngleMath.Sin( rotation );
		A12 = -A21;
	}

	public MatrixD( double scale )
		: this( scale, scale )
	{ }

	public MatrixD( double scaleX, double scaleY )
		: this()
	{
		// Off-diagonal entries stay zero from this(), giving a pure axis scaling.
		A11 = scaleX;
		A22 = scaleY;
	}

	/// <summary>
	/// Arguments are columns, so column1 fills A11 and A21.
	/// </summary>
	public MatrixD( Point2Dd column1, Point2Dd column2 )
		: this( column1.X, column2.X, column1.Y, column2.Y )
	{ }

	public double A11
	{
		get;
		set;
	}

	public double A12
	{
		get;
		set;
	}

	public double A21
	{
		get;
		set;
	}

	public double A22
	{
		get;
		set;
	}

	public static readonly MatrixD Identity = new MatrixD( 1.0, 0.0, 0.0, 1.0 );

	public static readonly MatrixD Empty = new MatrixD();

	public override string ToString()
	{
		return String.Format( "[11={0:g}; 12={1:g}; 21={2:g}; 22={3:g}]", A11, A12, A21, A22 );
	}

	public double Det
	{
		get { return A11 * A22 - A21 * A12; }
	}

	public void Invert()
	{
		// assumes det != 0
		double detInv = 1.0 / Det;
		// Adjugate divided by the determinant; for example [[2,0],[0,4]] has Det 8 and inverts to
		// [[0.5,0],[0,0.25]].
		this = new MatrixD( A22 * detInv, -A12 * detInv,
							-A21 * detInv, A11 * detInv );
	}

	// operator overloads
	#region operator overloads
	public static MatrixD operator - ( MatrixD lhs, MatrixD rhs )
	{
		return new MatrixD(
			lhs.A11 - rhs.A11, lhs.A12 - rhs.A12,
			lhs.A21 - rhs.A21, lhs.A22 - rhs.A22
			);
	}

	public static MatrixD operator + ( MatrixD lhs, MatrixD rhs )
	{
		return new MatrixD(
			lhs.A11 + rhs.A11, lhs.A12 + rhs.A12,
			lhs.A21 + rhs.A21, lhs.A22 + rhs.A22
			);
	}

	public static MatrixD operator * ( MatrixD lhs, MatrixD rhs )
	{
		return new MatrixD(
			lhs.A11 * rhs.A11 + lhs.A12 * rhs.A21, lhs.A11 * rhs.A12 + lhs.A12 * rhs.A22,
			lhs.A21 * rhs.A11 + lhs.A22 * rhs.A21, lhs.A21 * rhs.A12 + lhs.A22 * rhs.A22
			);
	}

	public static bool operator != ( MatrixD lhs, MatrixD rhs )
	{
		return	lhs.A11 != rhs.A11 ||
				lhs.A12 != rhs.A12 ||
				lhs.A21 != rhs.A21 ||
				lhs.A22 != rhs.A22;
	}

	public static bool operator == ( MatrixD lhs, MatrixD rhs )
	{
		return !( lhs != rhs );
	}

	public static MatrixD operator * ( double lhs, MatrixD rhs )
	{
		return new MatrixD(
			lhs * rhs.A11, lhs * rhs.A12,
			lhs * rhs.A21, lhs * rhs.A22
			);
	}

	/// <summary>
	/// Matrix times column vector.
	/// </summary>
	public static Point2Dd operator * ( MatrixD lhs, Point2Dd rhs )
	{
		return new Point2Dd( lhs.A11 * rhs.X + lhs.A12 * rhs.Y, lhs.A21 * rhs.X + lhs.A22 * rhs.Y );
	}

	public override bool Equals( object obj )
	{
		// Null and boxed values of other types return false.
		if ( !( obj is MatrixD ) )
			return false;

		return ( (MatrixD)obj ) == this;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
	#endregion
}
}
