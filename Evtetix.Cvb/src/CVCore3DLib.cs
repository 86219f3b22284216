using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Skips the per-call security stack walk on every native entry point in this class.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal class CVCore3DLib
    {
        /// <summary>
        /// Every import below resolves against this native library name.
        /// </summary>
        public const string CVCORE3DLIB = "CVCore3D";

        #region "Classic Cvb.Core3D (023) overloads"

        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateDensePointCloudFromRangeMap")]
        public static extern int CreateDensePointCloudFromRangeMap(IntPtr rangeMapImage, global::Cvb.Core3D.Factors factors, int flags, out IntPtr pointCloud);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateFactorsCalibrator")]
        public static extern int CreateFactorsCalibrator(global::Cvb.Core3D.Factors factors, out IntPtr calibrator);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetExtrinsicMatrix")]
        public static extern int CalibratorGetExtrinsicMatrix(IntPtr calibrator, out global::Cvb.Core3D.Transformation affineTransformation);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalibratorSetExtrinsicMatrix")]
        public static extern int CalibratorSetExtrinsicMatrix(IntPtr calibrator, ref global::Cvb.Core3D.Transformation affineTransformation);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateBoundingBox")]
        public static extern int PointCloudCalculateBoundingBox(IntPtr pointCloud, out global::Cvb.Core3D.Cuboid boundingBox);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateCenterOfGravity")]
        public static extern int PointCloudCalculateCenterOfGravity(IntPtr pointCloud, out global::Cvb.Core3D.PointD center);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculatePlaneFromCuboid")]
        public static extern int PointCloudCalculatePlaneFromCuboid(IntPtr pointCloud, ref global::Cvb.Core3D.Cuboid AOI, out global::Cvb.Core3D.Plane3D plane);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalculatePlaneFromPointFs")]
        public static extern int CalculatePlaneFromPointFs(IntPtr pPoints, UIntPtr numPoints, out global::Cvb.Core3D.Plane3D plane);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalculatePlaneFromPointDs")]
        public static extern int CalculatePlaneFromPointDs(IntPtr pPoints, UIntPtr numPoints, out global::Cvb.Core3D.Plane3D plane);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateCroppedPointCloud")]
        public static extern int CreateCroppedPointCloud(IntPtr pointCloudIn, ref global::Cvb.Core3D.Cuboid clipBox, out IntPtr pointCloudOut);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateScaledPointCloud")]
        public static extern int CreateScaledPointCloud(IntPtr pointCloudIn, global::Cvb.Core3D.Factors factors, out IntPtr pointCloudOut);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateTransformedPointCloud")]
        public static extern int CreateTransformedPointCloud(IntPtr pointCloudIn, ref global::Cvb.Core3D.Transformation affineTransformation, out IntPtr pointCloudOut);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DScalePointCloud")]
        public static extern int ScalePointCloud(IntPtr pointCloudIn, global::Cvb.Core3D.Factors factors, IntPtr pointCloudOut);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DTransformPointCloud")]
        public static extern int TransformPointCloud(IntPtr pointCloudIn, ref global::Cvb.Core3D.Transformation affineTransformation, IntPtr pointCloudOut);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DMultiplyTransformations")]
        public static extern int MultiplyTransformations(ref global::Cvb.Core3D.Transformation a, ref global::Cvb.Core3D.Transformation b, out global::Cvb.Core3D.Transformation r);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DInvertTransformation")]
        public static extern int InvertTransformation(ref global::Cvb.Core3D.Transformation a, out global::Cvb.Core3D.Transformation aInv);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DTransformationDeterminant")]
        public static extern int TransformationDeterminant(ref global::Cvb.Core3D.Transformation a, out double determinant);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateRangeMapFromPointCloud")]
        public static extern int CreateRangeMapFromPointCloud(IntPtr pointCloud, global::Cvb.Core3D.Range xRange, global::Cvb.Core3D.Range yRange, int targetWidth, int targetHeight, double backgroundValue, out IntPtr rangeMap);
        [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateSparsePointCloudFromPointer")]
        public static extern int CreateSparsePointCloudFromPointer(IntPtr pPlaneBasePtrs, int numPlanes, int datatype, Int64 numPoints, IntPtr pPlaneIncs, global::Cvb.Image.PFFINALRELEASE releaseCallback, IntPtr pPrivate, out IntPtr pointCloud);

        #endregion

        // point cloud functions
        /// <summary>
        /// Creates an empty dense point cloud of the specified size.
        /// </summary>
        /// <param name="width">Width in pixels (number of columns).</param>
        /// <param name="height">Height in pixels (number of rows).</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="pointCloud">Address of the point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateDensePointCloud")]
        public static extern int CreateDensePointCloud(int width, int height, int flags, out IntPtr pointCloud);

        /// <summary>
        /// Creates an empty sparse point cloud of the specified size.
        /// </summary>
        /// <param name="numPoints">Number of points.</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="pointCloud">Address of the point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateSparsePointCloud")]
        public static extern int CreateSparsePointCloud(Int64 numPoints, int flags, out IntPtr pointCloud);

        /// <summary>
        /// Creates a dense point cloud from a range map.
        /// The point cloud is created using the upper-left corner of the specified ROI in the range map as
        /// origin (0.0, 0.0, 0.0). The upper-left corner of the specified ROI in the range map will have
        /// the center of its upper-left pixel as its upper-left corner.
        /// </summary>
        /// <param name="rangeMapImage">A handle to the range map.</param>
        /// <param name="factors">Scaling factors for resulting point coordinates.</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="pointCloud">Address of the point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateDensePointCloudFromRangeMap")]
        public static extern int CreateDensePointCloudFromRangeMap(
            IntPtr rangeMapImage,
            Factors3D factors,
            int flags,
            out IntPtr pointCloud
        );

        /// <summary>
        /// Creates a dense point cloud from a range map (acquired by a 3D Camera line scanner).
        /// </summary>
        /// <param name="rangeMapImage">A handle to the range map.</param>
        /// <param name="calibrator">A handle to a valid calibrator.</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="pointCloud">Address of the point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateCalibratedPointCloudFromRangeMap")]
        public static extern int CreateCalibratedPointCloudFromRangeMap(
            IntPtr rangeMapImage,
            IntPtr calibrator,
            int flags,
            out IntPtr pointCloud
        );

        /// <summary>
        /// Creates a dense point cloud from a range map (acquired by a 3D Camera line scanner).
        /// with column specific sensor settings.
        /// </summary>
        /// <param name="rangeMapImage">A handle to the range map.</param>
        /// <param name="calibrator">A handle to a valid calibrator.</param>
        /// <param name="sensorSettings">Best-guess settings of the sensor</param>
        /// <param name="encoderStep">Encoder increment of the sensor</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="pointCloud">Address of the point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateCalibratedPointCloudFromRangeMapWithSettings")]
        public static extern int CreateCalibratedPointCloudFromRangeMapWithSettings(
            IntPtr rangeMapImage,
            IntPtr calibrator,
            in SensorSettings sensorSettings,
            Double encoderStep,
            int flags,
            out IntPtr pointCloud
        );

        /// <summary>
        /// Creates a point cloud from a file using wchar_t characters.
        /// </summary>
        /// <param name="fileName">Name of the file to read.</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="pointCloud">Address of the point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DLoadFileW", CharSet = CharSet.Unicode)]
        public static extern int LoadFileW(
            [MarshalAs(UnmanagedType.LPWStr)]string fileName,
            int flags,
            out IntPtr pointCloud
        );

        /// <summary>
        /// Creates a point cloud from a file using char characters.
        /// </summary>
        /// <param name="fileName">Name of the file to read.</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="pointCloud">Address of the point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DLoadFile", CharSet = CharSet.Ansi)]
        public static extern int LoadFile(
            [MarshalAs(UnmanagedType.LPStr)]string fileName,
            int flags,
            out IntPtr pointCloud
        );

        /// <summary>
        /// Writes a point cloud to a file.
        /// </summary>
        /// <param name="pointCloud">A handle to the source.</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="fileName">Name of the file to write to</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DWriteFileW", CharSet = CharSet.Unicode)]
        public static extern int WriteFileW(
            IntPtr pointCloud,
            int flags,
            [MarshalAs(UnmanagedType.LPWStr)]string fileName
        );

        /// <summary>
        /// Writes a point cloud to a file.
        /// </summary>
        /// <param name="pointCloud">A handle to the source.</param>
        /// <param name="flags">Reserved for feature extensions. Pass zero.</param>
        /// <param name="fileName">Name of the file to write to</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DWriteFile", CharSet = CharSet.Ansi)]
        public static extern int WriteFile(
            IntPtr pointCloud,
            int flags,
            [MarshalAs(UnmanagedType.LPStr)] string fileName
        );

        /// <summary>
        /// Wide-character variant of LoadCalibrator, for paths that need Unicode.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DLoadCalibratorW", CharSet = CharSet.Unicode)]
        public static extern int LoadCalibratorW(
            [MarshalAs(UnmanagedType.LPWStr)]string fileName,
            out IntPtr calibrator
        );

        /// <summary>
        /// The path is marshalled as a narrow string, so characters outside the ANSI code page
        /// cannot be passed this way; LoadCalibratorW takes the same path in wide characters.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DLoadCalibrator", CharSet = CharSet.Ansi)]
        public static extern int LoadCalibrator(
            [MarshalAs(UnmanagedType.LPStr)]string fileName,
            out IntPtr calibrator
        );

        /// <summary>
        /// Reports the layout as a raw int that the caller has to interpret.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudAnalyzeLayout")]
        public static extern int PointCloudAnalyzeLayout(
            IntPtr pointCloud,
            out int layout
        );

        /// <summary>
        /// The datatype comes back as a raw int.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetDatatype")]
        public static extern int PointCloudGetDatatype(
            IntPtr pointCloud,
            out int datatype
        );

        /// <summary>
        /// Point count as a 64-bit value; the pointer getters below report it as a native-sized
        /// unsigned value instead.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetNumPoints")]
        public static extern int PointCloudGetNumPoints(
            IntPtr pointCloud,
            out Int64 numPoints
        );

        /// <summary>
        /// Lattice width and height are reported as two separate ints.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetLatticeSize")]
        public static extern int PointCloudGetLatticeSize(
            IntPtr pointCloud,
            out int width,
            out int height
        );

        /// <summary>
        /// Each component plane comes with its own byte increment, so the planes need not be packed
        /// next to each other and must be walked using those increments.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointComponentsPointers")]
        public static extern int PointCloudGetPointComponentsPointers(
            IntPtr pointCloud,
            out IntPtr pXs,
            out IntPtr xsInc,
            out IntPtr pYs,
            out IntPtr ysInc,
            out IntPtr pZs,
            out IntPtr zsInc,
            out IntPtr pWs,
            // If the pointcloud doesn't include the Ws plane, the pointer will be nullptr and the increment 0.
            out IntPtr wsInc,
            out UIntPtr numPoints
        );

        /// <summary>
        /// Returns a pointer to the point array together with its count; the memory belongs to the
        /// point cloud.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointFsPointer")]
        public static extern int PointCloudGetPointFsPointer(
            IntPtr pointCloud,
           out IntPtr pPoints, out UIntPtr numPoints
        );

        /// <summary>
        /// Same contract as the Fs getter, returning the Ds point array.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointDsPointer")]
        public static extern int PointCloudGetPointDsPointer(
            IntPtr pointCloud,
           out IntPtr pPoints, out UIntPtr numPoints
        );

        /// <summary>
        /// Same contract, returning the HFs point array.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointHFsPointer")]
        public static extern int PointCloudGetPointHFsPointer(
            IntPtr pointCloud,
           out IntPtr pPoints, out UIntPtr numPoints
        );

        /// <summary>
        /// Same contract, returning the HDs point array.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointHDsPointer")]
        public static extern int PointCloudGetPointHDsPointer(
            IntPtr pointCloud,
           out IntPtr pPoints, out UIntPtr numPoints
        );


        /// <summary>
        /// Same contract, returning the CFs point array.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointCFsPointer")]
        public static extern int PointCloudGetPointCFsPointer(
            IntPtr pointCloud,
           out IntPtr pPoints, out UIntPtr numPoints
        );

        /// <summary>
        /// Same contract, returning the CDs point array.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointCDsPointer")]
        public static extern int PointCloudGetPointCDsPointer(
            IntPtr pointCloud,
           out IntPtr pPoints, out UIntPtr numPoints
        );

        /// <summary>
        /// Confidence values have their own byte increment and their own data type, separate from
        /// the coordinate planes.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointsConfidencePointer")]
        public static extern int PointCloudGetPointsConfidencePointer(
            IntPtr pointCloud,
           out IntPtr pConfidences,
           out IntPtr increment,
           out int dataType
        );

        /// <summary>
        /// Factors3D is passed by value.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateFactorsCalibrator")]
        public static extern int CreateFactorsCalibrator(
            Factors3D factors,
            out IntPtr calibrator
        );

        /// <summary>
        /// The five camera parameters are passed as plain doubles in this order.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreatePinholeCameraCalibrator")]
        public static extern int CreatePinholeCameraCalibrator(
            double fx,
            double fy,
            double sz,
            double cpx,
            double cpy,
            out IntPtr calibrator
        );

        /// <summary>
        /// The matrix is passed as a raw pointer, so the caller owns the memory behind it and keeps
        /// it alive for the call.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateMatrixHCalibrator")]
        public static extern int CreateMatrixHCalibrator(
            IntPtr m,
            out IntPtr calibrator
        );

        /// <summary>
        /// The native side fills in the matrix.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetCorrectionOfLaserPlaneInclination")]
        public static extern int CalibratorGetCorrectionOfLaserPlaneInclination(
            IntPtr calibrator,
            out AffineMatrix3D intrinsicAffineMatrix
        );

        /// <summary>
        /// The matrix is passed by value here.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorSetCorrectionOfLaserPlaneInclination")]
        public static extern int CalibratorSetCorrectionOfLaserPlaneInclination(
            IntPtr calibrator,
            AffineMatrix3D intrinsicAffineMatrix
        );

        /// <summary>
        /// Returns the matrix and its transformation parameters together as a pair.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetCorrectionOfLaserPlaneInclinationParameters")]
        public static extern int CalibratorGetCorrectionOfLaserPlaneInclinationParameters(
            IntPtr calibrator,
            out AffineMatrix3D intrinsicAffineMatrix,
            out AffineTransformationParameters TransformationParameters
        );

        /// <summary>
        /// Writes the matrix and the parameters together.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorSetCorrectionOfLaserPlaneInclinationParameters")]
        public static extern int CalibratorSetCorrectionOfLaserPlaneInclinationParameters(
            IntPtr calibrator,
            AffineMatrix3D intrinsicAffineMatrix,
            AffineTransformationParameters TransformationParameters
        );

        /// <summary>
        /// The native side fills in the extrinsic matrix.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetExtrinsicMatrix")]
        public static extern int CalibratorGetExtrinsicMatrix(
            IntPtr calibrator,
            out AffineMatrix3D affineTransformation
        );

        /// <summary>
        /// The matrix is passed by ref, whereas the inclination setter above passes its matrix by
        /// value.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorSetExtrinsicMatrix")]
        public static extern int CalibratorSetExtrinsicMatrix(
            IntPtr calibrator,
            ref AffineMatrix3D affineTransformation
        );

        /// <summary>
        /// Range map values equal to this value are handled as the ignore value by the calibrator.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorSetRangeMapIgnoreValue")]
        public static extern int CalibratorSetRangeMapIgnoreValue(
            IntPtr calibrator,
            double value
        );

        /// <summary>
        /// Reads back the ignore value set above.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetRangeMapIgnoreValue")]
        public static extern int CalibratorGetRangeMapIgnoreValue(
            IntPtr calibrator,
            out double value
        );

        /// <summary>
        /// Returns the sensor settings together with the encoder step.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetSettings")]
        public static extern int CalibratorGetSettings(
            IntPtr calibrator,
            out SensorSettings sensorSettings,
            out double encoderStep
        );


        // point cloud geometric properties
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateBoundingBox")]
        public static extern int PointCloudCalculateBoundingBox(
            IntPtr pointCloud,
            out Cuboid boundingBox
        );

        /// <summary>
        /// The centre comes back in double precision.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateCenterOfGravity")]
        public static extern int PointCloudCalculateCenterOfGravity(
            IntPtr pointCloud,
            out Point3Dd center
        );

        /// <summary>
        /// The covariance output is a caller-supplied buffer passed by pointer, not an out struct.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateCovarianceMatrix")]
        public static extern int PointCloudCalculateCovarianceMatrix(
            IntPtr pointCloud,
            IntPtr covariance
        );

        /// <summary>
        /// The AOI is passed by ref, and the fitted plane comes back through the out parameter.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculatePlaneFromCuboid")]
        public static extern int PointCloudCalculatePlaneFromCuboid(
            IntPtr pointCloud,
            ref Cuboid AOI,
            out Geometry3D.Plane plane
        );

        /// <summary>
        /// Fits a plane to a raw point array; the caller keeps the array alive for the call.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalculatePlaneFromPointFs")]
        public static extern int CalculatePlaneFromPointFs(
            IntPtr pPoints,
           UIntPtr numPoints,
           out Geometry3D.Plane plane
        );

        /// <summary>
        /// Double-precision variant of CalculatePlaneFromPointFs.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCalculatePlaneFromPointDs")]
        public static extern int CalculatePlaneFromPointDs(
            IntPtr pPoints,
           UIntPtr numPoints,
           out Geometry3D.Plane plane
        );

        /// <summary>
        /// The returned handle is a new cloud, separate from the input handle.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateDuplicatePointCloud")]
        public static extern int CreateDuplicatePointCloud(
            IntPtr pointCloudIn,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// The flags choose the conversion.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateConvertedPointCloud")]
        public static extern int CreateConvertedPointCloud(
            IntPtr pointCloudIn,
            int flags,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// Output is a new handle.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateShrinkedDensePointCloud")]
        public static extern int CreateShrinkedDensePointCloud(
            IntPtr pointCloudIn,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// The clip box is passed by ref, and the output is a new cloud.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateCroppedPointCloud")]
        public static extern int CreateCroppedPointCloud(
            IntPtr pointCloudIn,
            ref Cuboid clipBox,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// Theta and phi add a viewing angle to the cuboid crop.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateFrustumCroppedPointCloud")]
        public static extern int CreateFrustumCroppedPointCloud(
            IntPtr pointCloudIn,
            ref Cuboid clipBox,
            double theta,
            double phi,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// cropRange is an int flag; plane and range are passed as read-only references.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreatePlaneCroppedPointCloud")]
        public static extern int CVC3DCreatePlaneCroppedPointCloud(
            IntPtr pointCloudIn,
            in Geometry3D.Plane plane,
            in Range range,
            int cropRange,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// Takes a dense input and returns a new sparse cloud.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateSparseFromDensePointCloud")]
        public static extern int CreateSparseFromDensePointCloud(
            IntPtr densePointCloudIn,
            out IntPtr spacePointCloudOut
        );

        /// <summary>
        /// The mode decides how value is interpreted.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateDownsampledPointCloud")]
        public static extern int CreateDownsampledPointCloud(
            IntPtr pointCloudIn,
            int mode,
            long value,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// Create variant: the native side allocates the output cloud, unlike ScalePointCloud.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateScaledPointCloud")]
        public static extern int CreateScaledPointCloud(
            IntPtr pointCloudIn,
            Factors3D factors,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// Overload taking an affine matrix; the H entry point below takes a matrix pointer
        /// instead.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateTransformedPointCloud")]
        public static extern int CreateTransformedPointCloud(
            IntPtr pointCloudIn,
            ref AffineMatrix3D affineTransformation,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// Overload of the same name, bound to the H entry point and taking a matrix pointer.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateTransformedPointCloudH")]
        public static extern int CreateTransformedPointCloud(
            IntPtr pointCloudIn,
            IntPtr transformation,
            out IntPtr pointCloudOut
        );

        /// <summary>
        /// The output cloud already exists and is written in place rather than returned.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DScalePointCloud")]
        public static extern int ScalePointCloud(
            IntPtr pointCloudIn,
            Factors3D factors,
            IntPtr pointCloudOut
        );

        /// <summary>
        /// The output is an existing cloud passed by handle.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DTransformPointCloud")]
        public static extern int TransformPointCloud(
            IntPtr pointCloudIn,
            ref AffineMatrix3D affineTransformation,
            IntPtr pointCloudOut
        );

        /// <summary>
        /// Matrix-pointer overload of TransformPointCloud.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DTransformPointCloudH")]
        public static extern int TransformPointCloud(
            IntPtr pointCloudIn,
            IntPtr transformation,
            IntPtr pointCloudOut
        );

        // global point cloud operations and calculation
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRotationMatrixFromRotationAngles")]
        public static extern int RotationMatrixFromRotationAngles(
            double alpha,
            double beta,
            double gamma,
            IntPtr r
        );

        /// <summary>
        /// The output matrix m is a caller-supplied buffer.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DMatrixFromRotationAnglesScale")]
        public static extern int MatrixFromRotationAnglesScale(
            Double alpha,
            Double beta,
            Double gamma,
            Factors3D scale,
            IntPtr m
        );

        /// <summary>
        /// Returns the three angles from a rotation matrix passed by pointer.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRotationAnglesFromRotationMatrix")]
        public static extern int RotationAnglesFromRotationMatrix(
            IntPtr r,
            out Double alpha,
            out Double beta,
            out Double gamma
        );

        /// <summary>
        /// Splits the matrix into its three angles and a scale.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRotationAnglesScaleFromMatrix")]
        public static extern int RotationAnglesScaleFromMatrix(
            IntPtr m,
            out Double alpha,
            out Double beta,
            out Double gamma,
            out Factors3D scale
        );

        /// <summary>
        /// Like RotationAnglesScaleFromMatrix, but also returns how precise the approximation was.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRotationAnglesScaleFromMatrixApproximation")]
        public static extern int RotationAnglesScaleFromMatrixApproximation(
            IntPtr m,
            out Double alpha,
            out Double beta,
            out Double gamma,
            out Factors3D scale,
            out Double precision
        );

        /// <summary>
        /// The result is written into the caller-supplied buffer r.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRotationMatrixFromRollPitchYaw")]
        public static extern int RotationMatrixFromRollPitchYaw(
            Double roll,
            Double pitch,
            Double yaw,
            IntPtr r
        );

        /// <summary>
        /// Returns roll, pitch and yaw from the matrix.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRollPitchYawFromRotationMatrix")]
        public static extern int RollPitchYawFromRotationMatrix(
            IntPtr m,
            out Double roll,
            out Double pitch,
            out Double yaw
        );

        /// <summary>
        /// The result goes into a separate buffer r.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DMultiplyMatrices")]
        public static extern int MultiplyMatrices(
            IntPtr a,
            IntPtr b,
            IntPtr r
        );

        /// <summary>
        /// The inverse goes into the buffer aInv.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DInvertMatrix")]
        public static extern int InvertMatrix(
            IntPtr a,
            IntPtr aInv
        );

        /// <summary>
        /// Returns the determinant of the matrix passed by pointer.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DMatrixDeterminant")]
        public static extern int MatrixDeterminant(
            IntPtr a,
            out Double determinant
        );

        /// <summary>
        /// Affine struct variant of MultiplyMatrices.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DMultiplyTransformations")]
        public static extern int MultiplyTransformations(
            ref AffineMatrix3D a,
            ref AffineMatrix3D b,
            out AffineMatrix3D r
        );

        /// <summary>
        /// Inverse of an affine transformation.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DInvertTransformation")]
        public static extern int InvertTransformation(
            ref AffineMatrix3D a,
            out AffineMatrix3D aInv
        );

        /// <summary>
        /// Determinant of an affine transformation.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DTransformationDeterminant")]
        public static extern int TransformationDeterminant(
            ref AffineMatrix3D a,
            out Double determinant
        );

        /// <summary>
        /// Returns the transform that maps the given plane onto the XY plane.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DAlignToXYPlane")]
        public static extern int AlignToXYPlane(
            ref Geometry3D.Plane plane,
            out AffineMatrix3D trafo
        );

        /// <summary>
        /// Points are sampled into a grid of targetWidth by targetHeight over the two ranges; cells
        /// that get no point take backgroundValue.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateRangeMapFromPointCloud")]
        public static extern int CreateRangeMapFromPointCloud(
            IntPtr pointCloud,
            Range xRange,
            Range yRange,
            int targetWidth,
            int targetHeight,
            double backgroundValue,
            out IntPtr rangeMap
        );

        /// <summary>
        /// Returns a new map built from the two input range maps.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateDifferenceMap")]
        public static extern int CreateDifferenceMap(
            IntPtr rangeMap1,
            IntPtr rangeMap2,
            out IntPtr differenceMap
        );

        // transfer functions

        /// <summary>
        /// Creates a sparse point cloud from one or more planes of raw data.
        /// </summary>
        /// <param name="pPlaneBasePtrs">Address of an array of pointers to metric space coordinate components.</param>
        /// <param name="numPlanes">Count of planes. Valid values are 1, 3, 4, and 6.</param>
        /// <param name="datatype">The datatype of coordinates in memory.</param>
        /// <param name="numPoints">The count of points represented by each component plane.</param>
        /// <param name="pPlaneIncs">Address of an array of byte-wise memory address increments between consecutive elements.</param>
        /// <param name="releaseCallback">Address of memory release callback function.</param>
        /// <param name="pPrivate">Value to return to release callback function.</param>
        /// <param name="pointCloud">Address of a pointer to the created point cloud.</param>
        /// <returns> return value == 0 (or CVC_RetValueSuccess)
        /// The function finished successfully.
        /// return value == 1 (or CVC_RetValueWriteProtect)
        /// A data request could not be fulfilled because the destination buffer was not usable as requested, but a more usable alternative exists.
        /// The returned buffer pointer contains a valid, but not preferred buffer.
        /// return value &lt; 0
        /// A parameter is invalid, or not enough memory or any other system resource is available.
        /// return value &lt; 0 (or CVC_RetValueSystemError)
        /// Internal program error.
        /// </returns>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateSparsePointCloudFromPointer")]
        public static extern int CreateSparsePointCloudFromPointer(
            IntPtr
            pPlaneBasePtrs,
            // Doesn't need to be constructed from the return value of PointCloudGetPlanePointers(),
            // but can be constructed from any data living in memory with (byte wise) window size in the range of (1/4/5/6)*Float64 to (1/4/5/6)*Float64 and a fixed byte incrementation between the data.
            // This memory must live as long as 'pointCloud' will be allocated, or until it calls the ReleaseCallback when not NULL.
            // If the pointers point to a memory buffer allocated with 'CVCCoreLib::AllocMem'/'CVCCoreLib::realloc'/'CVCCoreLib::malloc' or another CVC method it is recommended to supply a 'releaseCallback' and 'pPrivate' from the ReleasePointCloudMemory() method however it would of course be possible to construct a 'CVC3D::PointCloud' from any other memory as long the source memory layout is supported by CVC.
            int numPlanes,
            int datatype,
            // MAKELONG('dataType', 'vectorType'), wherein"dataType" is as specified in flags of CVCImageReserveEx() and "vectorType" is as specified in "cvc3d.h"
            Int64 numPoints,
            
            IntPtr pPlaneIncs,
            // the array must contain the amount of "planes" elements. The value of each element contains the increment
            // from one point to its neighbor in the respective plain (in Byte).

            FinalReleaseCallback releaseCallback,
            // Address of a callback function called when the control object is finally destroyed. The address must not be a stack address! The address can be NULL.

            IntPtr pPrivate,
            // An arbitrary value passed to the callback function when it is invoked.

            out IntPtr pointCloud
        );
        
        /// <summary>
        /// The table is returned as a pointer together with its polygon count.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPolygonTable")]
        public static extern int GetPointCloudPolygonTable(
            IntPtr pointCloud,
            out UIntPtr polygonTable,
            out long numPolygons
        );
        
        /// <summary>
        /// Writes into an existing dense cloud, using tempBuffer as working memory.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRasterMeshToDensePointCloud")]
        public static extern int RasterMeshToDensePointCloud(
            IntPtr mesh,
            IntPtr cameraRotation,
            ref Point3Dd cameraTranslation,
            IntPtr tempBuffer,
            IntPtr denseCloud
        );

        /// <summary>
        /// Allocating variant; the increments set the raster resolution.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DCreateRasterMeshToDensePointCloud")]
        public static extern int CreateRasterMeshToDensePointCloud(
            IntPtr mesh,
            IntPtr cameraRotation,
            ref Point3Dd cameraTranslation,
            double xResIncrement,
            double yResIncrement,
            IntPtr tempBuffer,
            out IntPtr denseCloud
        );
        
        /// <summary>
        /// Query the size first, then call PointCloudToMemory with a buffer of at least that size.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudToMemorySize")]
        public static extern int PointCloudToMemorySize(IntPtr pointCloud, int flags, FileFormat fileFormat, out UIntPtr size);
        /// <summary>
        /// The buffer and size should come from the PointCloudToMemorySize query above.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DPointCloudToMemory")]
        public static extern int PointCloudToMemory(IntPtr pointCloud, int flags, FileFormat fileFormat, IntPtr memory, UIntPtr size);
        /// <summary>
        /// Parses a memory buffer into a new point cloud.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DMemoryToPointCloud")]
        public static extern int MemoryToPointCloud(IntPtr memory, UIntPtr size, int flags, FileFormat fileFormat, out IntPtr pointCloud);

        /// <summary>
        /// The calibrator type comes back as a raw int.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DGetCalibratorType")]
        public static extern int GetCalibratorType(IntPtr calibrator, out int type);

        /// <summary>
        /// Also reports how many points were dropped during the conversion.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DConvertSparseToDensePointCloudAutomatic")]
        public static extern int ConvertSparseToDensePointCloudAutomatic(IntPtr sparsePointCloudIn, out IntPtr densePointCloudOut, out UIntPtr droppedPoints);

        /// <summary>
        /// The range map is modified in place according to the options.
        /// </summary>
        [DllImport(CVCORE3DLIB, EntryPoint = "CVC3DRangeMapFillGaps")]
        public static extern int RangeMapFillGaps(IntPtr options, IntPtr rangeMap);
    }
}
