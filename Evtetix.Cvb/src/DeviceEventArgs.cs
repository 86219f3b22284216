using System;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Specifies information about a <see cref="Device"/> related event.
	/// </summary>
	public class DeviceEventArgs : EventArgs
	{
		/// <summary>
		/// Set only by the constructor; a null device is not rejected.
		/// </summary>
		public Device Device { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceEventArgs"/> class.
		/// </summary>
		/// <param name="device">Device to operate on.</param>
		public DeviceEventArgs(Device device)
		{
			Device = device;
		}
	}
}
