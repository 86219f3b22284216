/*
 * Reads and writes raw memory at a port address through the native library. The byte array
 * overloads pin the array and forward to the pointer overloads with the array's full length.
 */
using System;
using System.Diagnostics;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Represents a port node.
    /// </summary>
    [DebuggerDisplay("{Name} ({AccessMode})", Name = "{Name}")]
    public class PortNode : Node, IPortNode
    {
        internal PortNode(NodeMap parent, IntPtr handle) : base(parent, handle)
        {
        }

        /// <inheritdoc />
        public void Read(long address, IntPtr bufferPointer, long bufferLength)
        {
            // In a 32-bit process, new IntPtr throws OverflowException if bufferLength exceeds the
            // int range.
            NativeCall(() => GenApiLib.NGetAsMemory(Handle, address, bufferPointer, new IntPtr(bufferLength)));
        }

        /// <inheritdoc />
        public unsafe void Read(long address, byte[] buffer)
        {
            // Pinning keeps the garbage collector from moving the array while native code uses its
            // address.
            fixed (byte* p = buffer)
            {
                Read(address, new IntPtr(p), buffer.Length);
            }
        }

        /// <inheritdoc />
        public void Write(long address, IntPtr bufferPointer, long bufferLength)
        {
            NativeCall(() => GenApiLib.NSetAsMemory(Handle, address, bufferPointer, new IntPtr(bufferLength)));
        }

        /// <inheritdoc />
        public unsafe void Write(long address, byte[] buffer)
        {
            fixed (byte* p = buffer)
            {
                // Writes the whole array, starting at address.
                Write(address, new IntPtr(p), buffer.Length);
            }
        }
    }
}
