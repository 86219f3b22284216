namespace Evtetix.Cvb.WebStreaming
{
	/// <summary>
	/// Represents a converter which allows the transmission of raw encoded images.
	/// </summary>
	internal class RawConverter : Converter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RawConverter"/> class.
		/// </summary>
		public RawConverter()
			: base(ConverterType.Raw)
		{
		}
	}
}
