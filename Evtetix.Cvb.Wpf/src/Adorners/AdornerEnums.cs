using System;

namespace Evtetix.Cvb.Wpf.Adorners {
	/// <summary>
	/// The coordinate mode to use for converting device-independent coordinates
	/// to image coordinates.
	/// </summary>
	public enum CoordinateMode {
		/// <summary>
		/// Pixel coordinate mode. This mode ensures enough freedom for the adorner
		/// objects to cover a selected region wholly in its corners.
		/// </summary>
		Pixel,
		/// <summary>
		/// Sub-pixel coordinate mode. This mode ensures whole image pixels to be selected
		/// with the position of the adorner objects.
		/// </summary>
		SubPixel
	}


	/// <summary>
	/// The direction in which adorner objects can move when they are dragged
	/// with the mouse pointer.
	/// </summary>
	[Flags]
	public enum MoveDirection {
		/// <summary>
		/// Adorner object can move horizontally (left or right).
		/// </summary>
		Horizontal = 0x01,
		/// <summary>
		/// Adorner object can move vertically (up or down).
		/// </summary>
		Vertical = 0x02,
		/// <summary>
		/// Adorner object can move both horizontally and vertically.
		/// </summary>
		Both = Vertical | Horizontal
	}

	/// <summary>
	/// Controls whether the adorner object is being limited to remain 
	/// completely inside the image or within the free panning area.
	/// </summary>
	public enum PlacementMode {
		/// <summary>
		/// Adorner object can freely move along the free panning area.
		/// </summary>
		Free = 0,
		/// <summary>
		/// Adorner object will inside the image area where it is still moveable
		/// with the mouse pointer.
		/// </summary>
		StayInsideImage = 1
	}


	/// <summary>
	/// Defines the possible points in a circular adorner to which another
	/// adorner object can connect.
	/// </summary>
	public enum HookPoint {
		/// <summary>
		/// No hook point.
		/// </summary>
		None,
		/// <summary>
		/// The first hook point at the 
		/// nominator angle (descriptor: /NA).
		/// </summary>
		P0,
		/// <summary>
		/// The center Vertex (descriptor: Vertex).
		/// </summary>
		P1,
		/// <summary>
		/// The second hook point at the 
		/// denominator angle (descriptor: /DA).
		/// </summary>
		P2

	}

}
