using System;
using System.Collections.Generic;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// The ring of buffers a device acquires into.
    /// </summary>
    public interface IRingBuffer : IDeviceInterface, IEnumerable<RingBufferImage>, IDisposable
    {
        int Count { get; }

        RingBufferImage this[int bufferIndex] { get; }

        int[] GetAcquisitionSequence();

        RingBufferLockMode LockMode { get; set; }

        void ChangeCount(int numBuffers, DeviceUpdateMode mode);
    }
}
