/*
 * Computes image moments through a native moments object and exposes them as managed values. The
 * static Calculate overloads create an instance with a calculation preference, record the AOI's
 * top-left corner, and have the native library fill the handle with moments of one image plane
 * inside that AOI. The instance methods then read spatial, central or Hu moments from that same
 * handle. Dispose or the finalizer raises ObjectDisposing and then releases the handle, and each
 * query checks IsDisposed, which reads the handle's invalid flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.ComponentModel;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Represents the ImageMoments class handle.
    /// </summary>
    public class ImageMoments : INativeHandle
    {
        /// <summary>
        /// Represents the <see cref="SafeCvbObjectHandle"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;
        /// <summary>
        /// Fixed at construction and passed to the native creation call as an int, so the getter
        /// only reports what the native object was built with.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly MomentsCalculation _calculationPreference;
        /// <summary>
        /// Set only by Calculate to the AOI's location, and used as the default reference point for
        /// spatial moments.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point2D _lastOffset;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point2D LastOffset
        {
            get { return _lastOffset; }
            set { _lastOffset = value; }
        }

        /// <summary>
        /// Gets the native handle (\CVB\Drivers\BnFoundation.h).
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IntPtr Handle
        {
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            get { return _handle.NativeHandle; }
        }

        /// <summary>
        /// Gets a value indicating whether the native handle has been disposed.
        /// </summary>
        [Category("Behavior")]
        [Description("Tests if the native handle has already been disposed.")]
        public bool IsDisposed
        {
            get { return _handle.IsInvalid; }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        ~ImageMoments()
        {
            // Runs only if Dispose was never called, and passes false.
            Dispose(false);
        }

        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Releases all managed and unmanaged resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from calling Dispose(false) a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (ObjectDisposing != null)
            {
                // Any exception from a handler is swallowed, so the handle below is still
                // released.
                try
                {
                    ObjectDisposing.Invoke(this);
                }
                catch { }
            }
            // The null check matters when the constructor throws before _handle is assigned,
            // because the finalizer still runs on that object.
            _handle?.Dispose();
        }

        private ImageMoments(MomentsCalculation calculationPreference)
        {
            _calculationPreference = calculationPreference;
            // A zero handle from the native call is reported as a memory error.
            IntPtr hndl = FoundationLib.CreateImageMoments((int)calculationPreference);
            if (hndl == IntPtr.Zero)
            {
                throw CvbException.FromCvbResult(ErrorCodes.Memory);
            }
            _handle = new SafeCvbObjectHandle(hndl);
        }
        public MomentsCalculation CalculationPreference
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
                return _calculationPreference;
            }
        }

        /// <summary>
        /// Fails early if the parent image is disposed, then passes the AOI's left, top, right and
        /// bottom edges for the chosen plane.
        /// </summary>
        public static ImageMoments Calculate(ImagePlane imgPlane, Rect aoi, MomentsCalculation preference)
        {
            if (imgPlane.Parent.IsDisposed) throw new ObjectDisposedException(imgPlane.Parent.GetType().Name);
            ImageMoments imgMoments = new ImageMoments(preference)
            {
                LastOffset = aoi.Location
            };
            var r = FoundationLib.CalculateMoments(imgPlane.Parent.Handle, imgPlane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, imgMoments.Handle);
            if (r < 0)
            {
                // Disposes the new object before throwing on a negative result, so its native
                // handle does not wait for the finalizer.
                imgMoments?.Dispose();
                throw CvbException.FromCvbResult(r);
            }
            return imgMoments;
        }

        public static ImageMoments Calculate(ImagePlane imgPlane, Rect aoi)
        {
            return Calculate(imgPlane, aoi, MomentsCalculation.FavorNone);
        }

        public static ImageMoments Calculate(ImagePlane imgPlane, MomentsCalculation preference)
        {
            // Uses the parent image's full bounds as the AOI.
            return Calculate(imgPlane, imgPlane.Parent.Bounds, preference);
        }
        public static ImageMoments Calculate(ImagePlane imgPlane)
        {
            return Calculate(imgPlane, imgPlane.Parent.Bounds, MomentsCalculation.FavorNone);
        }

        public double CalculateSpatialMoment(MomentsOrder xOrder, MomentsOrder yOrder, Point2D offset, MomentsNormalization normalization)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            double imgMoment;
            // Any normalization other than Unnormalized is sent as true. The offset is the point
            // the spatial moment is taken about.
            var r = FoundationLib.GetSpatialImageMoment(Handle, (int)xOrder, (int)yOrder, offset.X, offset.Y,
                (normalization != MomentsNormalization.Unnormalized), out imgMoment);
            if (r < 0) throw CvbException.FromCvbResult(r);
            return imgMoment;
        }

        public double CalculateGetSpatialMoment(MomentsOrder xOrder, MomentsOrder yOrder, MomentsNormalization normalization)
        {
            // Takes the moment about the AOI location stored by Calculate; for an AOI whose
            // location is (10, 20), the offset is (10, 20).
            return CalculateSpatialMoment(xOrder, yOrder, LastOffset, normalization);
        }

        public double CalculateCentralMoment(MomentsOrder xOrder, MomentsOrder yOrder, MomentsNormalization normalization)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            double imgMoment;
            // Central moments take no offset; only the orders and the normalization flag are
            // passed.
            var r = FoundationLib.GetCentralImageMoment(Handle, (int)xOrder, (int)yOrder,
                (normalization != MomentsNormalization.Unnormalized), out imgMoment);
            if (r < 0) throw CvbException.FromCvbResult(r);
            return imgMoment;
        }
        public HuMoments CaltulateHuMoments()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            double Hu1, Hu2, Hu3, Hu4, Hu5, Hu6, Hu7;
            // The native call fills seven values, which are passed to HuMoments in the same order.
            var r = FoundationLib.GetHuImageMoments(Handle, out Hu1, out Hu2, out Hu3, out Hu4, out Hu5, out Hu6, out Hu7);
            if (r < 0) throw CvbException.FromCvbResult(r);
            return new HuMoments(Hu1, Hu2, Hu3, Hu4, Hu5, Hu6, Hu7);
        }
    
    }
}
