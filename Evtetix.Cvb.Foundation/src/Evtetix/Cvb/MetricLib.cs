/*
 * Declares P/Invoke bindings to the native CVMetric library for segmenting faces in a range map
 * and for creating, applying and saving an AQS12 calibrator. Every function returns an int and
 * passes results back through out parameters. The calibrator handle from AQS12CreateCalibrator is
 * the IntPtr later given to AQS12CalculateExtrinsicMatrix and Write3DCalibrator.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Evtetix.Cvb
{
  /// <summary>
  /// Skips the runtime's security stack walk on each native call made through these declarations.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  internal static class MetricLib
  {
    public const string METRICLIB = "CVMetric";

    #region Segmentation

    [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateFaceSegmentationImage")]
    public static extern int AQS12CreateFaceSegmentationImage(IntPtr rangeMapImage, int planeIndex, out IntPtr labelImage);

    #endregion

    #region AQS12Calibrator

    /// <summary>
    /// Shares its managed name with the method above; the four extra int bounds pick this overload,
    /// which binds to the separate Rect export.
    /// </summary>
    [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateFaceSegmentationImageRect")]
    public static extern int AQS12CreateFaceSegmentationImage(IntPtr rangeMapImage, int planeIndex, int left, int top, int right, int bottom, out IntPtr labelImage);

    [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateCalibrator")]
    public static extern int AQS12CreateCalibrator(IntPtr rangeMapImage, int planeIndex, Point3Dd[] points, double topBasePlaneDistance, int model, out IntPtr calibrator, IntPtr residuals);

    [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateCalibratorRect")]
    public static extern int AQS12CreateCalibrator(IntPtr rangeMapImage, int planeIndex, int left, int top, int right, int bottom, Point3Dd[] points, double topBasePlaneDistance, int model, out IntPtr calibrator, IntPtr residuals);

    /// <summary>
    /// The out AffineMatrix3D is filled directly by native code, so its field layout must match the
    /// native struct.
    /// </summary>
    [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalculateExtrinsicMatrix")]
    public static extern int AQS12CalculateExtrinsicMatrix(IntPtr rangeMapImage, int planeIndex, IntPtr calibrator, Point3Dd[] points, double topBasePlaneDistance, out AffineMatrix3D extrinsicTransformation, IntPtr residuals);

    [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalculateExtrinsicMatrixRect")]
    public static extern int AQS12CalculateExtrinsicMatrix(IntPtr rangeMapImage, int planeIndex, int left, int top, int right, int bottom, IntPtr calibrator, Point3Dd[] points, double topBasePlaneDistance, out AffineMatrix3D extrinsicTransformation, IntPtr residuals);

    /// <summary>
    /// The file name is marshaled as a UTF-16 string, matching the wide-character W export.
    /// </summary>
    [DllImport(METRICLIB, EntryPoint = "CVMWrite3DCalibratorW")]
    public static extern int Write3DCalibrator(IntPtr calibrator, [MarshalAs(UnmanagedType.LPWStr)] string fileName);

    #endregion
  }
}
