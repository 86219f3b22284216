/*
 * Exposes a device's image rectangle, meaning its sensor size, current size and offset, through
 * native IRImageSize and IRImageOffset calls. Each call selects its action from the Command enum,
 * which is passed as an int. Changes are done in two steps, Validate then Set, using the same
 * by-ref variables so that Set receives whatever Validate wrote back. Size changes and Update
 * produce a new native handle that goes to the parent device's ChangeHandle, after which the ring
 * buffer's image cache, if there is one, is reset.
 */
using System;
using System.Diagnostics;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
    [DebuggerDisplay("[{Offset}, {Size}]")]
    internal class ImageRect : DeviceInterfaceBase, IImageRect
    {
        /// <summary>
        /// Member order matters: the values 0 to 5 are the action codes the native functions
        /// receive.
        /// </summary>
        private enum Command
        {
            Get,
            SetAutodelete,
            Validate,
            Set,
            Reset,
            Check,
        }

        private readonly RingBuffer _ringBuffer;

        internal ImageRect(Device device, RingBuffer ringBuffer) : base(device)
        {
            _ringBuffer = ringBuffer;
        }

        public Size2D SensorSize
        {
            get
            {
                IntPtr dummy;
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(Parent.GetType().Name);

                // Validate is asked for int.MaxValue by int.MaxValue, and whatever it writes back
                // is returned as the sensor size.
                int width = int.MaxValue;
                int height = int.MaxValue;

                Processing.StandardProcessing(() => DriverLib.IRImageSize(Parent.Handle, (int)Command.Validate, ref width, ref height, out dummy));
                return new Size2D(width, height);
            }
        }

        public Point2D Offset
        {
            get
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(Parent.GetType().Name);

                int x=0;
                int y=0;

                Processing.StandardProcessing(() => DriverLib.IRImageOffset(Parent.Handle, (int)Command.Get, ref x, ref y));

                return new Point2D(x, y);
            }
            set
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(Parent.GetType().Name);

                int x = value.X;
                int y = value.Y;

                // x and y are passed by ref, so the Set call uses the offset as Validate left it.
                Processing.StandardProcessing(() => DriverLib.IRImageOffset(Parent.Handle, (int)Command.Validate, ref x, ref y));
                Processing.StandardProcessing(() => DriverLib.IRImageOffset(Parent.Handle, (int)Command.Set, ref x, ref y));
            }
        }

        public Size2D Size
        {
            get
            {
                IntPtr dummy;
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(Parent.GetType().Name);

                int width=0;
                int height=0;

                Processing.StandardProcessing(() => DriverLib.IRImageSize(Parent.Handle, (int)Command.Get, ref width, ref height, out dummy));

                return new Size2D(width, height);
            }
        }

        public void Update(DeviceUpdateMode mode)
        {
            if (Parent.IsDisposed)
                throw new ObjectDisposedException(Parent.GetType().Name);

            // Sized from the ring buffer count before the handle changes, and zero length when the
            // device has no ring buffer.
            var bufferImages = new WeakReference[_ringBuffer?.Count ?? 0];
            int dummy = 0;

            // Reset passes one dummy variable for both dimensions and yields a new handle.
            // EmuDevice's ChangeHandle throws NotSupportedException, so on that device this fails
            // after the native call has already run.
            Parent.ChangeHandle(Processing.StandardProcessing<IntPtr>((out IntPtr newHandle) => DriverLib.IRImageSize(Parent.Handle, (int)Command.Reset, ref dummy, ref dummy, out newHandle)), mode);
            _ringBuffer?.ResetBufferImageCache(bufferImages);
        }

        public void ChangeSize(Size2D newSize, DeviceUpdateMode mode)
        {
            if (Parent.IsDisposed)
                throw new ObjectDisposedException(Parent.GetType().Name);

            var bufferImages = new WeakReference[_ringBuffer?.Count ?? 0];
            int width = newSize.Width;
            int height = newSize.Height;
            IntPtr dummy;

            // For example, a request of 640 by 480 goes through Validate first, and if Validate
            // adjusts the values, Set applies the adjusted size.
            Processing.StandardProcessing(() => DriverLib.IRImageSize(Parent.Handle, (int)Command.Validate, ref width, ref height,
                out dummy));
            Parent.ChangeHandle(Processing.StandardProcessing<IntPtr>((out IntPtr newHandle) => DriverLib.IRImageSize(Parent.Handle, (int)Command.Set, ref width, ref height, out newHandle)), mode);
            _ringBuffer?.ResetBufferImageCache(bufferImages);
        }
    }
}
