using System.Windows;
using System.Windows.Controls;

namespace Evtetix.Cvb.Wpf.BitOverlays {
	/// <summary>
	/// Defines the shape of the bit brush.
	/// </summary>
	public enum BitBrushShape {
		/// <summary>
		/// Ellipse-shaped brush.
		/// </summary>
		Ellipse,
		/// <summary>
		/// Rectangle-shaped brush.
		/// </summary>
		Rectangle
	}

}
