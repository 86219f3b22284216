/*
 * Wraps a native blob-analysis object created for one plane of an image. The constructor creates
 * it, the write-only properties push area, filter and binarization settings into it, and Run
 * executes the analysis and returns one BlobResult per blob found. Each setting goes to the native
 * object as soon as it is assigned, and Run executes with whatever has been set by then. The
 * native object is owned through a safe handle that Dispose or the finalizer releases.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation
{
  internal class BlobAnalyzer : IDisposable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly SafeCvbObjectHandle _handle;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ImagePlane _plane;

    public IntPtr Handle
    {
      get
      {
        return this._handle.NativeHandle;
      }
    }

    public BlobAnalyzer(ImagePlane plane)
    {
      // The parent image must still be alive, because its native handle and the plane index are
      // passed to the native create call.
      if (plane.Parent.IsDisposed)
        throw new ObjectDisposedException(plane.Parent.GetType().Name);
      IntPtr handle = FoundationLib.FBlobCreate(plane.Parent.Handle, plane.Plane);
      // A zero handle is reported as an invalid data type error, so a plane the native side cannot
      // analyze fails here.
      if (handle == IntPtr.Zero)
        throw CvbException.FromCvbResult(ErrorCodes.InvalidDatatype);
      this._plane = plane;
      this._handle = new SafeCvbObjectHandle(handle);
    }

    ~BlobAnalyzer()
    {
      this.Dispose(false);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    protected virtual void Dispose(bool disposing)
    {
      // The handle is null when the constructor threw before assigning it and the finalizer still
      // runs for the half-built object.
      if (this._handle == null)
        return;
      this._handle.Dispose();
    }

    public bool IsDisposed
    {
      get
      {
        return this._handle.IsInvalid;
      }
    }

    public Rect AOI
    {
      set
      {
        Processing.StandardProcessing(() => FoundationLib.FBlobSetArea(this.Handle, this._plane.Plane, value.Left, value.Top, value.Right, value.Bottom));
      }
    }

    public bool SkipBinarzation
    {
      set
      {
        Processing.StandardProcessing(() => FoundationLib.FBlobSetSkipBinarization(this.Handle, value));
      }
    }

    public BlobBorderFilter BorderFilter
    {
      set
      {
        Processing.StandardProcessing(() => FoundationLib.FBlobSetObjectTouchBorder(this.Handle, (int) value));
      }
    }

    public ValueRange<int> SizeFilter
    {
      set
      {
        Processing.StandardProcessing(() => FoundationLib.FBlobSetLimitArea(this.Handle, value.Min, value.Max));
      }
    }

    public ValueRange<int> WidthFilter
    {
      set
      {
        Processing.StandardProcessing(() => FoundationLib.FBlobSetLimitWidth(this.Handle, value.Min, value.Max));
      }
    }

    public ValueRange<int> HeightFilter
    {
      set
      {
        Processing.StandardProcessing(() => FoundationLib.FBlobSetLimitHeight(this.Handle, value.Min, value.Max));
      }
    }

    public ValueRange<int> BinarizationRange
    {
      set
      {
        Processing.StandardProcessing(() => FoundationLib.FBlobSetObjectFeatureRange(this.Handle, value.Min, value.Max));
      }
    }

    public BlobResult[] Run()
    {
      Processing.StandardProcessing(() => FoundationLib.FBlobExec(this.Handle));
      int blobCount = Processing.StandardProcessing<int>(new Processing.StandardProcessingFunction1<int>(this.GetNumBlobs));
      BlobResult[] blobResultArray = new BlobResult[blobCount];
      // Indices run from 0 to blobCount - 1, so a count of 0 yields an empty array.
      for (int index = 0; index < blobCount; ++index)
        blobResultArray[index] = new BlobResult(this, index);
      return blobResultArray;
    }

    /// <summary>
    /// The out parameter gives this method the shape of the delegate that the generic
    /// StandardProcessing overload takes to read the count.
    /// </summary>
    private int GetNumBlobs(out int x)
    {
      return FoundationLib.FBlobGetNumBlobs(this.Handle, out x);
    }
  }
}
