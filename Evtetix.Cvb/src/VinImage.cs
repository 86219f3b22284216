using Evtetix.Cvb.Driver;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents an image acquired by a Vin device.
	/// </summary>
	public class VinImage : DeviceImage
	{
		/// <summary>
		/// Adds only construction from a Vin device.
		/// </summary>
		internal VinImage(VinDevice device) : base(device) { }
	}
}
