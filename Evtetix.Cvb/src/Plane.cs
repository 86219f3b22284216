using System;
using System.Diagnostics;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Provides image plane access.
    /// </summary>
    public class Plane : INativeHandle, IDisposable
    {
        /// <summary>
        /// Create a new instance of this class.
        /// Share creates a copy of the image handle e.g. we can create a copy of
        /// an ImageStore or an SharedImage.
        /// </summary>
        /// <param name="handle">Native handle of a plane to wrap.</param>
        /// <param name="doShare">Indicates, if the given native handle should be shared or not.</param>
        /// <returns>Instance of Plane.</returns>
        public static Plane FromHandle(IntPtr handle, ShareObject doShare)
        {
            // The handle is wrapped first, so a non-plane handle throws from the constructor
            // before ShareObject is called.
            var ret = new Plane(handle);
            if (doShare == ShareObject.No) ImgLib.ShareObject(handle);
            return ret;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;
        /// <summary>
        /// Only the two-argument constructor sets this. It is released together with _handle.
        /// </summary>
        private readonly SafeCvbObjectHandle _sharedImagePlane;

        private static readonly FinalReleaseCallback NopRelease = (pBufferBase, pPrivate) => { };

        #region Construction & Destruction

        /// <summary>
        /// Instantiate plane with given native handle.
        /// </summary>
        /// <param name="handle">Native handle.</param>
        /// <exception cref="ArgumentException">if native handle is null, or IPlane doesn't detect plane being casted.</exception>
        protected Plane(IntPtr handle)
        {
            // The check runs before the safe handle is created, so a rejected handle is never
            // owned by this object.
            if (!CVCoreLib.IsPlane(handle))
                throw new ArgumentException("Native handle is not an IPlane type");

            _handle = new SafeCvbObjectHandle(handle);
        }

        protected Plane(IntPtr handle, IntPtr sharedImagePlaneHandle)
            : this(handle)
        {
            // this(handle) runs first, so the plane handle is validated before the second handle
            // is wrapped. The second handle itself is not type-checked.
            _sharedImagePlane = new SafeCvbObjectHandle(sharedImagePlaneHandle);
        }


        /// <summary>
        /// Destructor of Evtetix.Cvb.Plane.
        /// </summary>
        ~Plane()
        {
            Dispose(false);
        }

        /// <summary>
        /// Native Plane handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                // The field is read once into a local so the null test and the return use the same
                // reference. It is null when the constructor threw before assignment.
                var h = _handle;
                return h == null ? IntPtr.Zero : h.NativeHandle;
            }
        }

        /// <summary>
        /// Specifies if this object is disposed.
        /// </summary>
        public bool IsDisposed
        {
            // A missing handle counts as disposed, which covers objects whose constructor threw.
            get { return _handle?.IsClosed ?? true; }
        }

        #region IHasDisposeNotification

        /// <summary>
        /// Event object is disposing
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Dispose Plane object.
        /// </summary>
        public void Dispose()
        {
            // Subscribers are notified before the handles are released.
            if (ObjectDisposing != null)
                try { ObjectDisposing(this); }
                catch { } // We don't want exceptions during Dispose

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Frees native ressources.
        /// </summary>
        /// <param name="disposing">
        /// True, if called from Dispose() function;
        /// false, if called from destructor.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Null-conditional calls are needed because the finalizer also runs on objects whose
            // constructor threw before the handles were assigned.
            _handle?.Dispose();
            _sharedImagePlane?.Dispose();
        }

        #endregion

        #region Misc.

        public PlaneRole Role
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                // need a local variable because marshaller is filling the address
                int role;
                var result = CVCoreLib.PlaneGetRole(Handle, out role);
                if (result < 0)
                    throw CvbException.FromCvbResult(result);

                // The native integer is cast to the enum without a range check.
                return (PlaneRole)role;
            }
        }

        public DataType DataType
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                int dataType;
                var result = CVCoreLib.PlaneGetDataType(Handle, out dataType);
                if (result < 0)
                    throw CvbException.FromCvbResult(result);

                return DataType.FromUnmanagedDescriptor(dataType);
            }
        }

        public IntPtr BasePtr
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                IntPtr pBase;
                var result = CVCoreLib.PlaneGetBasePtr(Handle, out pBase);
                if (result < 0)
                    throw CvbException.FromCvbResult(result);

                // The address comes straight from the native plane and only refers to plane memory
                // while the plane is alive.
                return pBase;
            }
        }

        public int Rank
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                int rank;
                var result = CVCoreLib.PlaneGetRank(Handle, out rank);
                if (result < 0)
                    throw CvbException.FromCvbResult(result);

                return rank;
            }
        }

        /// <summary>
        /// The dimension is passed to the native call unchecked, and an invalid value comes back as
        /// a CvbException.
        /// </summary>
        public IntPtr GetIncrement(int dimension)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            IntPtr increment;
            var result = CVCoreLib.PlaneGetIncrement(Handle, dimension, out increment);
            if (result < 0)
                throw CvbException.FromCvbResult(result);

            return increment;
        }

        public long GetLength(int dimension)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            long length;
            var result = CVCoreLib.PlaneGetLength(Handle, dimension, out length);
            if (result < 0)
                throw CvbException.FromCvbResult(result);

            return length;
        }

        #endregion
    }
}
