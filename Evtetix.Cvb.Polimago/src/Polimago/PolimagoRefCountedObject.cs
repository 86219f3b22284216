using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Linq;
using System.ComponentModel;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// Represents a reference counted object inside the Polimago DLL.
    /// </summary>
    public abstract class PolimagoRefCountedObject
        :
        INativeHandle,
        IDisposable
    {
        /* Ref-counted handle to Polimago object */
        SafePolimagoObjectHandle handle_;

        /// <summary>
        /// Creates a reference counted representation of a Polimago object.
        /// </summary>
        internal PolimagoRefCountedObject(IntPtr handle)
        {
            Init(handle);
        }

        internal void Init(IntPtr handle)
        {
            // From here the safe handle owns the native object. Calling Init again replaces
            // handle_ without disposing the earlier wrapper.
            handle_ = new SafePolimagoObjectHandle(handle);
        }

        /// <summary>
        /// Finalizer for Polimago objects.
        /// </summary>
        ~PolimagoRefCountedObject() { Dispose(false); }

        /// <summary>
        /// Disposes the Polimago object.
        /// </summary>
        /// <param name="disposing">True if called from Dispose(), false otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            // handle_ can be null when the finalizer runs on an object whose constructor argument
            // threw before Init was reached.
            handle_?.Dispose();
        }

        /// <summary>
        /// Fires once an object is being disposed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Disposes the Polimago object.
        /// </summary>
        public virtual void Dispose()
        {
            // Subscribers run before the release, so they can still use Handle. Their exceptions
            // are swallowed so that disposal always proceeds.
            if (ObjectDisposing != null)
            {
                try { ObjectDisposing(this); }
                catch { }
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the native handle of the Polimago object.
        /// </summary>
        [Browsable(false)]
        public IntPtr Handle
        {
            get { return handle_.NativeHandle; }
        }

        /// <summary>
        /// Tests if the native handle has already been disposed.
        /// </summary>
        [Category("Behavior")]
        [Description("Tests if the native handle has already been disposed.")]
        public bool IsDisposed
        {
            get
            {
                return handle_.IsInvalid;
            }
        }
    }
}
