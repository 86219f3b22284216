using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Implements a SafeHandle objects for Polimago objects.
    /// Prevents objects from being non-disposed.
    /// </summary>
    internal class SafePolimagoObjectHandle : SafeCvbObjectHandle
    {
        public SafePolimagoObjectHandle(IntPtr handle)
            :
            base(handle)
        { }

        /// <summary>
        /// Frees the native object, then zeroes the handle. True is always returned, so release
        /// never reports a failure.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            ImgLib.ReleaseObject(ref this.handle);
            this.handle = IntPtr.Zero;
            return true;
        }
    }
}
