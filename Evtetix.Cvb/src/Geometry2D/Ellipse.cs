using System;
using System.Diagnostics;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Geometry2D
{
	/// <summary>
	/// Describes an axis aligned ellipse in two dimensional space using double
	/// coordinates.
	/// </summary>
	public struct Ellipse
	{
		/// <summary>
		/// Hidden fields keep the debugger view to the public properties.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double _radiusA;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double _radiusB;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Point2Dd _center;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Angle _rotation;

		/// <summary>
		/// Initializes a new instance of the <see cref="Ellipse"/> structure.
		/// </summary>
		/// <param name="center">The center.</param>
		/// <param name="radiusA">The radius A.</param>
		/// <param name="radiusB">The radius B.</param>
		/// <param name="rotation">The rotation.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="radiusA"/> and <paramref name="radiusB"/> must be both greater or equal to zero.</exception>
		public Ellipse(Point2Dd center, double radiusA, double radiusB, Angle rotation)
		{
			// Both radii are checked before they are ordered, so the reported parameter name
			// matches the argument that failed.
			if (radiusA < 0.0)
			{
				throw new ArgumentOutOfRangeException(
					"radiusA",
					string.Format(Messages.ValueOutOfRange, 0, radiusA, Double.PositiveInfinity));
			}
			if (radiusB < 0.0)
			{
				throw new ArgumentOutOfRangeException(
					"radiusB",
					string.Format(Messages.ValueOutOfRange, 0, radiusB, Double.PositiveInfinity));
			}
			_center = center;
			// The arguments are sorted so RadiusA is never smaller than RadiusB: radii (2, 5) are
			// stored as A = 5, B = 2.
			_radiusA = Math.Max(radiusA, radiusB);
			_radiusB = Math.Min(radiusA, radiusB);
			_rotation = rotation;
			// The constructor and the Rotation setter both store the angle with IsTrimmed set.
			_rotation.IsTrimmed = true;
		}

		/// <summary>
		/// The radius A.
		/// </summary>
		/// <value>The radius A.</value>
		/// <remarks>Radius A is the bigger one of the two radii.</remarks>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Value must be greater or equal to radius B.</exception>
		public double RadiusA
		{
			get
			{
				return _radiusA;
			}
			set
			{
				// Unlike the constructor, the setters never swap: with B = 2, setting A to 1
				// throws. To shrink both radii set B first; to grow both set A first.
				if (value < RadiusB)
				{
					throw new ArgumentOutOfRangeException(
						"RadiusA",
						string.Format(Messages.ValueOutOfRange, RadiusB, value, Double.PositiveInfinity));
				}
				_radiusA = value;
			}
		}

		/// <summary>
		/// The radius B
		/// </summary>
		/// <value>The radius B.</value>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Value must be greater or equal to zero and smaller or equal to radius A.</exception>
		public double RadiusB
		{
			get
			{
				return _radiusB;
			}
			set
			{
				// B must stay within 0 to RadiusA, keeping the ordering set by the constructor.
				if (value < 0.0 || value > RadiusA)
				{
					throw new ArgumentOutOfRangeException(
						"RadiusB",
						string.Format(Messages.ValueOutOfRange, 0, value, RadiusA));
				}
				_radiusB = value;
			}
		}

		/// <summary>
		/// The center of the ellipse.
		/// </summary>
		/// <value>The center of the ellipse.</value>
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
		/// The rotation of the ellipse.
		/// </summary>
		public Angle Rotation
		{
			get
			{
				return _rotation;
			}
			set
			{
				_rotation = value;
				_rotation.IsTrimmed = true;
			}
		}
	}
}
