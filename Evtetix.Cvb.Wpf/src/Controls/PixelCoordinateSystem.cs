namespace Evtetix.Cvb.Wpf.Controls {

	/// <summary>
	/// The coordinate system by which an image can be addressed.
	/// </summary>
	public enum PixelCoordinateSystem {
		/// <summary>
		/// Coordinates start
		/// with the left top corner pixel of the image.
		/// </summary>
		LeftTop,
		/// <summary>
		/// Coordinates start in the center of the 
		/// left top corner pixel.
		/// </summary>
		Barycentric
	}

}
