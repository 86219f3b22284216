using System;

namespace Evtetix.Cvb.Wpf
{

	/// <summary>
	/// Defines properties that describe the rectangle placement
	/// relatively to another rectangle, e.g. image borders or 
	/// positions within a selection rectangle
	/// </summary>
	[Flags]
	public enum RectPos : int {
		/// <summary>
		/// Indicates no position. 
		/// </summary>
		None = 0,
		/// <summary>
		/// Indicates the left border.
		/// </summary>
		LeftBorder = 1,
		/// <summary>
		/// Indicates the top border.
		/// </summary>
		TopBorder = 2,
		/// <summary>
		/// Indicates the right border.
		/// </summary>
		RightBorder = 4,
		/// <summary>
		/// Indicates the bottom border.
		/// </summary>
		BottomBorder = 8, 
		/// <summary>
		/// Indicates the center.
		/// </summary>
		Center = 16,
	}
}
