using System;
using System.Diagnostics.CodeAnalysis;

using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A <see cref="Buffer"/> holds raw images data which are NOT suited for direct processing.
    /// They usually need to be converted to a real image (<see cref="Cvb.Image"/>). This conversion
    /// allocates a new area called 'image' where the converted 'raw data' (the raw buffer) are placed 
    /// by triggering the Cvb::Image::FromBuffer or Cvb::Device::BufferToImage.
    /// However, raw buffers are used internally by a device driver to communicate with a capturing device 
    /// (e.g. filling buffers of composites) or to other components (e.g. file image loaders). You need not 
    /// be concerned with raw buffers when your application only captures images from a device. There are
    /// only a couple of rare situations when you must use raw buffers because they are provided in 
    /// additional interfaces (e.g. when saving to file without conversion for instance). If you are going 
    /// to write or extend a device driver you need to crate buffers. If you are going to write or extend 
    /// a file loader, you need to create raw buffers and translate an almost arbitrary file format to raw buffers.
    /// The buffer class inherits directly from Cvb::ICVBase, so it can be created with Cvb::CreateCVObject.
    /// You can release the buffer like any other ICVBase object, but you must never attach it to any CVB object
    /// or obtain a reference from somewhere else.
    /// </summary>
    public class Buffer
            : IBuffer
    {
        /// <summary>
        /// Creates an buffer from an existing native handle.
        /// </summary>
        /// <param name="handle">The native handle.</param>
        /// <param name="doShare">Whether to share the object (increment the reference counter).</param>
        /// <returns>The created image.</returns>
        public static Buffer FromHandle(IntPtr handle, ShareObject doShare)
        {
            // increment the reference counter
            if (doShare == ShareObject.Yes)
            {
                // ShareObject.Yes raises the reference count so the caller keeps its own
                // reference. With No, the new Buffer takes over the caller's reference.
                ImgLib.ShareObject(handle);
            }

            return new Buffer(handle);
        }

        /////////////////////////////////////////////////////////////////////////////
        #region Instance members

        /// <summary>
        /// Creates an instance from the passed native handle.
        /// </summary>
        /// <param name="handle">The native handle.</param>
        protected Buffer(IntPtr handle)
        {
            // A non-buffer handle is rejected before any SafeCvbObjectHandle is created, so this
            // object never releases it.
            if (!CVCoreLib.IsBuffer(handle))
            {
                throw new ArgumentException("Native handle is not an IBuffer type");
            }

            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2216:DisposableTypesShouldDeclareFinalizer")]
        ~Buffer()
        {
            // The SafeHandle is disposed from the finalizer as well; disposing an already closed
            // SafeHandle again has no further effect.
            Dispose(false);
        }

        /// <summary>
        /// A private member variable stores the the buffer instance.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;
        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region IBuffer Impl members

        /// <summary>
        /// The native handle of the buffer.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                // The field is read once into a local, so the null check and the use see the same
                // reference. A missing handle yields IntPtr.Zero.
                SafeCvbObjectHandle _handleOnStack = _handle;
                return (_handleOnStack != null) ? _handleOnStack.NativeHandle : IntPtr.Zero;
            }
        }


        /// <summary>
        /// Indicates whether the buffer has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                // A missing handle counts as disposed.
                return _handle?.IsClosed ?? true;
            }
        }

        /// <summary>
        /// Invokes the object disposing event handlers.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Disposes a CVB ICV Object and releases its resources
        /// </summary>
        public void Dispose()
        {
            if (ObjectDisposing != null)
            {
                // Handlers run before the handle is closed, so they can still use Handle. Their
                // exceptions are swallowed so that the release always happens.
                try
                {
                    ObjectDisposing(this);
                }
                catch { }
            }

            Dispose(true);
            // After an explicit dispose, the finalizer has nothing left to do.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the attached resources depending on the value of "disposing".
        /// </summary>
        /// <param name="disposing">Whether called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            _handle?.Dispose();
        }
        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region Public methods

        /// <summary>
        /// Returns the buffers memory data pointer. (No const or smart pointer here - arbitrary pointer type!)
        /// </summary>
        public IntPtr BasePtr
        {
            get
            {
                // check if valid		
                if (IsDisposed)
                {
                    // This is checked first, so a closed handle never reaches native code.
                    throw new ObjectDisposedException(GetType().Name);
                }

                IntPtr val;
                var cvbRetCode = CVCoreLib.BufferGetBasePtr(Handle, out val);
                if (cvbRetCode < 0)
                {
                    // A negative native code becomes a CvbException, and the pointer is not
                    // returned.
                    throw CvbException.FromCvbResult(cvbRetCode);
                }

                return val;
            }
        }

        /// <summary>
        /// Returns the size of the raw data area in bytes (not the total buffer capacity).
        /// </summary>
        public long Size
        {
            get
            {
                // check if valid		
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                UIntPtr val;
                int cvbRetCode = CVCoreLib.BufferGetSize(Handle, out val);
                if (cvbRetCode < 0)
                {
                    throw CvbException.FromCvbResult(cvbRetCode);
                }

                // The cast is unchecked, so sizes above long.MaxValue wrap to negative numbers;
                // for example, 0xFFFFFFFFFFFFFFFF becomes -1.
                return unchecked((long)val.ToUInt64());
            }
        }

        /// <summary>
        /// Returns the capacity of the buffer in bytes. This capacity is the total
        /// allocated number of bytes of this buffer, whereas <see cref="Size"/> returns
        /// the size of the actual raw data.
        /// </summary>
        public long Capacity
        {
            get
            {
                // check if valid		
                if (IsDisposed)
                {
                    // This is checked first, so a closed handle never reaches native code.
                    throw new ObjectDisposedException(GetType().Name);
                }

                UIntPtr val;
                int cvbRetCode = CVCoreLib.BufferGetCapacity(Handle, out val);
                if (cvbRetCode < 0)
                {
                    throw CvbException.FromCvbResult(cvbRetCode);
                }

                // The same unchecked wrap applies as in Size: values above long.MaxValue turn
                // negative.
                return unchecked((long)val.ToUInt64());
            }
        }
        #endregion
    }
}
