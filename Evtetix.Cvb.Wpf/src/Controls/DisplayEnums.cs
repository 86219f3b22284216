using System;

namespace Evtetix.Cvb.Wpf.Controls {

	/// <summary>
	/// The units in which a length given as a parameter.
	/// </summary>
	public enum LengthUnit {
		/// <summary>
		/// The length in the coordinate system of the image.
		/// </summary>
		ImagePixel,
		/// <summary>
		/// The length in the coordinate system of the display.
		/// </summary>
		DeviceIndependentPixel
	}
	
	/// <summary>
	/// The mouse-based information that can be displayed on a display.
	/// </summary>
	[Flags]
	public enum MouseOverInformation {
		/// <summary>
		/// No mouse-based information will be displayed.
		/// </summary>
		None = 0,

		/// <summary>
		/// Information about the actual position of the mouse cursor in the coordinate system
		/// of the image will be displayed.
		/// </summary>
		MouseCursor = 1,

		/// <summary>
		/// Informaton about the pixel dimension of the image will be displayed in order to
		/// support a user in synchronizing mouse clicks and moves to the underlying pixel data
		/// of the image.
		/// </summary>
		ImageDimension = 2,

		/// <summary>
		/// All mouse-based information willbe displayed.
		/// </summary>
		All = MouseCursor | ImageDimension
	}
	
	/// <summary>
	/// The placement mode for measure lines.
	/// </summary>
	public enum MeasureLinePlacement {
		/// <summary>
		/// Measure lines will be placed to the left of an assigned display.
		/// </summary>
		Left,
		/// <summary>
		/// Measure lines will be placed to the top of an assigned display.
		/// </summary>
		Top,
		/// <summary>
		/// Measure lines will be placed to the right of an assigned display.
		/// </summary>
		Right,
		/// <summary>
		/// Measure lines will be placed to the bottom of an assigned display.
		/// </summary>
		Bottom
	}

	/// <summary>
	/// The source of values that will be displayed with measure lines.
	/// </summary>
	public enum MeasureLineValueSource {
		/// <summary>
		/// Pixel-sized length values are used.
		/// </summary>
		ActualSize,
		/// <summary>
		/// A discretized value set is used.
		/// </summary>
		Value
	}
}
