using System;
using System.Diagnostics.CodeAnalysis;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation;

/// <summary>
///   Base class for segmentor based on range maps.
/// </summary>
public abstract class RangeMapSegmentor : INativeHandle, IDisposable
{
    /// <summary>
    /// Owned native object. Every property and the Handle getter go through it, so it must stay
    /// valid until Dispose.
    /// </summary>
    private readonly SafeCvbObjectHandle _handle;

    /// <summary>
    /// Gets or sets the invalid or else ignore value for the range map.
    /// </summary>
    /// 
    /// <value>
    /// Invalid or else ignore value for the range map.
    /// </value>
    /// 
    /// <exception cref="CvbException"><see cref="CvbException"/> will be thrown if an error occurs while getting or setting ignore value.</exception>
    public double RangeMapIgnoreValue
    {
        get
        {
            // Any negative result is treated as an error and thrown; zero or positive counts as
            // success and the out value is returned.
            int result = CVMetricLib.AQS12SegmentorRangeMapGetIgnoreValue(Handle, out var value);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting range map ignore value");
            }

            return value;
        }
        set
        {
            // No range check is done here. A value the native side rejects comes back as a
            // negative result and surfaces as a CvbException.
            int result = CVMetricLib.AQS12SegmentorRangeMapSetIgnoreValue(Handle, value);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error setting range map ignore value");
            }
        }
    }

    /// <summary>
    ///   Gets or sets the window size used for the range map interpolation.
    /// </summary>
    public int WindowSize
    {
        get
        {
            // Same result convention as the ignore value: negative means error.
            int result = CVMetricLib.AQS12SegmentorRangeMapGetWindowSize(Handle, out int value);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting window size");
            }

            return value;
        }
        set
        {
            // The window size is passed on unchecked. A zero, negative or oversized value is
            // accepted or rejected only by the native call.
            int result = CVMetricLib.AQS12SegmentorRangeMapSetWindowSize(Handle, value);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error setting window size");
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RangeMapSegmentor"/> class with the given native handle.
    /// </summary>
    /// 
    /// <param name="handle">Handle to the native CVF object.</param>
    /// 
    /// <exception cref="ArgumentException"><paramref name="handle"/> is <see cref="IntPtr.Zero"/>.</exception>
    protected RangeMapSegmentor(IntPtr handle)
    {
        // A zero handle is rejected up front, so every instance wraps a non-zero native handle.
        if (handle == IntPtr.Zero)
        {
            throw new ArgumentException(nameof(handle), "Invalid handle given");
        }

        // From here on the wrapper owns the handle, and disposing this segmentor disposes the
        // wrapper.
        this._handle = new SafeCvbObjectHandle(handle);
    }

    /// <summary>
    ///   Event raised when the object is being disposed.
    /// </summary>
    public event NativeHandleEventDelegate? ObjectDisposing;

    /// <summary>
    ///   Gets the native handle of the object.
    /// </summary>
    public IntPtr Handle => _handle.NativeHandle;


    /// <summary>
    ///   Gets whether the object has been disposed.
    /// </summary>
    public bool IsDisposed => this._handle.IsInvalid;

    /// <summary>
    ///   Releases the unmanaged resources used by the object and optionally releases the managed resources.
    /// </summary>
    /// 
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Only the explicit Dispose path releases the handle. The finalizer passes false and so
        // releases nothing in this method.
        if (disposing)
        {
            this._handle.Dispose();
        }
    }

    /// <summary>
    ///   Releases unmanaged resources and performs other cleanup operations before the
    ///   <see cref="RangeMapSegmentor"/> is reclaimed by garbage collection and calls <see cref="Dispose(Boolean)"/> with <c>false</c>.
    /// </summary>
    /// 
    /// <remarks>
    /// <para>
    ///   The <see cref="Finalize"/> Method should be used only when required for releasing unmanaged resources.
    /// </para>
    /// </remarks>
    ~RangeMapSegmentor()
    {
        Dispose(false);
    }

    /// <summary>
    ///   Performs application-defined tasks associated with freeing, releasing, or resetting
    ///   unmanaged resources and calls <see cref="Dispose(Boolean)"/> with <c>true</c>.
    /// </summary>
    public void Dispose()
    {
        try
        {
            // Subscribers run before the handle is released, so they can still use Handle. Their
            // exceptions are swallowed so a failing handler cannot stop the release below.
            this.ObjectDisposing?.Invoke(this);
        }
        catch
        {
            // ignored
        }

        Dispose(true);
        // Cleanup has already run, so the finalizer call to Dispose(false) is skipped.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///   Extracts face segment (with ears) from a piece (head only) based on the range map input.
    /// </summary>
    /// <param name="rangeMapPlane">Range Map plane for input.</param>
    /// <returns>Image with segmented head region.</returns>
    /// <exception cref="CvbException">Error from extraction process.</exception>
    /// <exception cref="ArgumentNullException">One of parameter is null.</exception>
    public abstract Image FaceSegmentationFromPiece(ImagePlane rangeMapPlane);

    /// <summary>
    ///   Extracts face segment (with ears) from a piece (head only) based on the range map input.
    /// </summary>
    /// <param name="rangeMapPlane">Range Map plane for input.</param>
    /// <param name="aoi">Area of interest on image.</param>
    /// <returns>Image with segmented head region.</returns>
    /// <exception cref="CvbException">Error from extraction process.</exception>
    /// <exception cref="ArgumentNullException">One of parameter is null.</exception>
    public abstract Image FaceSegmentationFromPiece(ImagePlane rangeMapPlane, Rect aoi);

    /// <summary>
    ///   Extracts 3D points from the face segment (with ears) from a piece (head only) based on the range map input.
    /// </summary>
    /// <param name="rangeMapPlane">Range Map plane for input.</param>
    /// <returns>Array of 3D points.</returns>
    /// <exception cref="CvbException">Error from extraction process.</exception>
    /// <exception cref="ArgumentNullException">One of parameter is null.</exception>
    public abstract Point3Dd[] ExtractProjectedPointsFromPiece(ImagePlane rangeMapPlane);

    /// <summary>
    ///   Extracts 3D points from the face segment (with ears) from a piece (head only) based on the range map input.
    /// </summary>
    /// <param name="rangeMapPlane">Range Map plane for input.</param>
    /// <param name="aoi">Area of interest on image.</param>
    /// <returns>Array of 3D points.</returns>
    /// <exception cref="CvbException">Error from extraction process.</exception>
    /// <exception cref="ArgumentNullException">One of parameter is null.</exception>
    public abstract Point3Dd[] ExtractProjectedPointsFromPiece(ImagePlane rangeMapPlane, Rect aoi);
}
