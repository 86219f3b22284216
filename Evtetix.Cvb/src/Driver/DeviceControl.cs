/*
 * Sends control commands to the parent device's driver handle in three forms: string, raw binary
 * over caller-supplied buffers, and generic values. The generic form wraps its two values in
 * pinned handles and routes them through the int-sized binary overload. The string form calls the
 * driver twice: first without a buffer to learn the result length, then with a buffer of that
 * capacity. Both binary overloads pass the output size by reference and copy the driver's updated
 * size back. A negative driver result becomes a CvbException.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
    internal class DeviceControl : DeviceInterfaceBase, IDeviceControl
    {
        public DeviceControl(Device device)
            : base(device)
        {
        }

        public void SendCommand(DeviceControlCommand command, string value, out string result)
        {
            // First pass: with no output buffer, the driver only reports the needed result length
            // in len.
            var length = Processing.StandardProcessing<IntPtr>((out IntPtr len) => DriverLib.DCStrCommand(
                Parent.Handle,
                (int)command,
                value, new IntPtr(value.Length),
                IntPtr.Zero, out len));
            // A zero or negative length means there is no result text, so the second call is
            // skipped.
            if (0 >= length.ToInt32())
            {
                result = string.Empty;
                return;
            }

            // Capacity is one slot beyond the reported length: a length of 12 gives capacity 13.
            var buffer = new StringBuilder(length.ToInt32() + 1);
            Processing.StandardProcessing(() => DriverLib.DCStrCommand(Parent.Handle, (int)command, value, new IntPtr(value.Length), buffer, ref length));
            result = buffer.ToString();
        }

        /// <summary>
        /// Pins a boxed value so its address can go to native code; each instance must be disposed
        /// once to free the handle, which the using blocks below do.
        /// </summary>
        private struct PinnedObject : IDisposable
        {
            private GCHandle _handle;

            public PinnedObject(object value)
            {
                Type t = value.GetType();
                if (t.IsEnum)
                {
                    // Enums are pinned as their underlying value, read from the value__ field, so
                    // Size and Target refer to that integral type.
                    _handle = GCHandle.Alloc(t.GetField("value__").GetValue(value), GCHandleType.Pinned);
                }
                else
                {
                    _handle = GCHandle.Alloc(value, GCHandleType.Pinned);
                }
            }

            public IntPtr Addr
            {
                get { return _handle.AddrOfPinnedObject(); }
            }

            public int Size
            {
                get { return Marshal.SizeOf(_handle.Target.GetType()); }
            }

            public object Target
            {
                get { return _handle.Target; }
            }

            public void Dispose()
            {
                _handle.Free();
            }
        }

        public void SendCommand<Tin, Tout>(DeviceControlCommand command, Tin value, out Tout result)
            where Tin : struct
            where Tout : struct
        {
            // Both values are boxed copies, so result is read back from the pinned output box
            // after the driver writes into it.
            using (var inValue = new PinnedObject(value))
            {
                Tout dummy = default(Tout);
                using (var outValue = new PinnedObject(dummy))
                {
                    // Capacity is the marshaled size of Tout; the size the driver reports back is
                    // not used here.
                    int outSize = outValue.Size;
                    SendCommand(command, inValue.Addr, inValue.Size, outValue.Addr, ref outSize);
                    result = (Tout)outValue.Target;
                }
            }
        }

        public void SendCommand(DeviceControlCommand command, IntPtr inputBuffer, int inputBufferSize,
            IntPtr outputBuffer, ref int outputBufferSize)
        {
            // The size goes by reference as a pointer-sized value so the driver can overwrite it
            // with the bytes written.
            IntPtr outputBufferSizePtr = new IntPtr(outputBufferSize);
            int result = DriverLib.DCBinaryCommand(Parent.Handle, (int)command, inputBuffer, new IntPtr(inputBufferSize), outputBuffer, ref outputBufferSizePtr);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result);
            }

            outputBufferSize = outputBufferSizePtr.ToInt32();
        }

        public void SendCommand(DeviceControlCommand command, IntPtr inputBuffer, long inputBufferSize,
            IntPtr outputBuffer, ref long outputBufferSize)
        {
            IntPtr outputBufferSizePtr = new IntPtr(outputBufferSize);
            int result = DriverLib.DCBinaryCommand(Parent.Handle, (int)command, inputBuffer, new IntPtr(inputBufferSize), outputBuffer, ref outputBufferSizePtr);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result);
            }

            // The returned size is read back as 64-bit instead of 32-bit.
            outputBufferSize = outputBufferSizePtr.ToInt64();
        }
    }
}
