namespace Evtetix.Cvb.Driver
{
	using System;
	using Evtetix.Cvb;
	using Evtetix.Cvb.Runtime.InteropServices;

	/// <summary>
	/// A concrete Image class to understand and manipulate buffers which are held in the GenTL RingBuffer.
	/// </summary>
	public class RingBufferImage : StreamImage
	{
		private const int TimestampInfo = 0;
		private const int TagInfo = 1;

		/// <summary>
		/// The image is created with its own generic memory of the given size, plane count and data
		/// type. BufferIndex links it to the ring buffer slot.
		/// </summary>
		protected RingBufferImage(IRingBuffer ringBuffer, int bufferIndex, Size2D size,
			int numPlanes, DataType dataType, double rawTimestamp)
			: base(CreateTestImage(size, numPlanes, dataType))
		{
			this.Parent = ringBuffer;
			this.BufferIndex = bufferIndex;
			this.RawTimestamp = rawTimestamp;
		}

		/// <summary>
		/// Wraps the image of one buffer of the ring; the timestamp is taken when available.
		/// </summary>
		internal RingBufferImage(RingBuffer ringBuffer, int bufferIndex)
			: base(Processing.StandardProcessing((out IntPtr handle) => DriverLib.RBGetBufferImage(ringBuffer.Parent.Handle, bufferIndex, out handle)))
		{
			this.Parent = ringBuffer;
			this.BufferIndex = bufferIndex;
			if (DriverLib.RBGetRingBufferInfo(ringBuffer.Parent.Handle, bufferIndex, TimestampInfo, out var timestamp) >= 0)
				this.RawTimestamp = timestamp;
		}

		private static IntPtr CreateTestImage(Size2D size, Int32 numPlanes, DataType dataType)
		{
			if (!ImgLib.CreateGenericImageDT(numPlanes, size.Width, size.Height,
				dataType.NativeDescriptor, out var hImage))
				throw new ArgumentException();
			return hImage;
		}

		protected override void Dispose(bool disposing)
		{
			// A slot is unlocked only in lock mode On, only while the device can still reach its
			// ring buffer, and only if the slot is still locked.
			if (disposing && !IsDisconnected && Parent.LockMode == RingBufferLockMode.On)
			{
				DriverLib.RBIsLocked(this.ParentDevice.Handle, this.BufferIndex, out var libLocked);
				if (libLocked)
					DriverLib.RBUnlock(this.ParentDevice.Handle, this.BufferIndex);
			}
			base.Dispose(disposing);
		}
		private bool IsDisconnected
		{
			get { return ParentDevice.IsDisposed || !DriverLib.CanRingBuffer(ParentDevice.Handle); }
		}
		
		/// <summary>
		/// Gets the ring buffer index.
		/// </summary>
		public Int32 BufferIndex { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the image is currently locked.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The associated device is already closed.</exception>
		public bool IsLocked
		{
			get
			{
				if (ParentDevice.IsDisposed)
					throw new ObjectDisposedException(nameof(RingBufferImage));
				return Processing.StandardProcessing<bool>(
					(out bool isLocked) => DriverLib.RBIsLocked(this.ParentDevice.Handle, this.BufferIndex, out isLocked));
			}
		}

		/// <summary>
		/// Gets the parent device.
		/// </summary>
		public Device ParentDevice
		{
			get { return this.Parent.Parent; }
		}

		/// <summary>
		/// Gets the owning ring buffer.
		/// </summary>
		public IRingBuffer Parent { get; private set; }

		/// <summary>
		/// Gets a user-defined value; the initial value is NaN.
		/// </summary>
		public double Tag
		{
			get
			{
				if (ParentDevice.IsDisposed)
					throw new ObjectDisposedException(nameof(RingBufferImage));
				var result = DriverLib.RBGetRingBufferInfo(this.ParentDevice.Handle, this.BufferIndex, TagInfo, out var tagInfo);
				// A negative result from the driver is reported as NaN instead of throwing.
				return result < 0 ? Double.NaN : tagInfo;
			}
		}

		/// <summary>
		/// Unlocks the ring buffer.
		/// </summary>
		public void Unlock()
		{
			// Unlocking disposes the image, so the image cannot be used after Unlock.
			this.Dispose();
		}
	}
}
