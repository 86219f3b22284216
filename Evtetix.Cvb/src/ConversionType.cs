namespace Evtetix.Cvb {
	/// <summary>
	/// Target of a color transform, passed to native code as the number of target planes.
	/// </summary>
	internal enum ConversionType {
		/// <summary>
		/// A single (monochrome) target plane.
		/// </summary>
		MonoDestination = 1,
	}
}
