namespace Evtetix.Cvb.WebStreaming
{
	/// <summary>
	/// Represents a converter which allows the transmission of RGBA encoded images.
	/// </summary>
	public class RgbaConverter : Converter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RgbaConverter"/> class.
		/// </summary>
		public RgbaConverter()
			: base(ConverterType.Rgba)
		{
		}
	}
}
