/*
 * Declares the raw P/Invoke entry points into the native CVCore3D library for point clouds,
 * calibrators, range maps and 3D transformation math. Native objects cross the boundary only as
 * IntPtr handles. The Create and Load functions return a new handle through an out parameter, and
 * the query, calculation and transform functions take such a handle as their first argument. Each
 * function returns an int from the native side and delivers its real results through out or ref
 * parameters. Structs such as Factors, Cuboid and Transformation are marshalled directly, so their
 * managed layout must match the native one.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Evtetix.Cvb
{
   /// <summary>
   /// The attribute removes the runtime's unmanaged-code permission check on each call into these
   /// functions. The class has no access modifier, so it is internal to its assembly.
   /// </summary>
   [SuppressUnmanagedCodeSecurity]
   class CVCore3DLib
   {
      /// <summary>
      /// Every DllImport below uses this library name, and the runtime resolves it when one of the
      /// functions is first called, so renaming the native binary means changing only this
      /// constant.
      /// </summary>
      public const string CVCORE3DLIB = "CVCore3D";

      /// <summary>
      /// Width and height are plain ints here, while the sparse variant below takes its size as a
      /// single Int64 point count; the new handle is written to pointCloud.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateDensePointCloud")]
      public static extern int CreateDensePointCloud(int width, int height, int flags, out IntPtr pointCloud);

      /// <summary>
      /// numPoints is 64-bit here, whereas the pointer getters report counts as UIntPtr, which is
      /// only 32 bits wide in a 32-bit process, so callers comparing the two must convert
      /// explicitly.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateSparsePointCloud")]
      public static extern int CreateSparsePointCloud(Int64 numPoints, int flags, out IntPtr pointCloud);

      /// <summary>
      /// Factors is passed by value, so the native side gets a copy of the struct and nothing it
      /// does to that copy reaches the caller; rangeMapImage is an image handle, not a point cloud
      /// handle.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateDensePointCloudFromRangeMap")]
      public static extern int CreateDensePointCloudFromRangeMap(IntPtr rangeMapImage, global::Cvb.Core3D.Factors factors, int flags, out IntPtr pointCloud);

      /// <summary>
      /// Same shape as the factors variant, but the conversion parameters come from a calibrator
      /// handle, such as one from LoadCalibrator or the Create...Calibrator functions below,
      /// instead of a by-value Factors.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateCalibratedPointCloudFromRangeMap")]
      public static extern int CreateCalibratedPointCloudFromRangeMap(IntPtr rangeMapImage, IntPtr calibrator, int flags, out IntPtr pointCloud);

      /// <summary>
      /// The W entry point and LPWStr marshalling pass fileName as a null-terminated UTF-16 string,
      /// so paths with non-ASCII characters reach the native side intact.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DLoadFileW")]
      public static extern int LoadFile([MarshalAs(UnmanagedType.LPWStr)] string fileName, int flags, out IntPtr pointCloud);

      /// <summary>
      /// Unlike LoadFile, the cloud handle is an input here and the file name comes last; the
      /// string is marshalled as UTF-16 like the other W entry points.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DWriteFileW")]
      public static extern int WriteFile(IntPtr pointCloud, int flags, [MarshalAs(UnmanagedType.LPWStr)] string fileName);

      /// <summary>
      /// Produces a calibrator handle that can be passed to CreateCalibratedPointCloudFromRangeMap
      /// and to the Calibrator Get and Set functions below.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DLoadCalibratorW")]
      public static extern int LoadCalibrator([MarshalAs(UnmanagedType.LPWStr)] string fileName, out IntPtr calibrator);

      /// <summary>
      /// Layout comes back as a raw int, so its meaning is not defined in this class; the same
      /// holds for the datatype below.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudAnalyzeLayout")]
      public static extern int PointCloudAnalyzeLayout(IntPtr pointCloud, out int layout);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetDatatype")]
      public static extern int PointCloudGetDatatype(IntPtr pointCloud, out int datatype);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetNumPoints")]
      public static extern int PointCloudGetNumPoints(IntPtr pointCloud, out Int64 numPoints);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetLatticeSize")]
      public static extern int PointCloudGetLatticeSize(IntPtr pointCloud, out int width, out int height);

      /// <summary>
      /// Returns one base pointer and one increment for each component (x, y, z and w), plus the
      /// point count. The increments arrive as IntPtr and the count as UIntPtr, both pointer-sized,
      /// so C# code needs ToInt64 or ToUInt64 on them before doing arithmetic.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointComponentsPointers")]
      public static extern int PointCloudGetPointComponentsPointers(IntPtr pointCloud, out IntPtr pXs, out IntPtr xsInc, out IntPtr pYs,
                                                                    out IntPtr ysInc, out IntPtr pZs, out IntPtr zsInc, out IntPtr pWs,
                                                                    out IntPtr wsInc, out UIntPtr numPoints);

      /// <summary>
      /// The Fs, Ds, HFs, HDs, CFs and CDs getters share one signature and differ only in entry
      /// point: each returns a raw pointer to the first point plus a count, and reading through it
      /// needs Marshal calls or unsafe code.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointFsPointer")]
      public static extern int PointCloudGetPointFsPointer(IntPtr pointCloud, out IntPtr pPoints, out UIntPtr numPoints);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointDsPointer")]
      public static extern int PointCloudGetPointDsPointer(IntPtr pointCloud, out IntPtr pPoints, out UIntPtr numPoints);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointHFsPointer")]
      public static extern int PointCloudGetPointHFsPointer(IntPtr pointCloud, out IntPtr pPoints, out UIntPtr numPoints);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointHDsPointer")]
      public static extern int PointCloudGetPointHDsPointer(IntPtr pointCloud, out IntPtr pPoints, out UIntPtr numPoints);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointCFsPointer")]
      public static extern int PointCloudGetPointCFsPointer(IntPtr pointCloud, out IntPtr pPoints, out UIntPtr numPoints);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointCDsPointer")]
      public static extern int PointCloudGetPointCDsPointer(IntPtr pointCloud, out IntPtr pPoints, out UIntPtr numPoints);

      /// <summary>
      /// Unlike the point getters, this one reports an increment and a dataType but no count, so
      /// the number of entries has to be taken from the cloud, for example via
      /// PointCloudGetNumPoints.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudGetPointsConfidencePointer")]
      public static extern int PointCloudGetPointsConfidencePointer(IntPtr pointCloud, out IntPtr pConfidences, out IntPtr increment,
         out int dataType);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateFactorsCalibrator")]
      public static extern int CreateFactorsCalibrator(global::Cvb.Core3D.Factors factors, out IntPtr calibrator);

      /// <summary>
      /// The five doubles go by value in the order fx, fy, sz, cpx, cpy. Swapping two of them still
      /// compiles and silently yields a different calibrator, so argument order must be checked
      /// against this declaration.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreatePinholeCameraCalibrator")]
      public static extern int CreatePinholeCameraCalibrator(double fx, double fy, double sz, double cpx, double cpy,
         out IntPtr calibrator);

      /// <summary>
      /// pMatrix is a raw pointer, so the caller must supply pinned or unmanaged memory that holds
      /// the matrix for the duration of the call.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateMatrixHCalibrator")]
      public static extern int CreateMatrixHCalibrator(IntPtr pMatrix, out IntPtr calibrator);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetExtrinsicMatrix")]
      public static extern int CalibratorGetExtrinsicMatrix(IntPtr calibrator, out global::Cvb.Core3D.Transformation affineTransformation);

      /// <summary>
      /// The getter above uses out, but this setter uses ref, which passes a pointer to the
      /// caller's struct, so the struct must be fully initialized before the call.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalibratorSetExtrinsicMatrix")]
      public static extern int CalibratorSetExtrinsicMatrix(IntPtr calibrator, ref global::Cvb.Core3D.Transformation affineTransformation);

      /// <summary>
      /// The ignore value goes by value as a double; CalibratorGetRangeMapIgnoreValue below reads
      /// it back through an out parameter.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalibratorSetRangeMapIgnoreValue")]
      public static extern int CalibratorSetRangeMapIgnoreValue(IntPtr calibrator, double value);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalibratorGetRangeMapIgnoreValue")]
      public static extern int CalibratorGetRangeMapIgnoreValue(IntPtr calibrator, out double value);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateBoundingBox")]
      public static extern int PointCloudCalculateBoundingBox(IntPtr pointCloud, out global::Cvb.Core3D.Cuboid boundingBox);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateCenterOfGravity")]
      public static extern int PointCloudCalculateCenterOfGravity(IntPtr pointCloud, out global::Cvb.Core3D.PointD center);

      /// <summary>
      /// covariance is a caller-owned buffer passed by value as IntPtr, so the native code writes
      /// into memory the caller allocated, and that buffer must be large enough for the matrix.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculateCovarianceMatrix")]
      public static extern int PointCloudCalculateCovarianceMatrix(IntPtr pointCloud, IntPtr covariance);

      /// <summary>
      /// AOI goes by ref, so the native side receives a pointer to the caller's struct; the fitted
      /// plane comes back through out.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DPointCloudCalculatePlaneFromCuboid")]
      public static extern int PointCloudCalculatePlaneFromCuboid(IntPtr pointCloud, ref global::Cvb.Core3D.Cuboid AOI, out global::Cvb.Core3D.Plane3D plane);

      /// <summary>
      /// The pointer and count types match the outputs of PointCloudGetPointFsPointer, so those two
      /// values can be passed here directly; the Ds variant below pairs the same way with
      /// PointCloudGetPointDsPointer.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalculatePlaneFromPointFs")]
      public static extern int CalculatePlaneFromPointFs(IntPtr pPoints, UIntPtr numPoints, out global::Cvb.Core3D.Plane3D plane);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCalculatePlaneFromPointDs")]
      public static extern int CalculatePlaneFromPointDs(IntPtr pPoints, UIntPtr numPoints, out global::Cvb.Core3D.Plane3D plane);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateDuplicatePointCloud")]
      public static extern int CreateDuplicatePointCloud(IntPtr pointCloudIn, out IntPtr pointCloudOut);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateConvertedPointCloud")]
      public static extern int CreateConvertedPointCloud(IntPtr pointCloudIn, int flags, out IntPtr pointCloudOut);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateCroppedPointCloud")]
      public static extern int CreateCroppedPointCloud(IntPtr pointCloudIn, ref global::Cvb.Core3D.Cuboid clipBox, out IntPtr pointCloudOut);

      /// <summary>
      /// mode and value pass through as int and Int64, and this signature does not fix what value
      /// means for a given mode.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateDownsampledPointCloud")]
      public static extern int CreateDownsampledPointCloud(IntPtr pointCloudIn, int mode, Int64 value, out IntPtr pointCloudOut);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateScaledPointCloud")]
      public static extern int CreateScaledPointCloud(IntPtr pointCloudIn, global::Cvb.Core3D.Factors factors, out IntPtr pointCloudOut);

      /// <summary>
      /// The managed name is overloaded: passing a ref Transformation binds to this entry point,
      /// while passing an IntPtr binds to the H entry point below.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateTransformedPointCloud")]
      public static extern int CreateTransformedPointCloud(IntPtr pointCloudIn, ref global::Cvb.Core3D.Transformation affineTransformation, out IntPtr pointCloudOut);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateTransformedPointCloudH")]
      public static extern int CreateTransformedPointCloud(IntPtr pointCloudIn, IntPtr transformation, out IntPtr pointCloudOut);

      /// <summary>
      /// pointCloudOut is an input IntPtr here, not out, so the caller passes an existing cloud to
      /// receive the result, whereas CreateScaledPointCloud returns a new handle.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DScalePointCloud")]
      public static extern int ScalePointCloud(IntPtr pointCloudIn, global::Cvb.Core3D.Factors factors, IntPtr pointCloudOut);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DTransformPointCloud")]
      public static extern int TransformPointCloud(IntPtr pointCloudIn, ref global::Cvb.Core3D.Transformation affineTransformation, IntPtr pointCloudOut);

      /// <summary>
      /// Same overloading as CreateTransformedPointCloud, where the IntPtr argument selects the H
      /// entry point.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DTransformPointCloudH")]
      public static extern int TransformPointCloud(IntPtr pointCloudIn, IntPtr transformation, IntPtr pointCloudOut);

      /// <summary>
      /// pMatrix goes by value, so the native side writes the rotation into a buffer the caller
      /// allocated beforehand; the function below goes the other way and returns the three angles
      /// through out.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DRotationMatrixFromRollPitchYaw")]
      public static extern int RotationMatrixFromRollPitchYaw(double roll, double pitch, double yaw, IntPtr pMatrix);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DRollPitchYawFromRotationMatrix")]
      public static extern int RollPitchYawFromRotationMatrix(IntPtr pMatrix, out double roll, out double pitch, out double yaw);

      /// <summary>
      /// All three pointers are caller-allocated buffers, and the product is written into pResult.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DMultiplyMatrices")]
      public static extern int MultiplyMatrices(IntPtr pMatrix1, IntPtr pMatrix2, IntPtr pResult);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DInvertMatrix")]
      public static extern int InvertMatrix(IntPtr pMatrix, IntPtr pInvertedMatrix);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DMatrixDeterminant")]
      public static extern int MatrixDeterminant(IntPtr pMatrix, out double determinant);

      /// <summary>
      /// a and b go by ref as inputs, so both must be initialized before the call; the product
      /// arrives in r.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DMultiplyTransformations")]
      public static extern int MultiplyTransformations(ref global::Cvb.Core3D.Transformation a, ref global::Cvb.Core3D.Transformation b, out global::Cvb.Core3D.Transformation r);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DInvertTransformation")]
      public static extern int InvertTransformation(ref global::Cvb.Core3D.Transformation a, out global::Cvb.Core3D.Transformation aInv);

      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DTransformationDeterminant")]
      public static extern int TransformationDeterminant(ref global::Cvb.Core3D.Transformation a, out double determinant);

      /// <summary>
      /// Range structs go by value here, unlike Cuboid and Transformation elsewhere, which go by
      /// ref; the new range map handle arrives in rangeMap.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateRangeMapFromPointCloud")]
      public static extern int CreateRangeMapFromPointCloud(IntPtr pointCloud, global::Cvb.Core3D.Range xRange, global::Cvb.Core3D.Range yRange, int targetWidth, int targetHeight, 
         double backgroundValue, out IntPtr rangeMap);

      /// <summary>
      /// Takes two range map handles and returns a third through the out parameter.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateDifferenceMap")]
      public static extern int CreateDifferenceMap(IntPtr rangeMap1, IntPtr rangeMap2, out IntPtr differenceMap);

      /// <summary>
      /// releaseCallback is marshalled to a native function pointer that the garbage collector does
      /// not track, so the managed delegate must stay referenced for as long as native code may
      /// call it. Otherwise the call lands on a collected delegate.
      /// </summary>
      [DllImport(CVCore3DLib.CVCORE3DLIB, EntryPoint = "CVC3DCreateSparsePointCloudFromPointer")]
      public static extern int CreateSparsePointCloudFromPointer(IntPtr pPlaneBasePtrs, int numPlanes, int datatype,
         Int64 numPoints, IntPtr pPlaneIncs, global::Cvb.Image.PFFINALRELEASE releaseCallback, IntPtr pPrivate,
         out IntPtr pointCloud);
   }
}
