/*
 * Base for the registry's link and binding entries. Each holds its native handle, its id and its
 * owning registry, and derived types supply the descriptive properties. File is not stored but
 * looked up through the parent by FileID on every read.
 */
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace EditBindings
{
    abstract class RegistryObject : INativeHandle, IDisposable
    {
        private readonly SafeCvbObjectHandle _handle;
        private readonly Registry _parent;
        
        internal RegistryObject(IntPtr handle, int id, Registry parent) {
            if (handle == IntPtr.Zero)
                throw new ArgumentException("Invalid handle", nameof(handle));
            // A registry is required because the File property resolves through it, and a zero
            // handle is rejected before anything is stored.
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            ID = id;
            _handle = new SafeCvbObjectHandle(handle);
        }

        public event NativeHandleEventDelegate ObjectDisposing;
        public IntPtr Handle => _handle.NativeHandle;
        public bool IsDisposed => _handle.IsInvalid;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _handle.Dispose();
        }

        /// <summary>Finalizer</summary>
        ~RegistryObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Same disposal order as Registry: notify, swallow handler errors, then release the
            // handle.
            try { ObjectDisposing?.Invoke(this); }
            catch { }
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public int ID { get; }

        public File File {
            get {
                return _parent.GetFileFromID(FileID);
            }
        }
        public abstract string TLType { get; }
        public abstract ModuleType TLModule { get; }
        public abstract string DeviceModel { get; }
        public abstract string DeviceVendor { get; }
        public abstract string FileID { get; }
    }
}
