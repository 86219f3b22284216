using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Creates the native handle that a <see cref="SafeIntPtrHandle"/> owns.
    /// </summary>
    public delegate IntPtr SafeIntPtrHandleCreate();
}
