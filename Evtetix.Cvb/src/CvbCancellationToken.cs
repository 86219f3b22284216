using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Wraps a native token handle. When the token was created by a CvbCancellationTokenSource,
    /// that source disposes it.
    /// </summary>
    internal class CvbCancellationToken : INativeHandle, IDisposable
    {
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Gets a value indicating whether this instance is cancelled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is cancelled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancelled
        {
            get
            {
                // The native state is queried on every read and never cached, so a cancel made
                // through the source shows up at once.
                var errorCode = CVCoreLib.CancellationTokenIsCanceled(Handle, out var result);
                if (errorCode < 0)
                {
                    SystemInfo.ThrowLastError(true);
                }
                return result;
            }
        }

        public CvbCancellationToken(IntPtr token)
        {
            // A zero handle is rejected so a token never wraps a missing native object.
            if (token == IntPtr.Zero)
            {
                throw new ArgumentException("Invalid handle given", nameof(token));
            }
            _handle = new SafeCvbObjectHandle(token);
        }

        #region INativeHandle implementation

        /// <summary>
        /// This event is called before this instance is disposed. Any sub-resource that make use of
        /// the native handle should clear those references when receiving this event.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Gets the native handle.
        /// </summary>
        /// <value>
        /// The native handle.
        /// </value>
        public IntPtr Handle => _handle.NativeHandle;

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disposed, <c>false</c> otherwise.
        /// </value>
        public bool IsDisposed => _handle.IsInvalid;

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // dispose managed resources
                _handle.Dispose();
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="CvbCancellationToken"/> class.
        /// </summary>
        ~CvbCancellationToken()
        {
            // With false, Dispose(bool) does nothing, so the finalizer releases nothing itself.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Listeners are told before the handle is released, and their exceptions are
                // swallowed so disposal always proceeds.
                ObjectDisposing?.Invoke(this);
            }
            catch
            {
                // nothing to do
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
