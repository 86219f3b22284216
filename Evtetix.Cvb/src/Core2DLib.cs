/*
 * Binds the CVCore2D lens undistortion functions. An image filter is built from calibration data
 * and the input image size, then run per image; a separate point filter maps arrays of distorted
 * points to undistorted ones.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Evtetix.Cvb
{
  [SuppressUnmanagedCodeSecurity]
  internal static class Core2DLib
  {
    private const string CORE2DLIB = "CVCore2D";
    /// <summary>
    /// The size of the image the filter will produce comes back through outWidth and outHeight,
    /// alongside the filter handle.
    /// </summary>
    [DllImport(CORE2DLIB, EntryPoint = "CVC2DCreateUndistortionFilter")]
    public static extern int CreateUndistortionFilter(IntPtr calibrationData, int imageWidth, int imageHeight,
      bool crop, CVC2DInterpolationMode interpolationMode,
      out IntPtr filter, out int outWidth, out int outHeight);
    /// <summary>
    /// imageOut is passed by ref, so the native side can read the handle the caller supplies and
    /// also write a handle back.
    /// </summary>
    [DllImport(CORE2DLIB, EntryPoint = "CVC2DUndistortionFilterRun")]
    public static extern int UndistortionFilterRun(IntPtr filter, CVC2DUndistThreads concurrencyType, IntPtr imageIn, ref IntPtr imageOut);
    [DllImport(CORE2DLIB, EntryPoint = "CVC2DCreateUndistortionPointFilter")]
    public static extern int CreateUndistortionPointFilter(IntPtr calibrationData, out IntPtr filter);
    /// <summary>
    /// Both pointers must refer to pinned memory holding at least count points, for example by
    /// using fixed on arrays. The pointer parameters require Point2Dd to be an unmanaged type.
    /// </summary>
    [DllImport(CORE2DLIB, EntryPoint = "CVC2DUndistortionPointFilterRun")]
    public static unsafe extern int UndistortionPointFilterRun(IntPtr filter, Point2Dd* distortedPoints, int count, Point2Dd* undistortedPoints);
  }
}
