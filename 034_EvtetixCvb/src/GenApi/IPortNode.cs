using System;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A port node giving raw access to device memory.
    /// </summary>
    public interface IPortNode : INode
    {
        /// <summary>
        /// Reads <paramref name="bufferLength"/> bytes at <paramref name="address"/> into the buffer.
        /// </summary>
        void Read(long address, IntPtr bufferPointer, long bufferLength);

        /// <summary>
        /// Reads bytes at <paramref name="address"/> into the whole buffer.
        /// </summary>
        void Read(long address, byte[] buffer);

        /// <summary>
        /// Writes <paramref name="bufferLength"/> bytes from the buffer to <paramref name="address"/>.
        /// </summary>
        void Write(long address, IntPtr bufferPointer, long bufferLength);

        /// <summary>
        /// Writes the whole buffer to <paramref name="address"/>.
        /// </summary>
        void Write(long address, byte[] buffer);
    }
}
