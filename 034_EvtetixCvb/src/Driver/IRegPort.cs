using System;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Low level register access to a device.
    /// </summary>
    public interface IRegPort : IDeviceInterface
    {
        int Read(long address);

        void Read(long address, IntPtr bufferPointer, long bufferLength);

        void Read(long address, byte[] buffer);

        void Write(long address, int value);

        void Write(long address, byte[] buffer);

        void Write(long address, IntPtr bufferPointer, long bufferLength);
    }
}
