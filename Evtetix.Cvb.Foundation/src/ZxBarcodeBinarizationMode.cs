namespace Evtetix.Cvb.Foundation
{
	// Summary:
	//     The binarization mode.
	public enum ZxBarcodeBinarizationMode
	{
		/// <summary>
		/// Histogram binarization .
		/// </summary>
		Histogram = 0,
		/// <summary>
		/// Hybrid binarization type.
		/// </summary>
		Hybrid = 1
	}
}
