using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Releases the native handle that a <see cref="SafeIntPtrHandle"/> owns.
    /// </summary>
    public delegate void SafeIntPtrHandleRelease(IntPtr handle);
}
