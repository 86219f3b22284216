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
    /// Owns the native cancellation source and the token created with it. Disposing the source also
    /// disposes Token.
    /// </summary>
    internal class CvbCancellationTokenSource : INativeHandle, IDisposable
    {
        private readonly SafeCvbObjectHandle _handle;

        public CvbCancellationToken Token { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CvbCancellationTokenSource"/> class.
        /// </summary>
        public CvbCancellationTokenSource()
        {
            // One native call creates both the source and its token, and each handle gets its own
            // wrapper so each is released separately.
            var result = CVCoreLib.CreateCancellationToken(out var handle, out var tokenHandle);
            // A negative result means failure. In that case neither handle is wrapped, because the
            // constructor does not get past this point.
            if (result < 0)
            {
                SystemInfo.ThrowLastError(true);
            }
            _handle = new SafeCvbObjectHandle(handle);
            Token = new CvbCancellationToken(tokenHandle);
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public void Cancel()
        {
            var errorCode = CVCoreLib.CancellationTokenSourceCancel(Handle);
            if (errorCode < 0)
            {
                SystemInfo.ThrowLastError(true);
            }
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
                // The token belongs to this source, so Token must not be used after the source is
                // disposed.
                Token.Dispose();
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="CvbCancellationTokenSource"/> class.
        /// </summary>
        ~CvbCancellationTokenSource()
        {
            // With false, Dispose(bool) does nothing, so the finalizer itself releases neither
            // handle.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Subscribers are notified while Handle is still valid. Any exception they throw
                // is swallowed so that disposal always goes ahead.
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
