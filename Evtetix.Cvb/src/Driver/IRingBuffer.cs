using System;
using System.Collections.Generic;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// The ring of buffers a device acquires into.
    /// </summary>
    public interface IRingBuffer : IDeviceInterface, IEnumerable<RingBufferImage>, IDisposable
    {
        RingBufferImage this[int bufferIndex] { get; }

        RingBufferLockMode LockMode { get; set; }
    }
}
