using System;
using System.Collections.Specialized;
using System.Diagnostics;
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Utilities;
using Stream = Evtetix.Cvb.Driver.Stream;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Provides special functionality for the CVB Driver emulation device driver.
    /// </summary>
    public class EmuDevice : Device
    {
        /// <summary>
        /// Digital I/O group numbers the emulation driver uses for its settings: the frame delay,
        /// the current image index and the number of images.
        /// </summary>
        private const int DelayGroup = 0;
        private const int CurrentImageIndexGroup = 1;
        private const int ImageCountGroup = 2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _memoryPressure;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EmuImage _emuImage;

        internal EmuDevice(IntPtr handle, string fileName) : base(handle, fileName)
        {
            Stream = new EmuStream(this);
            // The native frame buffer is unmanaged memory; reporting its estimated size lets the
            // GC collect undisposed devices sooner. The same amount is removed in Dispose.
            _memoryPressure = GuessFramePressure(handle);
            System.GC.AddMemoryPressure(_memoryPressure);
        }        

        /// <summary>
        /// Releases the underlying native resources.
        /// </summary>
        /// <param name="disposing">
        /// Indicates if the routine is called within the <see cref="GC"/> finalizer thread or not.</param>
        protected override void Dispose(bool disposing)
        {
            // Set to zero after removing so a repeated Dispose cannot remove the pressure twice,
            // which would unbalance the GC accounting.
            if (_memoryPressure > 0)
            {
                System.GC.RemoveMemoryPressure(_memoryPressure);
                _memoryPressure = 0;
            }

            // The image wrapper is a managed object and is disposed only on the explicit path, not
            // from the finalizer.
            if (disposing)
                _emuImage?.Dispose();

            base.Dispose(disposing);
        }

        internal override void OnImageAcquired(Image image)
        {
            _emuImage?.RaisePixelContentChanged();
        }

        internal override void ChangeHandle(IntPtr newHandle, DeviceUpdateMode mode)
        {
            // The emulator is built from stored files, so its image handle cannot be swapped for a
            // resized one.
            throw new NotSupportedException(Messages.NotSupported);
        }
        
        private static readonly DeviceControlCommand CurrentFileNameCommand = new DeviceControlCommand(DeviceControlOperation.Get, 256);

        class EmuStream : IndexedStream
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly int _imageCount;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private BufferImage _lastAcquiredImage;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly BufferImage.ImageLayout _layout;

            /// <summary>
            /// The image count is read once when the stream is made, so files added later are not
            /// seen.
            /// </summary>
            public EmuStream(EmuDevice device) : base(device, 0)
            {
                _imageCount = device.DigitalIO.ReadInputGroup(ImageCountGroup).Data;
                _layout = BufferImage.ImageLayout.FromIMGHandle(device.Handle);
            }

            public override StreamImage GetTimedSnapshot(UsTimeSpan timeSpan, out WaitStatus status)
            {
                // The caller's timeout is ignored; the engine's last timeout is used instead.
                return base.GetTimedSnapshot(CurrentAcquisitionEngine.LastTimeout, out status);
            }

            internal override WaitStatus InnerWaitFor(UsTimeSpan timeSpan, out StreamImage image)
            {
                return base.InnerWaitFor(CurrentAcquisitionEngine.LastTimeout, out image);
            }

            protected override StreamImage MakeSnapshotImage(IntPtr handle)
            {
                var oldImage = _lastAcquiredImage;
                var newImage = new BufferImage(Parent as EmuDevice, _layout)
                {
                    RawTimestamp = ImageIndex * ((EmuDevice)Parent).FrameTime.TotalMilliseconds
                };
                // Only the most recent snapshot is kept alive; the previous one is disposed when
                // the next is made, so callers must not hold earlier images.
                if (oldImage != null && !oldImage.IsDisposed)
                    oldImage.Dispose();
                _lastAcquiredImage = newImage;
                return newImage;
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
                        throw new ObjectDisposedException("EmuDevice");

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

                    // Valid range is 0 to ImageCount - 1; the index is kept in an output group of
                    // the digital I/O.
                    if (value < 0 || value >= ImageCount)
                        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0, value, ImageCount));

                    Parent.DigitalIO.WriteOutputGroup(CurrentImageIndexGroup, new BitVector32(value));
                    // Tells the image wrapper that the pixels changed, since the device now
                    // delivers a different file.
                    Parent.OnImageAcquired(null);
                }
            }

            public override StreamStatistics Statistics => NoStatistics.Default;

            public override IRingBuffer RingBuffer => null;
        }

        /// <summary>
        /// Gets the device stream.
        /// </summary>
        /// <returns>A <see cref="Stream"/> which the current index <see cref="ImageIndex"/> of the virtual device.</returns>
        public override Stream Stream { get; }

        /// <summary>
        /// Gets the number of streams the device supports.
        /// </summary>
        /// <value>
        /// The number of streams.
        /// </value>
        public override int StreamCount => 1;

        /// <summary>
        /// Gets an object which grants access to emulated device image. Prefer using this object
        /// over <see cref="Device.DeviceImage"/> whenever possible.
        /// </summary>
        /// <value>
        /// A <see cref="EmuImage"/> object for this <see cref="EmuDevice"/>
        /// </value>
        public EmuImage EmuImage
        {
            get
            {
                var result = _emuImage;
                if (result == null || result.IsDisposed)
                {
                    // Double-checked creation: a fresh wrapper replaces a missing or disposed one,
                    // and only one is made when several threads get here at once.
                    lock (LockAnchor)
                    {
                        result = _emuImage;
                        if (result == null || result.IsDisposed)
                        {
                            result = new EmuImage(this);
                            _emuImage = result;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets an object which grants access to device image area and information.
        /// </summary>
        /// <value>
        /// A <see cref="EmuImage"/>
        /// </value>
        public override DeviceImage DeviceImage => EmuImage;

        /// <summary>
        /// Obtains the name of the image file which is delivered for the currently requested image.
        /// </summary>
        /// <value>The file name.</value>
        public string CurrentFileName
        {
            get
            {
                DeviceControl.SendCommand(CurrentFileNameCommand, string.Empty, out var str);
                return str;
            }
        }

        /// <summary>
        /// Gets or sets the delay between two calls to the image capture in milliseconds. Setting the delay to 0 milliseconds deactivates the delay function.
        /// The default value of the delay is 0 milliseconds.
        /// </summary>
        /// <value>
        /// The delay between two consecutive images in milliseconds.
        /// </value>
        public UsTimeSpan FrameTime
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return UsTimeSpan.FromMilliseconds(DigitalIO.ReadOutputGroup(DelayGroup).Data);
            }
            set
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                // The delay is stored as whole milliseconds in an int, so fractions are cut off,
                // e.g. 33.7 ms becomes 33.
                DigitalIO.WriteOutputGroup(DelayGroup, new BitVector32((int)value.TotalMilliseconds));
            }
        }
    }

    /// <summary>
    /// Provides specific access to the image from a <see cref="EmuDevice"/>.
    /// </summary>
    public class EmuImage : DeviceImage
    {
        internal EmuImage(EmuDevice device) : base(device)
        {
        }
    }
}
