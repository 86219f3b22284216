using System;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A native raw data buffer.
    /// </summary>
    public interface IBuffer : INativeHandle
    {
        IntPtr BasePtr { get; }

        long Size { get; }

        long Capacity { get; }
    }
}
