using System;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// Provides a device class that does not support any device image or streaming functionality.
	/// </summary>
	public class NonStreamingDevice : Device
	{
		/// <summary>
		/// A specific device class GUID.
		/// </summary>
		public static readonly Guid Guid = new Guid("{BC2B54C0-172E-49DD-863E-A04C8C6A757E}");

		internal NonStreamingDevice(IntPtr handle, string fileName) :
			base(handle, fileName)
		{
		}

		/// <summary>
		/// A handle change is always rejected for this device class.
		/// </summary>
		internal override void ChangeHandle(IntPtr newHandle, DeviceUpdateMode mode)
		{
			throw new NotSupportedException(Messages.NotSupported);
		}

		/// <summary>
		/// Returns <see langword="null"/>.
		/// </summary>
		public override DeviceImage DeviceImage
		{
			get { return null; }
		}

		/// <summary>
		/// Returns the device class' GUID.
		/// </summary>
		public override Guid DriverGuid
		{
			get
			{
				// Throws after disposal even though the returned value is a constant.
				if (IsDisposed)
					throw new ObjectDisposedException(typeof (NonStreamingDevice).Name);
				return Guid;
			}
		}

		/// <summary>
		/// Returns <see langword="null"/>.
		/// </summary>
		public override Stream Stream
		{
			get { return null; }
		}

		/// <summary>
		/// Returns 0.
		/// </summary>
		public override int StreamCount
		{
			get { return 0; }
		}
	}
}
