using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Represents a wrapper class for a native <c>IntPtr</c> handle.
    /// It provides a finalizer to ensure that the native handle 
    /// is released when garbage collected.
    /// </summary>
    public class SafeIntPtrHandle : SafeHandle
    {
        /// <summary>
        /// Constructor taking a native handle and a release method delegate.
        /// </summary>
        /// <param name="ctor">The native method to create the handle.</param>
        /// <param name="dtor">The native method to release the handle.</param>
        public SafeIntPtrHandle(SafeIntPtrHandleCreate ctor, SafeIntPtrHandleRelease dtor)
            : base(ctor(), true)
        {
            // ctor() has already run in the base initializer, so the handle is owned before dtor
            // is stored.
            dtor_ = dtor;
        }

        /// <summary>
        /// Overrides <see cref="SafeHandle.IsInvalid" /> property.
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
                // As in SafeCvbObjectHandle, a zero handle is invalid and therefore never
                // released.
                return (handle == IntPtr.Zero);
            }
        }

        /// <summary>
        /// Returns the underlying pointer to a pixel-list.
        /// </summary>
        public IntPtr NativeHandle
        {
            get
            {
                return handle;
            }
        }

        /// <summary>
        /// Overrides <see cref="SafeHandle.ReleaseHandle" /> method.
        /// Releases the pixel-list.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected override bool ReleaseHandle()
        {
            try
            {
                // When no dtor was given, the handle is only zeroed and success is reported.
                dtor_?.Invoke(handle);
                handle = IntPtr.Zero;
                return true;
            }
            catch
            {
                // If dtor throws, the handle keeps its value and false is returned, which
                // SafeHandle treats as a failed release.
                return false;
            }
        }

        /// <summary>
        /// A private member variable stores a native handle release
        /// method.
        /// </summary>
        private readonly SafeIntPtrHandleRelease dtor_;
    }
}
