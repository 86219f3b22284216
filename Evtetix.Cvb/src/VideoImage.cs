using System;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Imaging;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents an image acquired by a video device.
	/// </summary>
	public class VideoImage : DeviceImage
	{
		/// <summary>
		/// This command reads the frame time that GetFrameTime converts from milliseconds.
		/// </summary>
		internal static readonly DeviceControlCommand GetFrameTimeCommand = new DeviceControlCommand(DeviceControlOperation.Get, 0x109);
		
		internal VideoImage(VideoDevice device) : base(device) { }

		internal static UsTimeSpan GetFrameTime(VideoDevice device)
		{
			if (device.IsDisposed)
				throw new ObjectDisposedException(device.GetType().Name);
			device.DeviceControl.SendCommand<double, double>(GetFrameTimeCommand, 0, out var value);
			// The driver value is taken as milliseconds; for example, 40 becomes 40 ms.
			return UsTimeSpan.FromMilliseconds(value);
		}

		/// <summary>
		/// Gets the frame time, i.e. the amount of time this image is displayed
		/// when grabbing with timing adjustment.
		/// </summary>
		public UsTimeSpan FrameTime
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(nameof(VideoImage));
				// Queried on each access, unlike VideoBufferImage, which captures the frame time
				// once.
				return GetFrameTime(Parent as VideoDevice);
			}
		}
	}
}
