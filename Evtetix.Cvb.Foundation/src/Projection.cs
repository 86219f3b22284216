using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Projection of pixel values of an image.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class allows creating projections on the pixel values of an image.
    /// A projection will reduce an n-dimensional image (n adjacent rows or columns) to
    /// a single pixel value (e.g. the average, sum or maximum value).
    /// </para>
    /// </remarks>
    public class Projection : INativeHandle
    {
        private static IntPtr CreateProjection(ImagePlane plane, Area2D aoi, ProjectionMode mode, Double density)
        {
            switch (mode)
            {
                case ProjectionMode.Average:
                    // Density is passed in thousandths and the cast truncates, so 1.0 gives 1000,
                    // 0.5 gives 500 and 0.0004 gives 0.
                    return Edge.EdgeProcessing<IntPtr>(plane, (out IntPtr value) =>
                        EdgeLib.GetNormProjectionEx(plane.Parent.Handle, plane.Plane, (Int32)(density * 1000), aoi, out value));
                case ProjectionMode.Sum:
                    return Edge.EdgeProcessing<IntPtr>(plane, (out IntPtr value) =>
                        EdgeLib.GetProjectionEx(plane.Parent.Handle, plane.Plane, (Int32)(density * 1000), aoi, out value));
                // Combination has no native projection here and falls through to the same
                // exception as an unknown value.
                case ProjectionMode.Combination:
                default:
                    throw new ArgumentException(String.Format(Messages.UnsupportedValue, mode.ToString(), String.Join(",", Enum.GetNames(typeof(ProjectionMode)))));
            }
        }

        private ProjectionValue[] _values;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Projection"/> class.
        /// </summary>
        /// <param name="plane">Image plane to get the projection from.</param>
        public Projection(ImagePlane plane, Area2D aoi)
            : this(plane, aoi, ProjectionMode.Sum)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Projection"/> class.
        /// </summary>
        /// <param name="plane">Image plane to get the projection from.</param>
        /// <param name="mode">Projection mode.</param>
        public Projection(ImagePlane plane, Area2D aoi, ProjectionMode mode)
            : this(plane, aoi, mode, 1.0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Projection"/> class.
        /// </summary>
        /// <param name="plane">Image plane.</param>
        /// <param name="mode">Projection mode.</param>
        /// <param name="density">Density (percentage of pixels to consider).</param>
        public Projection(ImagePlane plane, Area2D aoi, ProjectionMode mode, Double density)
            : this(CreateProjection(plane, aoi, mode, density), mode)
        {
        }

        private Projection(IntPtr handle, ProjectionMode mode)
        {
            // Derive, Filter and ToAverageProjection ignore the native call's result, so a failed
            // call reaches this point as a zero handle and throws here.
            if (handle == IntPtr.Zero)
                throw CvbException.FromCvbResult(ErrorCodes.Error);

            // Wrapping the handle lets both Dispose and the finalizer release it.
            this.handle_ = new SafeProjectionHandle(handle);

            this.Mode = mode;
        }
        #endregion Constructors

        /// <summary>
        /// Get the projection mode.
        /// </summary>
        public ProjectionMode Mode { get; private set; }

        /// <summary>
        /// Get content of the projection.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "From base class.")]
        public unsafe ProjectionValue[] Values
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                // The values are copied once and cached. Later reads return the same array, so
                // changes a caller makes to it show up on every later read.
                if (_values == null)
                {
                    this._values = new ProjectionValue[this.Length];

                    // Pinning keeps the GC from moving the array while the native copy writes
                    // Length elements into it.
                    fixed (ProjectionValue* pv = &this._values[0])
                    {
                        if (!EdgeLib.CopyDoubleBuffer(this.Handle, new IntPtr(pv)))
                            throw CvbException.FromCvbResult(ErrorCodes.Error);
                    }
                }

                return _values;
            }
        }

        private Int32 Length
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                IntPtr pv = IntPtr.Zero;

                // The native length comes back as an IntPtr. On a 64-bit process ToInt32 throws
                // OverflowException if it exceeds Int32 range.
                EdgeLib.GetLength(this.Handle, out pv);

                return pv.ToInt32();
            }
        }

        #region Public methods

        /// <summary>
        /// Calculates the maximum gradient and zero-crossing.
        /// A maximum meens dark to bright.
        /// </summary>
        /// <returns>
        /// Returns the gradient positions inside the projection.
        /// </returns>
        public EdgeResult[] CalculateZeroCrossings()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            IntPtr pResult;
            // The full projection length is passed as the range to search.
            if (!EdgeLib.ZeroCrossings(this.Handle, new IntPtr(this.Length), out pResult))
                throw CvbException.FromCvbResult(ErrorCodes.Error);

            try
            {
                return Edge.EdgeResultsToArray(pResult, EdgeType.Ignore);
            }
            finally
            {
                // The native result list is released even if the conversion throws.
                EdgeLib.ReleaseEdgeResults(pResult);
            }
        }

        /// <summary>
        /// Derives a projection.
        /// </summary>
        /// <returns>Derived projection.</returns>
        public Projection Derive()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            var pv = IntPtr.Zero;

            EdgeLib.Derivation(this.Handle, out pv);

            // The derived projection is always labelled Sum, whatever this projection's mode is.
            return new Projection(pv, ProjectionMode.Sum);
        }

        /// <summary>
        /// Filters a projection.
        /// </summary>
        /// <param name="kernel">Filter kernel.</param>
        /// <returns>Filtered projection.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Not supported in .NET 3.5.")]
        public unsafe Projection Filter(Int32[] kernel)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (kernel == null)
                throw new ArgumentNullException(nameof(kernel));
            // This check must come before the pin, because &kernel[0] on an empty array would
            // throw IndexOutOfRangeException.
            if (kernel.Length < 1)
                throw new ArgumentException(String.Format(Messages.InsufficientData), "projection filtering (need at least one kernel element)");

            IntPtr pv = IntPtr.Zero;

            // The kernel is pinned only for the duration of the native call.
            fixed (Int32* p = &kernel[0])
                EdgeLib.Filter(this.Handle, new IntPtr(p), new IntPtr(kernel.Length), out pv);

            // A filtered projection is always labelled Sum.
            return new Projection(pv, ProjectionMode.Sum);
        }

        /// <summary>
        /// Converts a projection to an average projection (sum/width).
        /// </summary>
        /// <returns>Average projection.</returns>
        public Projection ToAverageProjection()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            var pv = IntPtr.Zero;

            EdgeLib.Normalize(this.Handle, out pv);

            return new Projection(pv, ProjectionMode.Average);
        }
        #endregion Public methods

        #region INativeHandle Members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeProjectionHandle handle_;

        /// <summary>
        /// Gets the native handle inside CVB.
        /// </summary>
        [Browsable(false)]
        public IntPtr Handle
        {
            [DebuggerStepThrough]
            get { return this.handle_.NativeHandle; }
        }

        /// <summary>
        /// Tests if the native handle has already been disposed.
        /// </summary>
        [Category("Behavior")]
        [Description("Tests if the native handle has already been disposed.")]
        public Boolean IsDisposed
        {
            [DebuggerStepThrough]
            get { return handle_.IsInvalid; }
        }

        /// <summary>
        /// Raised when the handle is disposed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Finalizes an instance of the <see cref="Projection"/> class.
        /// </summary>
        ~Projection()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Disposes the native CVB handle.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The handle is already released, so the finalizer must not run Dispose again.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the native CVB handle.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // Handlers run before the handle is released, so they can still use it. This also
            // happens on the finalizer thread when disposing is false.
            if (ObjectDisposing != null)
            {
                try
                {
                    // Exceptions from handlers are swallowed so that the handle is always
                    // released.
                    ObjectDisposing(this);
                }
                catch
                {
                }
            }

            (this.handle_)?.Dispose();
        }
        #endregion INativeHandle Members
    }
}
