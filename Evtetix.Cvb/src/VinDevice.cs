/*
 * Wraps a frame grabber handle as a device with one stream, chosen at construction: a ring-buffer
 * stream when the driver supports ring buffers, otherwise one that builds a new image per
 * acquisition. ChangeHandle passes a new handle to the stream, then either moves the cached
 * VinImage onto it or disconnects it so the next VinImage access creates a fresh one. Each stream
 * keeps its last image and disposes it when the next arrives, subject to the ring buffer lock
 * mode.
 */
using System;
using System.Diagnostics;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Imaging.Processing;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	public class VinDevice : Device
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private VinImage _vinImage;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly VinStream _stream;

		internal VinDevice(IntPtr handle, string fileName) : base(handle, fileName)
		{
			if (DriverLib.CanRingBuffer(handle)) {
				_stream = new RingBufferVinStream(this);
			}
			else {
				_stream = new NonRingBufferVinStream(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				_vinImage?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets a stream of images provided by this device.
		/// </summary>
		public override Stream Stream => _stream;

		/// <summary>
		/// Gets the number of streams exposed by this object.
		/// </summary>
		public override int StreamCount => 1;

		internal override void OnImageAcquired(Image image)
		{
			_vinImage?.RaisePixelContentChanged();
		}

		/// <summary>
		/// Gets connection information for the frame grabber this object is based on.
		/// </summary>
		/// <exception cref="ObjectDisposedException" />
		public VinConnectionInformation VinConnectionInformation
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("VinDevice");
				return new VinConnectionInformation(this);
			}
		}

		public bool TryGetVinConnectionInformation(out VinConnectionInformation info)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("VinDevice");
			// Connection information is only attempted when the driver reports one of the four
			// selection capabilities; a constructor failure yields false and null instead of an
			// exception.
			if (DriverLib.CanCameraSelect2(Handle) ||
				DriverLib.CanBoardSelect2(Handle) ||
				DriverLib.CanBoardSelect(Handle) ||
				DriverLib.CanCameraSelect(Handle)) {
				try {
						info = new VinConnectionInformation(this);
						return true;
				}
				catch (Exception)
				{ }
			}
			info = null;
			return false;
		}

		/// <summary>
		/// Provides access to the most recently acquired image and some basic image features such 
		/// as allocate, load or save image operations.
		/// </summary>
		public VinImage VinImage
		{
			get
			{
				var image = _vinImage;
				// The recheck under the lock stops concurrent callers from each storing a new
				// image, and a disposed image is replaced.
				if (image == null || image.IsDisposed) {
					lock (LockAnchor) {
						image = _vinImage;
						if (image == null || image.IsDisposed) {
							image = new VinImage(this);
							_vinImage = image;
						}
					}
				}
				return image;
			}
		}

		public override DeviceImage DeviceImage => VinImage;

		internal override void ChangeHandle(IntPtr newHandle, DeviceUpdateMode mode)
		{
			VinImage oldImage = null;
			// In NewDeviceImage mode the cache is cleared so the next VinImage access builds an
			// image on the new handle.
			lock (LockAnchor) {
				oldImage = _vinImage;
				if (oldImage != null && mode == DeviceUpdateMode.NewDeviceImage)
					_vinImage = null;
				_stream.UpdateLayout(newHandle);
			}

			// The old image gets its reference count raised, then moves onto the new handle
			// without added memory pressure, or in other modes is marked disconnected.
			if (oldImage != null) {
				oldImage.IncreaseRefCount();
				if (mode == DeviceUpdateMode.UpdateDeviceImage) {
					oldImage.ChangeHandle(newHandle, UseMemoryPressure.No);
				}
				else {
					oldImage.IsDisconnected = true;
				}
			}
			base.ChangeHandle(newHandle, mode);
		}

		private abstract class VinStream : Stream
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly StreamStatistics _statistics;

			internal abstract void UpdateLayout(IntPtr imageHandle);

			protected VinStream(VinDevice device) : base(device, 0)
			{
				_statistics = new Grab2Statistics(device);
			}

			public override StreamStatistics Statistics
			{
				get
				{
					switch (AcquisitionInterface) {
					case AcquisitionInterface.Grab2:
						return _statistics;

					default:
						return NoStatistics.Default;
					}
				}
			}
		}

		private class NonRingBufferVinStream : VinStream
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private BufferImage _lastAcquiredImage;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private BufferImage.ImageLayout _layout;

			public NonRingBufferVinStream(VinDevice device) : base(device)
			{
				_layout = BufferImage.ImageLayout.FromIMGHandle(device.Handle);
			}

			protected override StreamImage MakeSnapshotImage(IntPtr handle)
			{
				var oldImage = _lastAcquiredImage;
				var result = new BufferImage(Parent, _layout);
				// The grab status query is optional: on failure the image keeps its default
				// timestamp.
				if (DriverLib.G2GetGrabStatus(Parent.Handle, 6, out var timestamp) >= 0) {
					result.RawTimestamp = timestamp;
				}
				if (oldImage != null && !oldImage.IsDisposed)
					oldImage.Dispose();
				_lastAcquiredImage = result;
				return result;
			}

			protected override StreamImage MakeStreamImage(IntPtr handle)
			{
				return MakeSnapshotImage(handle);
			}

			internal override void UpdateLayout(IntPtr imageHandle)
			{
				// Later images use the new handle's layout; the last one made under the old handle
				// is disposed.
				_layout = BufferImage.ImageLayout.FromIMGHandle(imageHandle);
				if (_lastAcquiredImage != null && !_lastAcquiredImage.IsDisposed)
					_lastAcquiredImage.Dispose();
			}

			public override IRingBuffer RingBuffer => null;
		}

		private class RingBufferVinStream : VinStream
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private StreamImage _lastAcquiredImage;

			public RingBufferVinStream(VinDevice device) : base(device)
			{
				RingBuffer = new RingBuffer(device);
			}

			protected override StreamImage MakeStreamImage(IntPtr handle)
			{
				var oldImage = _lastAcquiredImage;
				var seqValue = 0;
				// Looks up the buffer index at sequence position 0 and returns the cached image of
				// that buffer; a negative result is raised as an exception.
				var result = DriverLib.RBBufferSeq(Parent.Handle, 0, out seqValue);
				if (result < 0)
					throw CvbException.FromCvbResult(result);
				var image = RingBuffer[seqValue];
				// Released only in Normal lock mode and only for a different buffer, so handing
				// out the same slot twice does not dispose it.
				if (oldImage != null && !oldImage.IsDisposed && RingBuffer.LockMode == RingBufferLockMode.Normal && oldImage != image)
					oldImage.Dispose();
				_lastAcquiredImage = image;

				// A failing change notification is swallowed so the image is still returned.
				try {
					image.RaisePixelContentChanged();
				} catch { }

				return image;
			}

			protected override StreamImage MakeSnapshotImage(IntPtr handle)
			{
				var oldImage = _lastAcquiredImage;
				var result = new BufferImage(Parent);
				if (DriverLib.G2GetGrabStatus(Parent.Handle, 6, out var timestamp) >= 0) {
					result.RawTimestamp = timestamp;
				}
				// Snapshots are plain buffer images; the previous image is disposed unless it is a
				// ring-buffer image and the lock mode is not Normal.
				if (oldImage != null && !oldImage.IsDisposed && (RingBuffer.LockMode == RingBufferLockMode.Normal || !(oldImage is RingBufferImage)))
					oldImage.Dispose();
				_lastAcquiredImage = result;
				return result;
			}

			internal override void UpdateLayout(IntPtr imageHandle)
			{
				// The lock mode is read from the new handle, and the last image is disposed only
				// when that mode is Normal.
				if (_lastAcquiredImage != null && !_lastAcquiredImage.IsDisposed && Evtetix.Cvb.Driver.RingBuffer.LockModeFromHandle(imageHandle) == RingBufferLockMode.Normal) {
					_lastAcquiredImage.Dispose();
				}
			}

			public override IRingBuffer RingBuffer { get; }
		}
	}
}
