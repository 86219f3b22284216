using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Represents a wrapper class for a CVB ICV native object handle.
    /// </summary>
    public class SafeCvbObjectHandle : SafeHandle
    {
        /// <summary>
        /// Constructor taking a native handle.
        /// </summary>
        /// <param name="handle">The native handle</param>
        public SafeCvbObjectHandle(IntPtr handle)
            : base(handle, true)
        {
        }

        /// <summary>
        /// Overrides IsInvalid property.
        /// Determines if the native handle is invalid.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if the handle is <c>null</c>.
        /// </value>
        public override bool IsInvalid
        {
            [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
            get
            {
                // A zero handle counts as invalid, and SafeHandle never calls ReleaseHandle for an
                // invalid handle.
                return (handle == IntPtr.Zero);
            }
        }

        /// <summary>
        /// Returns the underlying pointer to a memory buffer.
        /// </summary>
        public IntPtr NativeHandle
        {
            get
            {
                // The raw value is returned without adding a reference, so it is only meaningful
                // while this handle is open.
                return handle;
            }
        }

        /// <summary>
        /// Overrides ReleaseHandle method.
        /// Releases the object via the <see cref="ImgLib"/> wrapper.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override bool ReleaseHandle()
        {
            // The field is zeroed after the release, and success is always reported.
            ImgLib.ReleaseObject(ref handle);
            handle = IntPtr.Zero;
            return true;
        }
    }
}
