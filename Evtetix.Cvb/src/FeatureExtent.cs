using System;
using System.Diagnostics;
namespace Evtetix.Cvb
{
	using Properties;

	/// <summary>
	/// Defines a rectangular extent of interest defined by left border, top border, right border and bottom border.
	/// FeatureExtent structure as counterpart to CVCore3DLib.PointCloud.FeatureExtentStruct unmanaged struct as described in Cv3DImgLib_Defs.h.
	/// Uses relative coordinates that are horizontally and vertically centered within the respective components.
	/// Coordinate system may be inverted or mirrored.
	/// </summary>
	public struct FeatureExtent
	{
		#region Constructors

		/// <summary>
		/// Constructs a new instance with the specified Left/Top and Right/Bottom coordinate values.
		/// Left must be smaller or equal to right; top must be smaller or equal to bottom.
		/// </summary>
		public FeatureExtent(int left, int top, int right, int bottom)
		{
			// Borders are inclusive and may be equal. Left 2 and Right 5 give Width 4, and equal
			// borders give Width 1.
			if (left > right)
			{
				throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, int.MinValue, left, right));
			}
			if (top > bottom)
			{
				throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, int.MinValue, top, bottom));
			}

			_left = left;
			_top = top;
			_right = right;
			_bottom = bottom;
		}

		#endregion

		#region Fields and Properties

		/// <summary>
		/// Gets or sets the left border.
		/// Left must not be larger than right.
		/// </summary>
		public int Left
		{
			get
			{
				return _left;
			}
			set
			{
				// Each setter checks against the other border's current value, so the order of
				// assignments matters. To move 0..5 to 10..15, set Right before Left; setting Left
				// first throws.
				if (value > Right)
				{
					throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, int.MinValue, value, Right));
				}
				else
				{
					_left = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the top border
		/// Top must not be larger than bottom.
		/// </summary>
		public int Top
		{
			get
			{
				return _top;
			}
			set
			{
				if (value > Bottom)
				{
					throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, int.MinValue, value, Bottom));
				}
				else
				{
					_top = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the right border.
		/// Right must not be smaller than left.
		/// </summary>
		public int Right
		{
			get
			{
				return _right;
			}
			set
			{
				if (value < Left)
				{
					// The message reports Left as the lower bound and int.MaxValue as the upper
					// bound.
					throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, Left, value, int.MaxValue));
				}
				else
				{
					_right = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the bottom border.
		/// Bottom must not be smaller than top.
		/// </summary>
		public int Bottom
		{
			get
			{
				return _bottom;
			}
			set
			{
				if (value < Top)
				{
					throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, Top, value, int.MaxValue));
				}
				else
				{
					_bottom = value;
				}
			}
		}

		/// <summary>
		/// Size of the feature extent.
		/// </summary>
		public Size2D Size => new Size2D(Width, Height);

		/// <summary>
		/// Width of the feature extent.
		/// </summary>
		public int Width => Right - Left + 1;

		/// <summary>
		/// Height of the feature extent.
		/// </summary>
		public int Height => Bottom - Top + 1;

		#endregion

		#region Private fields

		/// <summary>
		/// default(FeatureExtent) skips the constructor checks and yields 0, 0, 0, 0. That is still
		/// valid and has a Size of 1 x 1.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _left;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _top;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _right;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _bottom;

		#endregion
	}
}
