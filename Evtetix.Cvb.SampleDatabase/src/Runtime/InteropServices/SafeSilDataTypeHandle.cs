using System;
using Microsoft.Win32.SafeHandles;

namespace Evtetix.Cvb.Runtime.InteropServices {
  /// <summary>
  /// Represents safe method handles.
  /// </summary>
  internal class SafeSilDataTypeHandle : SafeCvbObjectHandle {
    /// <summary>
    /// Wraps a native sample list data type pointer so that its release is tied to the lifetime of
    /// this handle object.
    /// </summary>
    public SafeSilDataTypeHandle(IntPtr handle)
      : base(handle) {
    }
  }
}
