/*
 * Abstract base class that owns a native segmentor handle and exposes its window size through
 * CVMetricLib calls, throwing a CvbException on any negative result. Subclasses supply face
 * segmentation and projected-point extraction for a DensePointCloud, each as an overload for the
 * whole cloud and one limited to an area of interest. A subclass passes an already created native
 * handle to the protected constructor, which rejects zero. Disposal works as in
 * CalibrationConfiguration: ObjectDisposing fires first, handler exceptions are ignored, and then
 * the handle is released.
 */
using System;
using Evtetix.Cvb.Runtime.InteropServices;


namespace Evtetix.Cvb.Foundation
{
    public abstract class DensePointCloudSegmentor : INativeHandle, IDisposable
    {
        private readonly SafeCvbObjectHandle _handle;

        public abstract Image FaceSegmentationFromPiece(DensePointCloud cloud);

        public abstract Image FaceSegmentationFromPiece(DensePointCloud cloud, Rect aoi);
        
        public abstract Point3Dd[] ExtractProjectedPointsFromPiece(DensePointCloud cloud);

        public abstract Point3Dd[] ExtractProjectedPointsFromPiece(DensePointCloud cloud, Rect aoi);

        /// <summary>
        /// Runs before any subclass constructor body, so the native object must already exist when
        /// it is called.
        /// </summary>
        protected DensePointCloudSegmentor(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                throw new ArgumentException("Invalid handle given", "handle");

            // Instanciate wrapper handle object
            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// Has no managed range check; an unusable size is reported only if the native setter
        /// returns a negative code.
        /// </summary>
        public int WindowSize
        {
            get
            {
                int returnValue;

                var ret = CVMetricLib.AQS12SegmentorDensePointCloudGetWindowSize(Handle, out returnValue);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error getting window size");

                return returnValue;
            }
            set
            {
                var ret = CVMetricLib.AQS12SegmentorDensePointCloudSetWindowSize(Handle, value);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error setting window size");
            }
        }

        #region Object Disposing

        public event NativeHandleEventDelegate ObjectDisposing;

        #endregion

        #region ICvbObject Implementation

        ///<summary>
        ///The handle of the object.
        ///</summary>
        public IntPtr Handle => _handle.NativeHandle;

        /// <summary>
        /// Returns a boolean indicating whether the Handle is invalid.
        /// </summary>
        public bool IsDisposed => _handle.IsInvalid;

        /// <summary>
        /// Releases the handle only when called from Dispose; the finalizer path leaves it
        /// untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Dispose();
            }
        }

        ~DensePointCloudSegmentor()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            try
            {
                // Handlers run while Handle is still valid, and any exception they throw is
                // swallowed so that disposal still completes.
                ObjectDisposing?.Invoke(this);
            }
            catch
            {
                // ignored
            }

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
