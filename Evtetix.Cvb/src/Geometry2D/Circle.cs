using System;
using System.Diagnostics;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Geometry2D
{
	/// <summary>
	/// This structure describes a two-dimensional circle with double coordinates.
	/// </summary>
	public struct Circle
	{
		/// <summary>
		/// Hidden fields keep the debugger view to the Radius and Center properties.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double _radius;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Point2Dd _center;

		/// <summary>
		/// Initializes a new instance of the <see cref="Circle"/> structure.
		/// </summary>
		/// <param name="center">The center of the circle.</param>
		/// <param name="radius">The radius of the circle.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="radius"/> must be greater or equal to zero.</exception>
		public Circle(Point2Dd center, double radius)
		{
			// Zero is a valid radius. NaN is not less than zero, so it passes this check.
			if (radius < 0.0)
			{
				throw new ArgumentOutOfRangeException(
					"radius",
					string.Format(Messages.ValueOutOfRange, 0, radius, double.PositiveInfinity));
			}
			_center = center;
			_radius = radius;
		}

		/// <summary>
		/// Gets or sets the radius of the circle.
		/// </summary>
		/// <value>The radius of the circle.</value>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Value must be greater or equal to zero.</exception>
		public double Radius
		{
			get
			{
				return _radius;
			}
			set
			{
				if (value < 0.0)
				{
					throw new ArgumentOutOfRangeException(
						"Radius",
						string.Format(Messages.ValueOutOfRange, 0, value, double.PositiveInfinity));
				}
				_radius = value;
			}
		}

		/// <summary>
		/// The center of the circle.
		/// </summary>
		/// <value>The center of the circle.</value>
		public Point2Dd Center
		{
			get
			{
				return _center;
			}
			set
			{
				_center = value;
			}
		}

		/// <summary>
		/// Checks whether a point lies inside the circle.
		/// </summary>
		/// <param name="pt">The point.</param>
		/// <returns><c>true</c> if the point lies inside the circle; otherwise <c>false</c>.</returns>
		public bool Contains(Point2Dd pt)
		{
			// The boundary counts as inside: with center (0,0) and radius 5, the point (3,4) is
			// contained.
			return (pt - Center).Length <= Radius;
		}

		/// <summary>
		/// Checks whether a point lies inside the circle.
		/// </summary>
		/// <param name="pt">The point.</param>
		/// <param name="epsilon">Only points whose distance from the circle radius is smaller than 
		/// this value are declared to lie on the radius.</param>
		/// <returns><c>true</c> if the point lies on the circle radius; otherwise <c>false</c>.</returns>
		public bool IsOnRadius(Point2Dd pt, double epsilon)
		{
			// A point exactly epsilon off the circle still counts. Radius 5 and epsilon 0.1 accept
			// (3,4.05), whose distance is about 5.04. A negative epsilon never matches.
			return Math.Abs((pt - Center).Length - Radius) <= epsilon;
		}
	}
}
