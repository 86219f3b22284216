using System.Diagnostics;
using System.Linq;

namespace Evtetix.Cvb.Driver
{
  /// <summary>
  /// Represents the ring buffer for the debugger.
  /// </summary>
  internal sealed class RingBufferDebugView
  {
    /// <summary>
    /// Held as the interface, so LockMode and enumeration go through IRingBuffer.
    /// </summary>
    private readonly IRingBuffer _ringBuffer;

    /// <summary>
    /// Inits the debug view.
    /// </summary>
    public RingBufferDebugView(RingBuffer ringBuffer)
    {
      _ringBuffer = ringBuffer;
    }

    /// <summary>
    /// Gets or sets the locking mode.
    /// </summary>
    public RingBufferLockMode LockMode
    {
      get { return _ringBuffer.LockMode; }
      // Setting this from the debugger changes the live ring buffer's lock mode.
      set { _ringBuffer.LockMode = value; }
    }

    /// <summary>
    /// Gets a collection of ring buffer images in this ring buffer.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    public RingBufferImage[] RBItems => _ringBuffer.ToArray();
  }
}
