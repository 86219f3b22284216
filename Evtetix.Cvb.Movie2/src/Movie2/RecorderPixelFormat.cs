namespace Evtetix.Cvb.Movie2
{
	/// <summary>
	/// Indicates the pixel format of the images to be recorded.
	/// </summary>
	public enum RecorderPixelFormat
	{
		/// <summary>Pixel format is 8 bit monochrome</summary>
		Mono,
		/// <summary>Pixel format is 24 bit color</summary>
		Color
	}
}
