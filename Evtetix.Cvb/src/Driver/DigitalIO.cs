using System;
using System.Collections.Specialized;
using System.Diagnostics;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Provides access to the general purpose inputs/outputs of a capturing device.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Please note that some images contain the state of those inputs an outputs in a vendor specific way, for e.g.
    /// as meta information in tags.
    /// </para>
    /// </remarks>
    [DebuggerDisplay("Input count = {InputCount}, output count = {OutputCount}")]
    internal class DigitalIO : DeviceInterfaceBase, IDigitalIO
    {
        /// <summary>
        /// Every member checks for a disposed parent first, before the handle is passed to the
        /// driver.
        /// </summary>
        internal DigitalIO(Device device)
            : base(device)
        {
        }

        /// <summary>
        /// Gets the number of inputs.
        /// </summary>
        public int InputCount
        {
            get
            {
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }
                return Processing.StandardProcessing((out int cnt) => DriverLib.BDIOGetNumInputs(Parent.Handle, out cnt));
            }
        }

        /// <summary>
        /// Gets the number of outputs.
        /// </summary>
        public int OutputCount
        {
            get
            {
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }
                return Processing.StandardProcessing((out int cnt) => DriverLib.BDIOGetNumOutputs(Parent.Handle, out cnt));
            }
        }

        /// <summary>
        /// Reads a bit from an input port.
        /// </summary>
        /// <param name="port">The input port (zero-based).</param>
        public bool ReadInputBit(int port)
        {
            if (Parent.IsDisposed)
            {
                throw new ObjectDisposedException(Parent.GetType().Name);
            }
            // Any non-zero driver value reads as true.
            return Processing.StandardProcessing((out int v) => DriverLib.BDIOGetInBit(Parent.Handle, port, out v)) != 0;
        }

        /// <summary>
        /// Reads 32-bit value from an input group of ports.
        /// </summary>
        /// <param name="group">Ports group (zero-based).</param>
        public BitVector32 ReadInputGroup(int group)
        {
            if (Parent.IsDisposed)
            {
                throw new ObjectDisposedException(Parent.GetType().Name);
            }
            // The uint is reinterpreted as int, keeping its bit pattern in the default unchecked
            // context. For example, 0xFFFFFFFF becomes -1, with all 32 bits set.
            return new BitVector32((int)Processing.StandardProcessing((out uint v) => DriverLib.BDIOGetInDword(Parent.Handle, group, out v)));
        }

        /// <summary>
        /// Reads a bit from an output port.
        /// </summary>
        /// <param name="port">The output port (zero-based).</param>
        public bool ReadOutputBit(int port)
        {
            if (Parent.IsDisposed)
            {
                throw new ObjectDisposedException(Parent.GetType().Name);
            }
            return Processing.StandardProcessing((out int v) => DriverLib.BDIOGetOutBit(Parent.Handle, port, out v)) != 0;
        }

        /// <summary>
        /// Reads 32-bit value from an output group of ports.
        /// </summary>
        /// <param name="group">Ports group (zero-based).</param>
        public BitVector32 ReadOutputGroup(int group)
        {
            if (Parent.IsDisposed)
            {
                throw new ObjectDisposedException(Parent.GetType().Name);
            }
            return new BitVector32((int)Processing.StandardProcessing((out uint v) => DriverLib.BDIOGetOutDword(Parent.Handle, group, out v)));
        }

        /// <summary>
        /// Writes a bit to an output port.
        /// </summary>
        /// <param name="port">The output port (zero-based).</param>
        /// <param name="value">The new bit value.</param>
        public void WriteOutputBit(int port, bool value)
        {
            if (Parent.IsDisposed)
            {
                throw new ObjectDisposedException(Parent.GetType().Name);
            }
            // The bool is sent as 1 or 0.
            Processing.StandardProcessing(() => DriverLib.BDIOSetOutBit(Parent.Handle, port, value ? 1 : 0));
        }

        /// <summary>
        /// Writes 32-bit value to an output group of ports.
        /// </summary>
        /// <param name="group">Ports group (zero-based).</param>
        /// <param name="value">The new 32-bit value.</param>
        public void WriteOutputGroup(int group, BitVector32 value)
        {
            // A mask of -1 has all 32 bits set, so every bit of the group is written.
            WriteOutputGroup(group, value, new BitVector32(-1));
        }

        /// <summary>
        /// Writes 32-bit value to an output group of ports with a mask.
        /// </summary>
        /// <param name="group">Ports group (zero-based).</param>
        /// <param name="value">The new 32-bit value.</param>
        /// <param name="mask">A mask to define the bits which shall be changed.</param>
        /// <remarks>
        /// Only the bits that are 1-bits in <paramref name="mask"/> are considered valid and
        /// changeable in <paramref name="value"/>.
        /// </remarks>
        public void WriteOutputGroup(int group, BitVector32 value, BitVector32 mask)
        {
            if (Parent.IsDisposed)
            {
                throw new ObjectDisposedException(Parent.GetType().Name);
            }
            // Both vectors are reinterpreted as uint with their bits unchanged. For example, a
            // mask of 0x0000000F limits the write to the four lowest ports of the group.
            Processing.StandardProcessing(() => DriverLib.BDIOSetOutDword(Parent.Handle, group, (uint)value.Data, (uint)mask.Data));
        }
    }
}
