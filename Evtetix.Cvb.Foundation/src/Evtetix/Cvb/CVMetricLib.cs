/*
 * Binds the native library named by METRICLIB for 3D metric calibration. It covers calibration
 * configurations built from reference points, segmentors for range maps and dense point clouds,
 * label images, projected-point extraction, rigid-body, affine and laser-plane-inclination
 * calculations, laser-line extraction and writing calibrators to file. Native objects travel as
 * IntPtr handles: configurations and segmentors are created first and then passed into the
 * label-image, extractor and calibrator calls. Those calls return results through out handles, out
 * structs or caller-supplied pointers. Every binding returns an int from the native side and names
 * its export through EntryPoint, so the C# method name never decides which export is called.
 */
namespace Evtetix.Cvb
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using Evtetix.Cvb.Foundation;

    /// <summary>
    /// On the class, the attribute covers every binding below, so no call triggers the
    /// unmanaged-code permission stack walk.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class CVMetricLib
    {
        /// <summary>
        /// Every DllImport here names this constant, so changing it retargets all bindings at once;
        /// the runtime adds the platform's file extension when it resolves the name.
        /// </summary>
        public const string METRICLIB = "CVMetric";
        #region Calibration Configuration

        /// <summary>
        /// The binding follows the EntryPoint string, whose spelling differs from the method name.
        /// No length goes with the points array, so how many points are read is decided on the
        /// native side, not by points.Length.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateInstrinsicCalConfig")]
        public static extern int AQS12CreateIntrinsicCalConfig(
            [In] Point3Dd[] points,
            double topBasePlaneDistance, 
            out IntPtr intrinsicCalibrationConfiguration);

        /// <summary>
        /// Takes the same inputs as the intrinsic variant, and the new configuration handle comes
        /// back through the out parameter.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateExtrinsicCalConfig")]
        public static extern int AQS12CreateExtrinsicCalConfig(
            [In] Point3Dd[] points,
            double topBasePlaneDistance, 
            out IntPtr intrinsicCalibrationConfiguration);

        /// <summary>
        /// bool has no MarshalAs here, so it is marshalled as the default 4-byte Win32 BOOL, and
        /// the native flag has to be int-sized to be read correctly.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigSetCalculateHomography")]
        public static extern int AQS12CalConfigSetCalculateHomography(
            IntPtr calibrationConfiguration, 
            bool calculateHomography);

        /// <summary>
        /// The out bool is read back from a 4-byte BOOL, where any nonzero value becomes true.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigGetCalculateHomography")]
        public static extern int AQS12CalConfigGetCalculateHomography(
            IntPtr calibrationConfiguration, 
            out bool calculateHomography);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigSetCalculateCorrectionOfLaserPlaneInclination")]
        public static extern int AQS12CalConfigSetCalculateCorrectionOfLaserPlaneInclination(
            IntPtr calibrationConfiguration, 
            bool calculateCorrectionOfLaserPlaneInclination);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigGetCalculateCorrectionOfLaserPlaneInclination")]
        public static extern int AQS12CalConfigGetCalculateCorrectionOfLaserPlaneInclination(
            IntPtr calibrationConfiguration, 
            out bool calculateCorrectionOfLaserPlaneInclination);

        /// <summary>
        /// The model travels as a plain int with no enum bound here, so the valid values are
        /// whatever the native library accepts.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigSetExtrinsicTransformationModel")]
        public static extern int AQS12CalConfigSetExtrinsicTransformationModel(
            IntPtr calibrationConfiguration,
            int model);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigGetExtrinsicTransformationModel")]
        public static extern int AQS12CalConfigGetExtrinsicTransformationModel(
            IntPtr calibrationConfiguration,
            out int model);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigSetCalculateEncoderStep")]
        public static extern int AQS12CalConfigSetCalculateEncoderStep(
            IntPtr calibrationConfiguration,
            bool flag);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigGetCalculateEncoderStep")]
        public static extern int AQS12CalConfigGetCalculateEncoderStep(
            IntPtr calibrationConfiguration,
            out bool flag);

        /// <summary>
        /// points is a raw pointer with no length, so the caller owns the buffer behind it and has
        /// to size it beforehand; the distance comes back through out.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalConfigGetPointsAndTopBasePlaneDistance")]
        public static extern int AQS12CalConfigGetPointsAndTopBasePlaneDistance(
            IntPtr calibrationConfiguration,
            IntPtr points,
            out double topBasePlaneDistance);

        #endregion Calibration Configuration

        #region Segmentors

        /// <summary>
        /// segmentationMethod is a plain int; the returned handle is the kind taken as segmentor by
        /// the label-image, extractor and calibrator bindings below.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateSegmentorForRangeMap")]
        public static extern int AQS12CreateSegmentorForRangeMap(
            int segmentationMethod,
            out IntPtr segmentor);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12SegmentorRangeMapSetIgnoreValue")]
        public static extern int AQS12SegmentorRangeMapSetIgnoreValue(
            IntPtr segmentor,
            double value);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12SegmentorRangeMapGetIgnoreValue")]
        public static extern int AQS12SegmentorRangeMapGetIgnoreValue(
            IntPtr segmentor,
            out double value);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12SegmentorRangeMapSetWindowSize")]
        public static extern int AQS12SegmentorRangeMapSetWindowSize(
            IntPtr segmentor,
            int windowSize);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12SegmentorRangeMapGetWindowSize")]
        public static extern int AQS12SegmentorRangeMapGetWindowSize(
            IntPtr segmentor,
            out int windowSize);

        /// <summary>
        /// The dense-point-cloud segmentor exposes only a window size here, with no ignore value
        /// like the range-map kind has.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateSegmentorForDensePointCloud")]
        public static extern int AQS12CreateSegmentorForDensePointCloud(
            int segmentationMethod,
            out IntPtr segmentor);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12SegmentorDensePointCloudSetWindowSize")]
        public static extern int AQS12SegmentorDensePointCloudSetWindowSize(
            IntPtr segmentor,
            int windowSize);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12SegmentorDensePointCloudGetWindowSize")]
        public static extern int AQS12SegmentorDensePointCloudGetWindowSize(
            IntPtr segmentor,
            out int windowSize);

        #endregion Segmentors

        #region label images

        /// <summary>
        /// planeIndex selects which plane of the range map is segmented, and the label image comes
        /// back as a new handle through out.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateFaceSegmentationImageFromRangeMap")]
        public static extern int AQS12CreateFaceSegmentationImageFromRangeMap(
            IntPtr rangeMap,
            int planeIndex,
            IntPtr segmentor,
            out IntPtr labelImage);

        /// <summary>
        /// The four ints pass by value in left, top, right, bottom order, and P/Invoke binds by
        /// position, so this order has to match the native signature.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateFaceSegmentationImageFromRangeMapRect")]
        public static extern int AQS12CreateFaceSegmentationImageFromRangeMapRect(
            IntPtr rangeMap,
            int planeIndex,
            int left, int top, int right, int bottom,
            IntPtr segmentor,
            out IntPtr labelImage);

        /// <summary>
        /// A dense point cloud takes no plane index, so only the cloud and segmentor handles are
        /// passed.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateFaceSegmentationImageFromDensePointCloud")]
        public static extern int AQS12CreateFaceSegmentationImageFromDensePointCloud(
            IntPtr denseCloud,
            IntPtr segmentor,
            out IntPtr labelImage);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateFaceSegmentationImageFromDensePointCloudRect")]
        public static extern int AQS12CreateFaceSegmentationImageFromDensePointCloudRect(
            IntPtr denseCloud,
            int left, int top, int right, int bottom,
            IntPtr segmentor,
            out IntPtr labelImage);

        #endregion label images

        #region Point Extractors

        /// <summary>
        /// extractedPoints is passed in, not out: the caller creates the target first and the
        /// native side receives only its handle.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12ExtractProjectedPointsFromRangeMap")]
        public static extern int AQS12ExtractProjectedPointsFromRangeMap(
            IntPtr rangeMap,
            int planeIndex,
            IntPtr segmentor,
            IntPtr extractedPoints);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12ExtractProjectedPointsFromRangeMapRect")]
        public static extern int AQS12ExtractProjectedPointsFromRangeMapRect(
            IntPtr rangeMap,
            int planeIndex,
            int left, int top, int right, int bottom,
            IntPtr segmentor,
            IntPtr extractedPoints);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12ExtractProjectedPointsFromDensePointCloud")]
        public static extern int AQS12ExtractProjectedPointsFromDensePointCloud(
            IntPtr denseCloud,
            IntPtr segmentor,
            IntPtr extractedPoints);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12ExtractProjectedPointsFromDensePointCloudRect")]
        public static extern int AQS12ExtractProjectedPointsFromDensePointCloudRect(
            IntPtr denseCloud,
            int left, int top, int right, int bottom,
            IntPtr segmentor,
            IntPtr extractedPoints);

        #endregion Point Extractors

        #region Calibrators
        
        /// <summary>
        /// The calibrator comes back through out, while residuals is a caller-supplied pointer with
        /// no length, so the caller owns and sizes that buffer.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateIntrinsicCalibratorFromPiece")]
        public static extern int AQS12CreateIntrinsicCalibratorFromPiece(
            IntPtr rangeMapImage,
            int planeIndex,
            IntPtr segmentor,
            IntPtr calConfig,
            out IntPtr calibrator,
            IntPtr residuals);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CreateIntrinsicCalibratorFromPieceRect")]
        public static extern int AQS12CreateIntrinsicCalibratorFromPieceRect(
            IntPtr rangeMapImage,
            int planeIndex,
            int left, int top, int right, int bottom,
            IntPtr segmentor,
            IntPtr calConfig,
            out IntPtr calibrator,
            IntPtr residuals);

        /// <summary>
        /// Both results are out structs filled by the native side, so their managed layout has to
        /// match the native layout field by field or the values come back shifted.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalculateCorrectionOfLaserPlaneInclinationWithParamsFromPiece")]
        public static extern int AQS12CalculateCorrectionOfLaserPlaneInclinationWithParamsFromPiece(
            IntPtr denseCloud,
            IntPtr segmenter,
            IntPtr calConfig,
            out AffineMatrix3D transformationLaserPlaneInclination,
            out AffineTransformationParameters trafoPara,
            IntPtr residuals);

        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalculateCorrectionOfLaserPlaneInclinationWithParamsFromPieceRect")]
        public static extern int AQS12CalculateCorrectionOfLaserPlaneInclinationWithParamsFromPieceRect(
            IntPtr denseCloud,
            int left, int top, int right, int bottom,
            IntPtr segmenter,
            IntPtr calConfig,
            out AffineMatrix3D transformationLaserPlaneInclination,
            out AffineTransformationParameters trafoPara,
            IntPtr residuals);

        /// <summary>
        /// Unlike the other calibrator bindings, this takes the reference points and top base-plane
        /// distance directly instead of a configuration handle.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalculateRigidBodyTransformationWithParamsFromPiece")]
        public static extern int AQS12CalculateRigidBodyTransformationWithParamsFromPiece(
            IntPtr denseCloud,
            IntPtr segmentor,
            [In] Point3Dd[] points,
            double topBasePlaneDistance,
            out AffineMatrix3D extrinsicTransformation,
            out AffineTransformationParameters trafoPara,
            IntPtr residuals);

        /// <summary>
        /// Same as the call above, with the rectangle inserted after the cloud handle in left, top,
        /// right, bottom order.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMAQS12CalculateRigidBodyTransformationWithParamsFromPieceRect")]
        public static extern int AQS12CalculateRigidBodyTransformationWithParamsFromPieceRect(
            IntPtr denseCloud,
            int left, int top, int right, int bottom,
            IntPtr segmentor,
            [In] Point3Dd[] points,
            double topBasePlaneDistance,
            out AffineMatrix3D extrinsicTransformation,
            out AffineTransformationParameters trafoPara,
            IntPtr residuals);
        #endregion Calibrators

        #region Math functions

        /// <summary>
        /// Both point lists are raw pointers sharing the single count pointsLength, so each buffer
        /// has to hold at least that many points.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMCalculateRigidBodyTransformationWithParams")]
        public static extern int CalculateRigidBodyTransformationWithParams(
            IntPtr referencePoints,
            IntPtr measuredPoints,
            int pointsLength,
            out AffineMatrix3D transformation,
            out AffineTransformationParameters trafoPara,
            IntPtr residuals);

        /// <summary>
        /// model and estimateEncoderStep are plain arguments here, and the bool again travels as a
        /// 4-byte BOOL.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMCalculateCorrectionOfLaserPlaneInclinationWithParams")]
        public static extern int CalculateCorrectionOfLaserPlaneInclinationWithParams(
            IntPtr referencePoints,
            IntPtr measuredPoints,
            int pointsLength,
            int model,
            bool estimateEncoderStep,
            out AffineMatrix3D transformation,
            out AffineTransformationParameters trafoPara,
            IntPtr residuals);

        /// <summary>
        /// Returns only the matrix, with no parameter struct and no residuals pointer.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMCalculateAffineTransformation")]
        public static extern int CalculateAffineTransformation(
            IntPtr referencePoints,
            IntPtr measuredPoints,
            int pointsLength,
            out AffineMatrix3D transformation);
        #endregion Math functions

        #region LineExtraction
        /// <summary>
        /// rangeMapImage and intensityImage are plain input handles, so this call hands back no new
        /// image handle; lineOut is a plain int.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMExtractLaserLineFromMonoImage")]
        public static extern int ExtractLaserLineFromMonoImage(
            IntPtr monoImage,
            LineExtractionParameters extractionParams,
            int lineOut,
            IntPtr rangeMapImage,
            IntPtr intensityImage);
        #endregion LineExtraction

        #region Calibrator Serialization
        /// <summary>
        /// CharSet.Ansi converts fileName to the system ANSI code page, so characters outside it
        /// can be lost, while the W variant below passes UTF-16 and keeps them.
        /// </summary>
        [DllImport(METRICLIB, EntryPoint = "CVMWrite3DCalibrator", CharSet = CharSet.Ansi)]
        public static extern int CVMWrite3DCalibrator(
            IntPtr calibrator,
            string fileName);

        [DllImport(METRICLIB, EntryPoint = "CVMWrite3DCalibratorW", CharSet = CharSet.Unicode)]
        public static extern int CVMWrite3DCalibratorW(
            IntPtr calibrator,
            string fileName);
        #endregion Calibrator Serialization
    }
}
