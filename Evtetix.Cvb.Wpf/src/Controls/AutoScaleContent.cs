namespace Evtetix.Cvb.Wpf.Controls {
	/// <summary>
	/// Controls whether the content displayed within a display is scaled to image scale when the current
	/// ZoomFactor property of the display has the value of 1.0 and whether image content is scaled by a RenderTransform
	/// or LayoutTransform operation.
	/// </summary>
	public enum AutoScaleContent {
		/// <summary>
		/// An implicit scale operation by a RenderTransform is applied so that overlay content and alike
		/// have the same size as the displayed image, e.g. a 32x32 image is also being displayed as a
		/// 32x32 rectangle both images being scaled by the global display scale factor. Scaling is applied
		/// by a RenderTransform operation.
		/// </summary>
		RenderTransform,
		/// <summary>
		/// An implicit scale operation by a LayoutTransform is applied so that overlay content and alike
		/// have the same size as the displayed image, e.g. a 32x32 image is also being displayed as a
		/// 32x32 rectangle both images being scaled by the global display scale factor. Scaling is applied
		/// by a LayoutTransform operation.
		/// </summary>
		LayoutTransform,
		/// <summary>
		/// No implicit scale operation is applied. Overlaid content is displayed in original size,
		/// e.g. a 32x32 image may be displayed as a 128x128 rectangle.
		/// </summary>
		Off
	}
}
