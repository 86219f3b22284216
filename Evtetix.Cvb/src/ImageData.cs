using System.Diagnostics;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Controls how the data may be aquired
    /// </summary>
    public sealed class ImageData : System.IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Image _parent;

        /// <summary>
        /// VPATs for the image pixels
        /// </summary>
        public readonly Vpat Vpat;

        /// <summary>
        /// Linear access data for the image (may be <see langword="null"/> if the image does not support linear pixel access).
        /// </summary>
        public readonly LinearAccessData? LinearAccess;

        /// <summary>
        /// Gets the lock mode used to access the image data
        /// </summary>
        public readonly ImageDataLockMode LockMode;


        /// <summary>
        /// The lock is taken before Vpat and the linear access data are read, so the captured
        /// addresses are read under the lock.
        /// </summary>
        internal ImageData(ImagePlane parent, ImageDataLockMode lockMode)
        {
            _parent = parent.Parent;
            LockMode = lockMode;
            EnterLock();
            try
            {
                Vpat = parent.Vpat;
                if (parent.TryGetLinearAccess(out var linear))
                {
                    LinearAccess = linear;
                }
            }
            catch
            {
                // No ImageData reaches the caller to be disposed, so the lock has to be released
                // here before rethrowing.
                ExitLock();
                throw;
            }
        }

        ~ImageData()
        {
        }

        /// <summary>
        /// Exits the lock on the image data
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the lock and raises the change notification;
            // finalization does neither.
            if (disposing)
            {
                ExitLock();
                if ((LockMode & ImageDataLockMode.WriteOnly) != 0)
                {
                    // Raised after the lock is released, so handlers do not run while the write
                    // lock is held.
                    _parent.RaisePixelContentChanged();
                }
            }
        }

        private void EnterLock()
        {
            // Any mode with the WriteOnly bit takes the exclusive write lock; all other modes
            // share the read lock. LockMode is readonly, so ExitLock always releases the same kind
            // of lock that was entered.
            if ((LockMode & ImageDataLockMode.WriteOnly) != 0)
            {
                _parent.imageDataLock_.EnterWriteLock();
            }
            else
            {
                _parent.imageDataLock_.EnterReadLock();
            }
        }

        private void ExitLock()
        {
            if ((LockMode & ImageDataLockMode.WriteOnly) != 0)
            {
                _parent.imageDataLock_.ExitWriteLock();
            }
            else
            {
                _parent.imageDataLock_.ExitReadLock();
            }
        }
    }
}
