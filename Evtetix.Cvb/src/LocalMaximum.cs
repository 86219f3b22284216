using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Simple point with a value at each position
	/// </summary>
    [StructLayout(LayoutKind.Sequential)]
	public readonly struct LocalMaximum : IPosition, IQualified
	{
		/// <summary>
        /// Position of the extrema (local maximum)
        /// </summary>
        public readonly Point2Dd Position;
		/// <summary>
        /// Value of the extrema (local maximum)
		/// </summary>
        public readonly double Value;

		/// <summary>
        /// Position in X direction
        /// </summary>
        public double X => Position.X;
		/// <summary>
        /// Position in Y direction
        /// </summary>
        public double Y => Position.Y;
		/// <summary>
        /// Returns the sub-pixel exact extrema value
        /// </summary>
        public double Quality => Value;

		#region --- Interop ---

        /// <summary>
        /// Expects at least three values in the order x, y, value; a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal LocalMaximum(double[] val)
		{
			Position = new Point2Dd(val[0], val[1]);
			Value = val[2];
		}

		#endregion

		/// <summary>
		/// String representation used for debugging purposes
		/// </summary>
		public override string ToString()
		{
			// Example: value 12.5 at (3, 4) prints as "12.5@[x=3; y=4]".
			return $"{Value}@{Position}";
		}
	}
}
