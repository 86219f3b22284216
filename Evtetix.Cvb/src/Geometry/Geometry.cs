/*
 * Value types for 2D shapes: integer line segments with pixel rasterization, and double-precision
 * circles, ellipses and lines in normal form. Their setters normalize input, so set radii are
 * non-negative, ellipse rotations are trimmed and line normals have unit length.
 */
using System;

namespace Evtetix.Cvb.Geometry
{

public struct LineSegment
{
	// constructers
	#region constructers
	public LineSegment( Point2D p0, Point2D p1 )
		: this()
	{
		P0 = p0;
		P1 = p1;
	}

	public LineSegment( int x0, int y0, int x1, int y1 )
		: this( new Point2D( x0, y0 ), new Point2D( x1, y1 ) )
	{ }
	#endregion

	// members
	#region properties
	public Point2D P0
	{
		get;
		set;
	}

	public Point2D P1
	{
		get;
		set;
	}

	public double Length
	{
		get
		{
			double dx = P1.X - P0.X;
			double dy = P1.Y - P0.Y;
			return Math.Sqrt( dx * dx + dy * dy );
		}
	}
	#endregion

	// methods
	#region methods
	public Point2D[] CalculatePointsOnLine()
	{
		if ( P0 == P1 )
			return new Point2D[] { P0 };

		// evaluate in all directions
		Point2D d = new Point2D( P1.X - P0.X, P1.Y - P0.Y );

		// calculate sign
		Point2D s = new Point2D( Math.Sign( d.X ), Math.Sign( d.Y ) );

		// make values absolute for easier operation;
		// use operation size from this point on
		d.X = Math.Abs( d.X );
		d.Y = Math.Abs( d.Y );

		// decide operation mode from greater axis
		Point2D inc1, inc2;
		int denominator;
		int numerator;
		// The longer axis advances on every step and the shorter one only when the error term goes
		// negative; equal deltas take the else branch, where every step is diagonal.
		if ( d.X > d.Y ) 
		{
			inc1 = new Point2D( s.X, 0 );
			inc2 = new Point2D( s.X, s.Y );
			denominator = d.Y;
			numerator = d.X;
		}
		else 
		{
			inc1 = new Point2D( 0, s.Y );
			inc2 = new Point2D( s.X, s.Y );
			denominator = d.X;
			numerator = d.Y;
		}

		// line length
		int lineLength = numerator;

		// One point per step along the longer axis plus the start point, so (0,0) to (4,2) gives
		// five points.
		Point2D[] pts = new Point2D[ lineLength + 1 ];

		// start pixel
		Point2D cpt = P0;
		pts[0] = cpt;

		// operate line 
		int mid = numerator / 2;
		// For (0,0) to (4,2), mid starts at 2 and drops by 2 each step; a negative value takes the
		// diagonal step and adds 4 back, giving (1,0), (2,1), (3,1), (4,2).
		for( int i = 1; i <= numerator; ++i )
		{
			mid -= denominator;
			if ( mid < 0 )
			{
				mid += numerator;
				cpt.X += inc2.X;
				cpt.Y += inc2.Y;
			}
			else
			{
				cpt.X += inc1.X;
				cpt.Y += inc1.Y;
			}

			// add point
			pts[i] = cpt;
		}

		return pts;
	}
	#endregion
}

public struct Circle
{
	private double radius_;
	private Point2Dd center_;

	public Circle( Point2Dd center, double radius )
	{
		center_ = center;
		radius_ = radius;
	}

	public double Radius
	{
		get { return radius_; }
		set { radius_ = Math.Abs( value ); }
	}

	public Point2Dd Center
	{
		get { return center_; }
		set { center_ = value; }
	}

	public bool Contains( Point2Dd pt )
	{
		// The test is inclusive, so points exactly on the boundary count as inside.
		return ( pt - this.Center ).Length <= Radius;
	}

	public bool IsOnRadius( Point2Dd pt, double epsilon )
	{
		return Math.Abs( ( pt - this.Center ).Length - Radius ) <= epsilon;
	}
}

public struct Ellipse
{
	private double radiusA_;
	private double radiusB_;
	private Point2Dd center_;
	private Angle rotation_;

	public Ellipse( Point2Dd center, double radiusA, double radiusB, Angle rotation )
	{
		center_ = center;
		radiusA_ = radiusA;
		radiusB_ = radiusB;
		rotation_ = rotation;
		rotation_.IsTrimmed = true;
	}

	public double RadiusA
	{
		// RadiusA reports the larger stored radius and RadiusB the smaller, so A is the major axis
		// whichever field was set.
		get { return Math.Max( radiusA_, radiusB_ ); }
		set { radiusA_ = Math.Abs( value ); }
	}

	public double RadiusB
	{
		get { return Math.Min( radiusA_, radiusB_ ); }
		set { radiusB_ = Math.Abs( value ); }
	}

	public Point2Dd Center
	{
		get { return center_; }
		set { center_ = value; }
	}

	public Angle Rotation
	{
		get { return rotation_; }
		set { rotation_ = value; rotation_.IsTrimmed = true; }
	}

}

public struct Line
{
	private Point2Dd normal_;

	public Line( Point2Dd normal, double d )
		: this()
	{
		D = d;
		Normal = normal;
	}

	public Line( Point2Dd pt1, Point2Dd pt2 )
		: this()
	{
		Point2Dd dist = pt2 - pt1;
		// Turning the direction (dx, dy) into (dy, -dx) gives a perpendicular, which becomes the
		// normal.
		dist = new Point2Dd( dist.Y, -dist.X );
		Normal = dist;
		// Normal is already unit length here; for (0,0) to (2,0) the direction (2,0) gives normal
		// (0,-1) and D = 0.
		D = Normal * pt1;
	}

	private void Set( Point2Dd pt1, Point2Dd pt2 )
	{
		this = new Line( pt1, pt2 );
	}

	public Point2Dd Normal
	{
		get { return normal_; }
		set
		{
			normal_ = value;
			normal_.Length = 1.0;
		}
	}

	public double D
	{
		get;
		set;
	}
}

}
