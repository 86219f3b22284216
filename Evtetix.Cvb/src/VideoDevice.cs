/*
 * Plays back a video file as a device with one stream, using digital I/O groups and device control
 * commands for frame index, frame count, replay rate and frame time. Setting the stream's
 * ImageIndex selects a frame, snaps it and tells the lazily created VideoImage that its pixels
 * changed. Each image the stream produces is a new VideoBufferImage that disposes the one before
 * it. PlaybackMode switches the stream between frame-by-frame and streamed acquisition interfaces.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Imaging.Processing;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents a connection to a CVB compliant video file.
	/// </summary>
	public class VideoDevice : Device
	{
		public static readonly UsTimeSpan DefaultTimeoutValue = UsTimeSpan.FromMilliseconds(1500);

		private const int ReplayRateParameter = 0x104;

		// DeviceControl sub-commands / index pairs
		private static readonly DeviceControlCommand GetReplayRateCommand = new DeviceControlCommand(DeviceControlOperation.Get, ReplayRateParameter);
		private static readonly DeviceControlCommand GetMinReplayRate = new DeviceControlCommand(DeviceControlOperation.GetMinimum, ReplayRateParameter);
		private static readonly DeviceControlCommand GetMaxReplayRate = new DeviceControlCommand(DeviceControlOperation.GetMaximum, ReplayRateParameter);
		private static readonly DeviceControlCommand SetReplayRateCommand = new DeviceControlCommand(DeviceControlOperation.Set, ReplayRateParameter);
		/// <summary>
		/// The digital I/O groups serve as frame accessors: output group 1 holds the current frame
		/// index and input group 0 the total frame count.
		/// </summary>
		private const int CurrentImageIndexGroup = 0x1;
		private const int ImageCountGroup = 0x0;

		private class VideoStream : IndexedStream
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly int _imageCount;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private VideoBufferImage _lastAcquiredImage;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly BufferImage.ImageLayout _layout;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly StreamStatistics _statistics;

			public VideoStream(VideoDevice device)
				: base(device, AcquisitionInterface.Grabber, 0)
			{
				// Read once here, so ImageCount does not follow later changes.
				_imageCount = device.DigitalIO.ReadInputGroup(ImageCountGroup).Data;
				_layout = BufferImage.ImageLayout.FromIMGHandle(device.Handle);
				_statistics = new Grab2Statistics(device);
			}

			public override StreamImage GetSnapshot()
			{
				return GetTimedSnapshot(DefaultTimeoutValue);
			}

			public override StreamImage Wait()
			{
				return WaitFor(DefaultTimeoutValue);
			}

			protected override StreamImage MakeSnapshotImage(IntPtr handle)
			{
				var image = _lastAcquiredImage;
				var result = new VideoBufferImage(Parent as VideoDevice, _layout);
				// Timestamp in milliseconds from frame position: index 25 with a 40 ms frame time
				// gives 1000.
				result.RawTimestamp = ImageIndex * result.FrameTime.TotalMilliseconds;
				// Only the latest image is kept; a caller still holding the previous one finds it
				// disposed.
				if (image != null && !image.IsDisposed) {
					image.Dispose();
				}
				_lastAcquiredImage = result;
				return result;
			}

			protected override StreamImage MakeStreamImage(IntPtr handle)
			{
				return MakeSnapshotImage(handle);
			}

			public override int ImageCount
			{
				get
				{
					if (Parent.IsDisposed)
						throw new ObjectDisposedException(Parent.GetType().Name);
					return _imageCount;
				}
			}

			public override int ImageIndex
			{
				get
				{
					if (Parent.IsDisposed)
						throw new ObjectDisposedException(Parent.GetType().Name);
					return Parent.DigitalIO.ReadOutputGroup(CurrentImageIndexGroup).Data;
				}
				set
				{
					if (Parent.IsDisposed)
						throw new ObjectDisposedException(Parent.GetType().Name);
					// Valid indices run from 0 to ImageCount - 1; with 100 frames, 100 is
					// rejected.
					if (value < 0 || value >= ImageCount)
						throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, 0, value, ImageCount));
					// The index is written before the snap so the snap acquires the newly selected
					// frame, and listeners are notified only afterwards.
					Parent.DigitalIO.WriteOutputGroup(CurrentImageIndexGroup, new BitVector32(value));
					StandardProcessing(() => DriverLib.Snap(Parent.Handle));
					Parent.OnImageAcquired(null);
				}
			}

			public override StreamStatistics Statistics
			{
				get
				{
					// Statistics come from the driver only in Grab2 mode; any other interface gets
					// the shared empty instance.
					switch (AcquisitionInterface) {
						case AcquisitionInterface.Grab2:
							return _statistics;

						default:
							return NoStatistics.Default;
					}
				}
			}

			public override IRingBuffer RingBuffer => null;
		}

		/// <exclude/>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long _memoryPressure;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private VideoImage _videoImage;

		internal VideoDevice(IntPtr handle, string fileName) : base(handle, fileName)
		{
			Stream = new VideoStream(this);
			// One frame's estimated size is reported as memory pressure and withdrawn in Dispose.
			_memoryPressure = GuessFramePressure(handle);
			GC.AddMemoryPressure(_memoryPressure);
		}

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			// Runs on both dispose paths; zeroing the field keeps a second call from removing the
			// pressure twice.
			if (_memoryPressure > 0) {
				GC.RemoveMemoryPressure(_memoryPressure);
				_memoryPressure = 0;
			}
			if (disposing) {
				_videoImage?.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// FrameByFrame maps to Grabber and Stream to Grab2; any other mode throws.
		/// </summary>
		private static AcquisitionInterface AcqIfaceForMode(PlaybackMode mode)
		{
			switch (mode) {
				case PlaybackMode.FrameByFrame:
					return AcquisitionInterface.Grabber;

				case PlaybackMode.Stream:
					return AcquisitionInterface.Grab2;

				default:
					throw new ArgumentException(string.Format(Properties.Messages.UnsupportedValue, mode, "FrameByFrame, Stream"));
			}
		}

		/// <summary>
		/// Gets or sets a value determining how video files are played back.
		/// </summary>
		public PlaybackMode PlaybackMode
		{
			get
			{
				lock (LockAnchor) {
					// Any interface other than Grabber reads back as Stream.
					switch (Stream.AcquisitionInterface) {
						case AcquisitionInterface.Grabber:
							return PlaybackMode.FrameByFrame;

						default:
							return PlaybackMode.Stream;
					}
				}
			}
			set
			{
				// Mapped before taking the lock, so an invalid mode throws without holding it; the
				// interface is only reassigned when it differs.
				var dstIf = AcqIfaceForMode(value);
				lock (LockAnchor) {
					if (dstIf != Stream.AcquisitionInterface) {
						Stream.AcquisitionInterface = dstIf;
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of streams exposed by this object.
		/// </summary>
		public override int StreamCount => 1;

		/// <summary>
		/// Gets a stream of images provided by this device.
		/// </summary>
		public override Stream Stream { get; }

		internal override void OnImageAcquired(Image image)
		{
			_videoImage?.RaisePixelContentChanged();
		}

		/// <summary>
		/// Handle replacement is not supported for video files; every call throws.
		/// </summary>
		internal override void ChangeHandle(IntPtr newHandle, DeviceUpdateMode mode)
		{
			throw new NotSupportedException(Properties.Messages.NotSupported);
		}

		/// <summary>
		/// NaN marks a limit not yet queried; each limit is fetched from the driver once and then
		/// cached.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double _replayRateMin = double.NaN, _replayRateMax = double.NaN;


		public double ReplayRateMin
		{
			get
			{
				if (double.IsNaN(_replayRateMin)) {
					DeviceControl.SendCommand<double, double>(GetMinReplayRate, 0, out _replayRateMin);
				}
				return _replayRateMin;
			}
		}

		public double ReplayRateMax
		{
			get
			{
				if (double.IsNaN(_replayRateMax)) {
					DeviceControl.SendCommand<double, double>(GetMaxReplayRate, 0, out _replayRateMax);
				}
				return _replayRateMax;
			}
		}

		public double ReplayRate
		{
			get
			{
				double replayRate;
				DeviceControl.SendCommand<double, double>(GetReplayRateCommand, 0, out replayRate);
				return replayRate;
			}
			set
			{
				// Checked against the cached limits; the value returned by the driver is
				// discarded.
				if (value < ReplayRateMin || value > ReplayRateMax)
					throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, ReplayRateMin, value, ReplayRateMax));
				DeviceControl.SendCommand<double, double>(SetReplayRateCommand, value, out var outValue);
			}
		}

		public VideoImage VideoImage
		{
			get
			{
				// Double-checked creation: the unlocked read covers the common case, and the
				// recheck under the lock keeps concurrent callers from each making a new image; a
				// disposed image is replaced.
				var image = _videoImage;
				if (image == null || image.IsDisposed) {
					lock (LockAnchor) {
						image = _videoImage;
						if (image == null || image.IsDisposed) {
							// reset device image...
							image = new VideoImage(this);
							_videoImage = image;
						}
					}
				}
				return image;
			}
		}

		public override DeviceImage DeviceImage => VideoImage;
	}
}
