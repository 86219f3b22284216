namespace Evtetix.Cvb.Geometry2D
{
	/// <summary>
	/// Infinite line in normal form.
	/// </summary>
	public struct Line
	{
		/// <summary>
		/// Kept at length 1 by the Normal setter.
		/// </summary>
		private Point2Dd normal_;

		/// <summary>
		/// Initializes a new instance of the <see cref="Line"/> structure.
		/// </summary>
		/// <param name="normal">The normal vector of the line.</param>
		/// <param name="d">The distance to the one and only point on the line which
		/// lies on the line, defined by the normal vector.</param>
		/// <remarks>The normal vector should be normalized, that means its length must be 1.
		/// If this is not the case, it is normalized automatically.</remarks>
		public Line(Point2Dd normal, double d)
			: this()
		{
			// d is stored as given and not rescaled when the normal is normalised, so it is
			// measured along the unit normal.
			Distance = d;
			Normal = normal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Line"/> structure.
		/// </summary>
		/// <param name="pt1">First point on the line.</param>
		/// <param name="pt2">Second point on the line.</param>
		public Line(Point2Dd pt1, Point2Dd pt2)
			: this()
		{
			Point2Dd normal = pt2 - pt1;
			// Turning the direction by a right angle gives a normal. Points (0,0) and (0,2) give
			// direction (0,2), normal (1,0) and distance 0.
			normal = new Point2Dd(normal.Y, -normal.X);
			Normal = normal;
			Distance = Normal * pt1;
		}

		private void Set(Point2Dd pt1, Point2Dd pt2)
		{
			this = new Line(pt1, pt2);
		}

		/// <summary>
		/// The normal vector of the line.
		/// </summary>
		public Point2Dd Normal
		{
			get
			{
				return normal_;
			}
			set
			{
				normal_ = value;
				normal_.Length = 1.0;
			}
		}

		/// <summary>
		/// The distance to the one and only point of the line which
		/// lies on the line defined by the normal vector.
		/// </summary>
		public double Distance { get; set; }
	}
}
