using System;

namespace Evtetix.Cvb.Geometry2D
{
	/// <summary>
	/// This structure represents a segment of a line in two dimensional space.
	/// </summary>
	public struct LineSegment
	{
		/// <summary>
		/// Creates a new instance of the <c>LineSegment</c> structure.
		/// </summary>
		/// <param name="p0">Start of the line segment.</param>
		/// <param name="p1">End of the line segment.</param>
		public LineSegment(Point2D p0, Point2D p1)
			: this()
		{
			// Chaining to this() lets the auto-property setters run in a struct constructor before
			// all fields are assigned.
			P0 = p0;
			P1 = p1;
		}

		/// <summary>
		/// Creates a new instance of the <c>LineSegment</c> structure.
		/// </summary>
		/// <param name="x0">The X-coordinate of the start of the line segment.</param>
		/// <param name="y0">The Y-coordinate of the start of the line segment.</param>
		/// <param name="x1">The X-coordinate of the end of the line segment.</param>
		/// <param name="y1">The Y-coordinate of the end of the line segment.</param>
		public LineSegment(int x0, int y0, int x1, int y1)
			: this(new Point2D(x0, y0), new Point2D(x1, y1))
		{
		}

		/// <summary>
		/// Gets or sets the start point of the segment.
		/// </summary>
		/// <value>The start point of the segment.</value>
		public Point2D P0 { get; set; }

		/// <summary>
		/// Gets or sets the end point of the segment.
		/// </summary>
		/// <value>The end point of the segment.</value>
		public Point2D P1 { get; set; }

		/// <summary>
		/// Gets the length of the segment.
		/// </summary>
		/// <value>The length of the segment.</value>
		public double Length
		{
			get
			{
				double x = P1.X - P0.X;
				double y = P1.Y - P0.Y;
				// Example: P0 (0,0) and P1 (3,4) give sqrt(9 + 16) = 5.
				return Math.Sqrt(x * x + y * y);
			}
		}

		/// <summary>
		/// Calculates a list of points on the line between P0 and P1.
		/// This is implemented using Bresenham's algorithm (<a href="http://en.wikipedia.org/wiki/Bresenham%27s_line_algorithm">http://en.wikipedia.org/wiki/Bresenham%27s_line_algorithm</a>).
		/// </summary>
		/// <returns>List of points on the line between P0 and P1.</returns>
		public Point2D[] CalculatePointsOnLine()
		{
			// A zero-length segment yields exactly one point, the same result the general loop
			// would give.
			if (P0 == P1)
			{
				return new Point2D[1] { P0 };
			}
			Point2D delta = new Point2D(P1.X - P0.X, P1.Y - P0.Y);
			Point2D direction = new Point2D(Math.Sign(delta.X), Math.Sign(delta.Y));
			delta.X = Math.Abs(delta.X);
			delta.Y = Math.Abs(delta.Y);
			Point2D straightStep;
			Point2D diagonalStep;
			int shortDistance;
			int longDistance;
			// The axis with the larger span drives the loop. Equal spans take the Y branch, which
			// then steps diagonally every time.
			if (delta.X > delta.Y)
			{
				straightStep = new Point2D(direction.X, 0);
				diagonalStep = new Point2D(direction.X, direction.Y);
				shortDistance = delta.Y;
				longDistance = delta.X;
			}
			else
			{
				straightStep = new Point2D(0, direction.Y);
				diagonalStep = new Point2D(direction.X, direction.Y);
				shortDistance = delta.X;
				longDistance = delta.Y;
			}
			// Both endpoints are included, so there is one point per unit of the longer span plus
			// one: (0,0) to (5,2) gives 6 points.
			Point2D[] points = new Point2D[longDistance + 1];
			Point2D current = P0;
			points[0] = current;
			// Starting at half the long span rounds each step to the nearest pixel instead of
			// lagging behind the ideal line.
			int error = longDistance / 2;
			for (int i = 1; i <= longDistance; i++)
			{
				// Example (0,0) to (5,2): error runs 2, 0, 3, 1, 4, 2, giving (1,0), (2,1), (3,1),
				// (4,2), (5,2), which ends at P1.
				error -= shortDistance;
				if (error < 0)
				{
					error += longDistance;
					current.X += diagonalStep.X;
					current.Y += diagonalStep.Y;
				}
				else
				{
					current.X += straightStep.X;
					current.Y += straightStep.Y;
				}
				points[i] = current;
			}
			return points;
		}
	}
}
