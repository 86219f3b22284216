using System;
using Microsoft.Win32.SafeHandles;

namespace Evtetix.Cvb.Runtime.InteropServices {
  /// <summary>
  /// Represents safe method handles.
  /// </summary>
  internal class SafeSilHandle : SafeCvbObjectHandle {
    /// <summary>
    /// Wraps a native sample list pointer so that its release is tied to the lifetime of this
    /// handle object.
    /// </summary>
    public SafeSilHandle(IntPtr handle)
      : base(handle) {
    }
  }
}
