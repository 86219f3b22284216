/*
 * Exposes a native 3D point cloud library as static methods that turn raw pointers and integer
 * status codes into typed handles and managed arrays. Most creators come in pairs: the variant
 * with a Core.COMPOSITE, CALIBRATOR or Image.IMG out parameter calls CVCore3DLib and wraps the
 * returned pointer. The Shared variant either calls that overload and rewraps its handle, or wraps
 * the native pointer itself. A negative return value means failure; it is passed back unchanged
 * and the out handle is null. Managed matrices and point arrays are pinned with fixed only while
 * the native call runs.
 */
using System;
using Evtetix.Cvb;

namespace Cvb
{
  public static partial class Core3D
  {
    #region Point Cloud

    #region Point Cloud creation initialization

    /// <summary>
    /// Uses PointCloudFlags.DTFloat, whose value 0 also equals XYZ, so the cloud gets the zero
    /// default of both flag groups.
    /// </summary>
    public static int CreateDensePointCloud(int width, int height, out SharedComposite pointCloud)
    {
      return CreateDensePointCloud(width, height, PointCloudFlags.DTFloat, out pointCloud);
    }

    /// <summary>
    /// Delegates to the Core.COMPOSITE overload and rewraps its handle in a SharedComposite; on a
    /// negative status the intermediate handle is never wrapped and pointCloud is null.
    /// </summary>
    public static int CreateDensePointCloud(int width, int height, PointCloudFlags flags, out SharedComposite pointCloud)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateDensePointCloud(width, height, flags, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new SharedComposite(compositeHandle, false);
      return returnValue;
    }

    public static int CreateDensePointCloud(int width, int height, out Core.COMPOSITE pointCloud)
    {
      return CreateDensePointCloud(width, height, PointCloudFlags.DTFloat, out pointCloud);
    }

    /// <summary>
    /// Width and height reach the native call without managed checks, so any size validation and
    /// its error code come from the library. The flags enum is cast to int, and only a non-negative
    /// status turns the returned pointer into a Core.COMPOSITE.
    /// </summary>
    public static int CreateDensePointCloud(int width, int height, PointCloudFlags flags, out Core.COMPOSITE pointCloud)
    {
      IntPtr pCloud = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateDensePointCloud(width, height, (int)flags, out pCloud);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new Core.COMPOSITE(pCloud);
      return returnValue;
    }


    /// <summary>
    /// The point count is a long and is forwarded as is; the default data type is DTFloat (0).
    /// </summary>
    public static int CreateSparsePointCloud(long numPoints, out SharedComposite pointCloud)
    {
      return CreateSparsePointCloud(numPoints, PointCloudFlags.DTFloat, out pointCloud);
    }

    public static int CreateSparsePointCloud(long numPoints, PointCloudFlags flags, out SharedComposite pointCloud)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateSparsePointCloud(numPoints, flags, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new SharedComposite(compositeHandle, false);
      return returnValue;
    }

    public static int CreateSparsePointCloud(long numPoints, out Core.COMPOSITE pointCloud)
    {
      return CreateSparsePointCloud(numPoints, PointCloudFlags.DTFloat, out pointCloud);
    }

    /// <summary>
    /// Same pattern as the dense base overload: a status below zero leaves pointCloud null,
    /// otherwise the native pointer becomes a Core.COMPOSITE.
    /// </summary>
    public static int CreateSparsePointCloud(long numPoints, PointCloudFlags flags, out Core.COMPOSITE pointCloud)
    {
      IntPtr pCloud = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateSparsePointCloud(numPoints, (int)flags, out pCloud);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new Core.COMPOSITE(pCloud);
      return returnValue;
    }

    /// <summary>
    /// Factors are passed by value together with the range map; DTFloat is again the default.
    /// </summary>
    public static int CreateDensePointCloudFromRangeMap(Image.IMG rangeMap, Factors factors, out SharedComposite pointCloud)
    {
      return CreateDensePointCloudFromRangeMap(rangeMap, factors, PointCloudFlags.DTFloat, out pointCloud);
    }

    public static int CreateDensePointCloudFromRangeMap(Image.IMG rangeMap, Factors factors, PointCloudFlags flags, out SharedComposite pointCloud)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateDensePointCloudFromRangeMap(rangeMap, factors, flags, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new SharedComposite(compositeHandle, false);
      return returnValue;
    }

    public static int CreateDensePointCloudFromRangeMap(Image.IMG rangeMap, Factors factors, out Core.COMPOSITE pointCloud)
    {
      return CreateDensePointCloudFromRangeMap(rangeMap, factors, PointCloudFlags.DTFloat, out pointCloud);
    }

    /// <summary>
    /// The range map goes to the native call through the explicit IntPtr conversion of Image.IMG,
    /// and factors travels as a struct by value.
    /// </summary>
    public static int CreateDensePointCloudFromRangeMap(Image.IMG rangeMap, Factors factors, PointCloudFlags flags, out Core.COMPOSITE pointCloud)
    {
      IntPtr pCloud = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateDensePointCloudFromRangeMap((IntPtr)rangeMap, factors, (int)flags, out pCloud);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new Core.COMPOSITE(pCloud);
      return returnValue;
    }

    /// <summary>
    /// Like the Factors variant, but the range map is converted through a CALIBRATOR, which can
    /// come from LoadCalibrator or one of the Create...Calibrator methods further down.
    /// </summary>
    public static int CreateCalibratedPointCloudFromRangeMap(Image.IMG rangeMap, CALIBRATOR calibrator, out SharedComposite pointCloud)
    {
      return CreateCalibratedPointCloudFromRangeMap(rangeMap, calibrator, PointCloudFlags.DTFloat, out pointCloud);
    }

    public static int CreateCalibratedPointCloudFromRangeMap(Image.IMG rangeMap, CALIBRATOR calibrator, PointCloudFlags flags, out SharedComposite pointCloud)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateCalibratedPointCloudFromRangeMap(rangeMap, calibrator, flags, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new SharedComposite(compositeHandle, false);
      return returnValue;
    }

    public static int CreateCalibratedPointCloudFromRangeMap(Image.IMG rangeMap, CALIBRATOR calibrator, out Core.COMPOSITE pointCloud)
    {
      return CreateCalibratedPointCloudFromRangeMap(rangeMap, calibrator, PointCloudFlags.DTFloat, out pointCloud);
    }

    public static int CreateCalibratedPointCloudFromRangeMap(Image.IMG rangeMap, CALIBRATOR calibrator, PointCloudFlags flags, out Core.COMPOSITE pointCloud)
    {
      IntPtr pCloud = IntPtr.Zero;
      // Both the range map and the calibrator are handed over as raw IntPtr handles; the flags
      // select the data type and format of the new cloud.
      int returnValue = CVCore3DLib.CreateCalibratedPointCloudFromRangeMap((IntPtr)rangeMap, (IntPtr)calibrator, (int)flags, out pCloud);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new Core.COMPOSITE(pCloud);
      return returnValue;
    }

    /// <summary>
    /// The file name string goes to the native call unchanged; the flags choose data type and point
    /// format of the loaded cloud, defaulting to DTFloat.
    /// </summary>
    public static int LoadFile(string fileName, out SharedComposite pointCloud)
    {
      return LoadFile(fileName, PointCloudFlags.DTFloat, out pointCloud);
    }
    
    public static int LoadFile(string fileName, PointCloudFlags flags, out SharedComposite pointCloud)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = LoadFile(fileName, flags, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new SharedComposite(compositeHandle, false);
      return returnValue;
    }

    public static int LoadFile(string fileName, out Core.COMPOSITE pointCloud)
    {
      return LoadFile(fileName, PointCloudFlags.DTFloat, out pointCloud);
    }
    
    public static int LoadFile(string fileName, PointCloudFlags flags, out Core.COMPOSITE pointCloud)
    {
      IntPtr pCloud = IntPtr.Zero;
      int returnValue = CVCore3DLib.LoadFile(fileName, (int)flags, out pCloud);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new Core.COMPOSITE(pCloud);
      return returnValue;
    }

    /// <summary>
    /// Writes the composite through its raw handle and returns the native status as is; unlike the
    /// loaders it takes no flags.
    /// </summary>
    public static int WriteFile(Core.COMPOSITE pointCloud, string fileName)
    {
      return CVCore3DLib.WriteFile((IntPtr)pointCloud, 0, fileName);
    }

    /// <summary>
    /// Delegates to the CALIBRATOR overload and only wraps the handle in a SharedCalibrator when
    /// the status is non-negative.
    /// </summary>
    public static int LoadCalibrator(string fileName, out SharedCalibrator calibrator)
    {
      CALIBRATOR calibratorHandle;
      int returnValue = LoadCalibrator(fileName, out calibratorHandle);
      if (returnValue < 0)
      {
        calibrator = null;
        return returnValue;
      }
      calibrator = new SharedCalibrator(calibratorHandle);
      return returnValue;
    }

    /// <summary>
    /// A negative status leaves calibrator null; otherwise the native pointer becomes a CALIBRATOR.
    /// </summary>
    public static int LoadCalibrator(string fileName, out CALIBRATOR calibrator)
    {
      IntPtr pCalibrator;
      int returnValue = CVCore3DLib.LoadCalibrator(fileName, out pCalibrator);
      if (returnValue < 0)
      {
        calibrator = null;
        return returnValue;
      }

      calibrator = new CALIBRATOR(pCalibrator);
      return returnValue;
    }

    /// <summary>
    /// Bit flags that are ORed together. The data type uses bit 0 (DTFloat 0, DTDouble 1), the
    /// point format uses 0x20 and 0x40 (XYZ 0, XYZW, XYZConfidence), and WithConfidence and
    /// NoExtrinsic sit in bits of their own. Because the defaults are zero, DTDouble | XYZW gives
    /// 0x21 while DTFloat | XYZ gives 0.
    /// </summary>
    [Flags]
    public enum PointCloudFlags
    {
      DTFloat = 0,
      DTDouble = 0x00000001,

      XYZ = 0,
      XYZW = 0x00000020,
      XYZConfidence = 0x00000040,

      WithConfidence = 0x00001000,

      NoExtrinsic = 0x01000000,
    }

    #endregion

    #region Point Cloud buffer layout

    /// <summary>
    /// The native call reports the layout as an int, which is cast straight to PointCloudLayout. On
    /// failure layout is set to Invalid (0), so a caller that ignores the status still sees no
    /// usable layout.
    /// </summary>
    public static int PointCloudAnalyzeLayout(Core.COMPOSITE pointCloud, out PointCloudLayout layout)
    {
      int layoutCopy = 0;
      int returnValue = CVCore3DLib.PointCloudAnalyzeLayout((IntPtr)pointCloud, out layoutCopy);
      if (returnValue < 0)
      {
        layout = PointCloudLayout.Invalid;
        return returnValue;
      }
      layout = (PointCloudLayout)layoutCopy;
      return returnValue;
    }

    /// <summary>
    /// Values are numbered from Invalid = 0 upward (Linear 1, SeparatePlanar 2, Planar 3,
    /// Interleaved 4); the cast in PointCloudAnalyzeLayout maps a native 3 onto Planar.
    /// </summary>
    public enum PointCloudLayout
    {
      Invalid = 0,
      Linear,
      SeparatePlanar,
      Planar,
      Interleaved,
    }

    #endregion

    #region Point Cloud buffer access
    /// <summary>
    /// The data type comes back as a raw int, not as PointCloudFlags.
    /// </summary>
    public static int PointCloudGetDatatype(Core.COMPOSITE pointCloud, out int datatype)
    {
      return CVCore3DLib.PointCloudGetDatatype((IntPtr)pointCloud, out datatype);
    }

    public static int PointCloudGetNumPoints(Core.COMPOSITE pointCloud, out long numPoints)
    {
      return CVCore3DLib.PointCloudGetNumPoints((IntPtr)pointCloud, out numPoints);
    }
    /// <summary>
    /// Width and height of the point lattice are returned as two ints straight from the native
    /// call.
    /// </summary>
    public static int PointCloudGetLatticeSize(Core.COMPOSITE pointCloud, out int width, out int height)
    {
      return CVCore3DLib.PointCloudGetLatticeSize((IntPtr)pointCloud, out width, out height);
    }
    /// <summary>
    /// Returns one base pointer and one increment for each of X, Y, Z and W, so every component can
    /// be walked on its own. The native count arrives as UIntPtr and is widened through ulong into
    /// long. numPoints is assigned whatever the status is, so check the return value before using
    /// it.
    /// </summary>
    public static int PointCloudGetPointComponentsPointers(Core.COMPOSITE pointCloud, out IntPtr pXs, out IntPtr xsInc,
      out IntPtr pYs, out IntPtr ysInc, out IntPtr pZs, out IntPtr zsInc, out IntPtr pWs, out IntPtr wsInc,
      out long numPoints)
    {
      UIntPtr numPointsCopy = UIntPtr.Zero;

      int returnValue = CVCore3DLib.PointCloudGetPointComponentsPointers((IntPtr)pointCloud,
        out pXs, out xsInc, out pYs, out ysInc, out pZs, out zsInc, out pWs, out wsInc, out numPointsCopy);
      numPoints = (long)numPointsCopy.ToUInt64();
      return returnValue;
    }
    /// <summary>
    /// Fetches a single pointer to the point data and the point count; the count is converted from
    /// UIntPtr through ulong to long even when the status is negative.
    /// </summary>
    public static int PointCloudGetPointFsPointer(Core.COMPOSITE pointCloud, out IntPtr pPoints, out long numPoints)
    {
      UIntPtr numPointsCopy = UIntPtr.Zero;

      int returnValue = CVCore3DLib.PointCloudGetPointFsPointer((IntPtr)pointCloud, out pPoints, out numPointsCopy);
      numPoints = (long)numPointsCopy.ToUInt64();
      return returnValue;

    }
    /// <summary>
    /// Same pattern as PointCloudGetPointFsPointer, calling the native HFs accessor.
    /// </summary>
    public static int PointCloudGetPointHFsPointer(Core.COMPOSITE pointCloud, out IntPtr pPoints, out long numPoints)
    {
      UIntPtr numPointsCopy = UIntPtr.Zero;

      int returnValue = CVCore3DLib.PointCloudGetPointHFsPointer((IntPtr)pointCloud, out pPoints, out numPointsCopy);
      numPoints = (long)numPointsCopy.ToUInt64();
      return returnValue;

    }
    /// <summary>
    /// Same pattern as PointCloudGetPointFsPointer, calling the native CFs accessor.
    /// </summary>
    public static int PointCloudGetPointCFsPointer(Core.COMPOSITE pointCloud, out IntPtr pPoints, out long numPoints)
    {
      UIntPtr numPointsCopy = UIntPtr.Zero;

      int returnValue = CVCore3DLib.PointCloudGetPointCFsPointer((IntPtr)pointCloud, out pPoints, out numPointsCopy);
      numPoints = (long)numPointsCopy.ToUInt64();
      return returnValue;


    }
    /// <summary>
    /// Same pattern as PointCloudGetPointFsPointer, calling the native Ds accessor.
    /// </summary>
    public static int PointCloudGetPointDsPointer(Core.COMPOSITE pointCloud, out IntPtr pPoints, out long numPoints)
    {
      UIntPtr numPointsCopy = UIntPtr.Zero;

      int returnValue = CVCore3DLib.PointCloudGetPointDsPointer((IntPtr)pointCloud, out pPoints, out numPointsCopy);
      numPoints = (long)numPointsCopy.ToUInt64();
      return returnValue;

    }
    /// <summary>
    /// Same pattern as PointCloudGetPointFsPointer, calling the native HDs accessor.
    /// </summary>
    public static int PointCloudGetPointHDsPointer(Core.COMPOSITE pointCloud, out IntPtr pPoints, out long numPoints)
    {
      UIntPtr numPointsCopy = UIntPtr.Zero;

      int returnValue = CVCore3DLib.PointCloudGetPointHDsPointer((IntPtr)pointCloud, out pPoints, out numPointsCopy);
      numPoints = (long)numPointsCopy.ToUInt64();
      return returnValue;

    }
    /// <summary>
    /// Same pattern as PointCloudGetPointFsPointer, calling the native CDs accessor.
    /// </summary>
    public static int PointCloudGetPointCDsPointer(Core.COMPOSITE pointCloud, out IntPtr pPoints, out long numPoints)
    {
      UIntPtr numPointsCopy = UIntPtr.Zero;

      int returnValue = CVCore3DLib.PointCloudGetPointCDsPointer((IntPtr)pointCloud, out pPoints, out numPointsCopy);
      numPoints = (long)numPointsCopy.ToUInt64();
      return returnValue;

    }
    /// <summary>
    /// Returns the confidence base pointer, its increment and a data type code, all taken directly
    /// from PointCloudGetPointsConfidencePointer.
    /// </summary>
    public static int PointCloudGetConfidencePointer(Core.COMPOSITE pointCloud, out IntPtr pConfidences, out IntPtr increment,
      out int dataType)
    {
      return CVCore3DLib.PointCloudGetPointsConfidencePointer((IntPtr)pointCloud, out pConfidences, out increment,
        out dataType);
    }

    #endregion

    #endregion

    #region Calibrator

    /// <summary>
    /// Delegates to the CALIBRATOR overload and wraps the handle in a SharedCalibrator only on a
    /// non-negative status.
    /// </summary>
    public static int CreateFactorsCalibrator(Factors factors, out SharedCalibrator calibrator)
    {
      CALIBRATOR calibratorHandle;
      int returnValue = CreateFactorsCalibrator(factors, out calibratorHandle);
      if (returnValue < 0)
      {
        calibrator = null;
        return returnValue;
      }
      calibrator = new SharedCalibrator(calibratorHandle);
      return returnValue;
    }

    /// <summary>
    /// The Factors struct is passed by value; on a negative status calibrator is null, otherwise it
    /// wraps the native pointer.
    /// </summary>
    public static int CreateFactorsCalibrator(Factors factors, out CALIBRATOR calibrator)
    {
      IntPtr pCalibrator;
      var returnValue = CVCore3DLib.CreateFactorsCalibrator(factors, out pCalibrator);
      if (returnValue < 0)
        calibrator = null;
      else
        calibrator = new CALIBRATOR(pCalibrator);
      return returnValue;
    }

    /// <summary>
    /// The five doubles are forwarded in the order fx, fy, sz, cpx, cpy, with no managed checks.
    /// </summary>
    public static int CreatePinholeCameraCalibrator(double fx, double fy, double sz, double cpx, double cpy, out SharedCalibrator calibrator)
    {
      CALIBRATOR calibratorHandle;
      int returnValue = CreatePinholeCameraCalibrator(fx, fy, sz, cpx, cpy, out calibratorHandle);
      if (returnValue < 0)
      {
        calibrator = null;
        return returnValue;
      }
      calibrator = new SharedCalibrator(calibratorHandle);
      return returnValue;
    }

    public static int CreatePinholeCameraCalibrator(double fx, double fy, double sz, double cpx, double cpy, out CALIBRATOR calibrator)
    {
      IntPtr pCalibrator;
      var returnValue = CVCore3DLib.CreatePinholeCameraCalibrator(fx, fy, sz, cpx, cpy, out pCalibrator);
      if(returnValue < 0)
        calibrator = null;
      else
        calibrator = new CALIBRATOR(pCalibrator);
      return returnValue;
    }

    /// <summary>
    /// Relies on the CALIBRATOR overload for the null and 4x4 checks, so invalid input comes back
    /// as its error status.
    /// </summary>
    public static int CreateMatrixHCalibrator(double[,] m, out SharedCalibrator calibrator)
    {
      CALIBRATOR calibratorHandle;
      int returnValue = CreateMatrixHCalibrator(m, out calibratorHandle);
      if (returnValue < 0)
      {
        calibrator = null;
        return returnValue;
      }
      calibrator = new SharedCalibrator(calibratorHandle);
      return returnValue;
    }

    /// <summary>
    /// calibrator is set to null first, so every early return leaves it null. A null matrix returns
    /// InvalidPointer and any size other than 4x4 returns IndexOutOfRange, as status codes rather
    /// than exceptions. A double[,] is stored row-major and contiguous, so pinning m[0,0] gives the
    /// native side 16 doubles, with m[1,2] at offset 1*4+2 = 6.
    /// </summary>
    public static unsafe int CreateMatrixHCalibrator(double[,] m, out CALIBRATOR calibrator)
    {
      calibrator = null;
      if (m == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (m.GetLength(0) != 4 || m.GetLength(1) != 4)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      fixed (double* firstEntry = &m[0, 0])
      {
        IntPtr pCalibrator;
        var returnValue = CVCore3DLib.CreateMatrixHCalibrator(new IntPtr(firstEntry), out pCalibrator);
        if(returnValue >= 0)
          calibrator = new CALIBRATOR(pCalibrator);
        return returnValue;
      }
    }

    /// <summary>
    /// The Transformation received from the native call has its Matrix rebuilt by FromPInvoke
    /// before it is handed out, so callers get a real 3x3 array.
    /// </summary>
    public static int CalibratorGetExtrinsicMatrix(CALIBRATOR calibrator, out Transformation affineTransformation)
    {
      Transformation native;
      int returnValue = CVCore3DLib.CalibratorGetExtrinsicMatrix((IntPtr)calibrator, out native);
      affineTransformation = native.FromPInvoke();
      return returnValue;
    }
    
    /// <summary>
    /// Keeps the same Translation array reference and replaces Matrix with a fresh 3x3 array built
    /// by To2D. It is applied to each Transformation that CVCore3DLib returns in this class.
    /// </summary>
    private static Transformation FromPInvoke(this Transformation native)
    {
      return new Transformation
      {
        Translation = native.Translation,
        Matrix = native.Matrix.To2D()
      };
    }

    /// <summary>
    /// Reads the field as a flat array of nine doubles and rebuilds a 3x3 array row by row, so flat
    /// index 4 lands at [1,1] and index 7 at [2,1]. The cast through object only succeeds when the
    /// array behind the field is one-dimensional, which is why it is used only on native results.
    /// </summary>
    private static double[,] To2D(this double[,] fake2D)
    {
      double[] native = (double[])(object)fake2D;
      return new[,]
      {
        { native[0], native[1], native[2] },
        { native[3], native[4], native[5] },
        { native[6], native[7], native[8] }
      };
    }

    /// <summary>
    /// An invalid Transformation throws ArgumentException instead of returning a status; a valid
    /// one is passed to the native call by reference.
    /// </summary>
    public static int CalibratorSetExtrinsicMatrix(CALIBRATOR calibrator, Transformation affineTransformation)
    {
      if (!affineTransformation.IsValid())
        throw new ArgumentException("Transformation not valid", nameof(affineTransformation));
      return CVCore3DLib.CalibratorSetExtrinsicMatrix((IntPtr)calibrator, ref affineTransformation);
    }

    /// <summary>
    /// Reads the calibrator's range map ignore value into a double.
    /// </summary>
    public static int CalibratorGetRangeMapIgnoreValue(CALIBRATOR calibrator, out double ignoreValue)
    {
      return CVCore3DLib.CalibratorGetRangeMapIgnoreValue((IntPtr)calibrator, out ignoreValue);
    }

    /// <summary>
    /// Stores the value as given; no managed range check is made.
    /// </summary>
    public static int CalibratorSetRangeMapIgnoreValue(CALIBRATOR calibrator, double ignoreValue)
    {
      return CVCore3DLib.CalibratorSetRangeMapIgnoreValue((IntPtr)calibrator, ignoreValue);
    }

    #endregion

    #region Point Cloud operations

    /// <summary>
    /// Returns the extent as a Cuboid holding one Range per axis.
    /// </summary>
    public static int PointCloudCalculateBoundingBox(Core.COMPOSITE pointCloud, out Cuboid boundingBox)
    {
      return CVCore3DLib.PointCloudCalculateBoundingBox((IntPtr)pointCloud, out boundingBox);
    }

    /// <summary>
    /// The centre is returned as a PointD of three doubles.
    /// </summary>
    public static int PointCloudCalculateCenterOfGravity(Core.COMPOSITE pointCloud, out PointD center)
    {
      return CVCore3DLib.PointCloudCalculateCenterOfGravity((IntPtr)pointCloud, out center);
    }

    /// <summary>
    /// Allocates the 3x3 result first and pins it, so the native call writes nine row-major doubles
    /// straight into it. The array is handed out even when the status is negative.
    /// </summary>
    public static unsafe int PointCloudCalculateCovarianceMatrix(Core.COMPOSITE pointCloud, out double[,] covariance)
    {
      // ReSharper disable once RedundantAssignment
      covariance = new double[3,3];
      fixed (double* destination = &covariance[0, 0])
      {
        return CVCore3DLib.PointCloudCalculateCovarianceMatrix((IntPtr)pointCloud, new IntPtr(destination));
      }
    }

    /// <summary>
    /// The area of interest is passed by reference as a Cuboid, and the plane comes back as normal
    /// and distance to origin.
    /// </summary>
    public static int PointCloudCalculatePlane(Core.COMPOSITE pointCloud, Cuboid aoi, out Plane3D plane)
    {
      return CVCore3DLib.PointCloudCalculatePlaneFromCuboid((IntPtr)pointCloud, ref aoi, out plane); 
    }

    /// <summary>
    /// Pins the first point's X field. With the sequential Pack = 4 layout the points follow one
    /// another as X, Y, Z floats, so n points give 3n contiguous floats, and the count is passed as
    /// a UIntPtr from LongLength. An empty array throws IndexOutOfRangeException at points[0]
    /// before any native call.
    /// </summary>
    public static unsafe int CalculatePlane(PointF[] points, out Plane3D plane)
    {
      fixed (float* firstpoint = &points[0].X)
      {
        return CVCore3DLib.CalculatePlaneFromPointFs(new IntPtr(firstpoint), new UIntPtr((ulong)points.LongLength), out plane);
      }
    }
    /// <summary>
    /// Double version of the method above: each PointD holds three consecutive doubles, and C#
    /// structs default to sequential layout.
    /// </summary>
    public static unsafe int CalculatePlane(PointD[] points, out Plane3D plane)
    {
      fixed (double* firstpoint = &points[0].X)
      {
        return CVCore3DLib.CalculatePlaneFromPointDs(new IntPtr(firstpoint), new UIntPtr((ulong)points.LongLength), out plane);
      }
    }

    /// <summary>
    /// Both duplicate overloads call the native function themselves; they differ only in the
    /// wrapper put around the new pointer.
    /// </summary>
    public static int CreateDuplicatePointCloud(Core.COMPOSITE pointCloudIn, out Core.COMPOSITE pointCloudOut)
    {
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateDuplicatePointCloud((IntPtr)pointCloudIn, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new Core.COMPOSITE(pCloudOut);
      return returnValue;
    }

    public static int CreateDuplicatePointCloud(Core.COMPOSITE pointCloudIn, out SharedComposite pointCloudOut)
    {
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateDuplicatePointCloud((IntPtr)pointCloudIn, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new SharedComposite(pCloudOut, false);
      return returnValue;
    }

    /// <summary>
    /// Delegates to the Core.COMPOSITE overload; flags give the data type and point format of the
    /// converted copy.
    /// </summary>
    public static int CreateConvertedPointCloud(Core.COMPOSITE pointCloudIn, PointCloudFlags flags, out SharedComposite pointCloudOut)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateConvertedPointCloud(pointCloudIn, flags, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new SharedComposite(compositeHandle, false);
      return returnValue;
    }

    /// <summary>
    /// The flags enum is cast to int; on a negative status pointCloudOut is null.
    /// </summary>
    public static int CreateConvertedPointCloud(Core.COMPOSITE pointCloudIn, PointCloudFlags flags, out Core.COMPOSITE pointCloudOut)
    {
      IntPtr pCloudOut;
      int returnValue = CVCore3DLib.CreateConvertedPointCloud((IntPtr)pointCloudIn, (int) flags, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new Core.COMPOSITE(pCloudOut);
      return returnValue;
    }

    /// <summary>
    /// cropBox is passed by reference; a new composite holds the result and the input is left as
    /// is.
    /// </summary>
    public static int CreateCroppedPointCloud(Core.COMPOSITE pointCloudIn, Cuboid cropBox, out Core.COMPOSITE pointCloudOut)
    {
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateCroppedPointCloud((IntPtr)pointCloudIn, ref cropBox, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new Core.COMPOSITE(pCloudOut);
      return returnValue;
    }

    /// <summary>
    /// Delegates to the Core.COMPOSITE overload and rewraps the handle on success.
    /// </summary>
    public static int CreateDownsampledPointCloud(Core.COMPOSITE pointCloudIn, DownsampleMode mode, long value, out SharedComposite pointCloudOut)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateDownsampledPointCloud(pointCloudIn, mode, value, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new SharedComposite(compositeHandle, false);
      return returnValue;
    }

    /// <summary>
    /// The mode is cast to int and value is forwarded as a long; how value is read depends on the
    /// DownsampleMode.
    /// </summary>
    public static int CreateDownsampledPointCloud(Core.COMPOSITE pointCloudIn, DownsampleMode mode, long value, out Core.COMPOSITE pointCloudOut)
    {
      IntPtr pCloudOut;
      int returnValue = CVCore3DLib.CreateDownsampledPointCloud((IntPtr)pointCloudIn, (int)mode, value, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new Core.COMPOSITE(pCloudOut);
      return returnValue;
    }

    /// <summary>
    /// Shared counterpart of the Core.COMPOSITE cropping overload; it calls the native function
    /// directly.
    /// </summary>
    public static int CreateCroppedPointCloud(Core.COMPOSITE pointCloudIn, Cuboid clipBox, out SharedComposite pointCloudOut)
    {
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateCroppedPointCloud((IntPtr)pointCloudIn, ref clipBox, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new SharedComposite(pCloudOut, false);
      return returnValue;
    }

    /// <summary>
    /// Creates a new scaled composite; the Factors struct is passed by value.
    /// </summary>
    public static int CreateScaledPointCloud(Core.COMPOSITE pointCloudIn, Factors factors, out Core.COMPOSITE pointCloudOut)
    {
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateScaledPointCloud((IntPtr)pointCloudIn, factors, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new Core.COMPOSITE(pCloudOut);
      return returnValue;
    }
    
    /// <summary>
    /// Shared counterpart of the Core.COMPOSITE scaling overload; it calls the native function
    /// directly.
    /// </summary>
    public static int CreateScaledPointCloud(Core.COMPOSITE pointCloudIn, Factors factors, out SharedComposite pointCloudOut)
    {
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateScaledPointCloud((IntPtr)pointCloudIn, factors, out pCloudOut);
      if (returnValue < 0)
      {
        pointCloudOut = null;
        return returnValue;
      }
      pointCloudOut = new SharedComposite(pCloudOut, false);
      return returnValue;
    }

    /// <summary>
    /// A null or wrongly sized Translation or Matrix makes IsValid throw ArgumentException. The
    /// Rank and length checks that follow test the same sizes again and answer with IndexOutOfRange
    /// status codes. pointCloudOut is null unless the native status is non-negative.
    /// </summary>
    public static int CreateTransformedPointCloud(Core.COMPOSITE pointCloudIn, Transformation affineTransformation, out Core.COMPOSITE pointCloudOut)
    {
      if(!affineTransformation.IsValid())
        throw new ArgumentException("Transformation not valid", nameof(affineTransformation));
      pointCloudOut = null;
      if (affineTransformation.Matrix.Rank != 2) //Invalid Variant Dimension
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);
      if (affineTransformation.Matrix.GetLength(0) != 3 || affineTransformation.Matrix.GetLength(1) != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      if (affineTransformation.Translation.Rank != 1)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant Dimension
      if (affineTransformation.Translation.Length != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateTransformedPointCloud((IntPtr)pointCloudIn, ref affineTransformation, out pCloudOut);
      if (returnValue >= 0)
        pointCloudOut = new Core.COMPOSITE(pCloudOut);
      return returnValue;
    }

    /// <summary>
    /// Shared counterpart of the overload above with the same validation, wrapping the native
    /// pointer in a SharedComposite.
    /// </summary>
    public static int CreateTransformedPointCloud(Core.COMPOSITE pointCloudIn, Transformation affineTransformation, out SharedComposite pointCloudOut)
    {
      if (!affineTransformation.IsValid())
        throw new ArgumentException("Transformation not valid", nameof(affineTransformation));
      pointCloudOut = null;
      if (affineTransformation.Matrix.Rank != 2) //Invalid Variant Dimension
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);
      if (affineTransformation.Matrix.GetLength(0) != 3 || affineTransformation.Matrix.GetLength(1) != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      if (affineTransformation.Translation.Rank != 1)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant Dimension
      if (affineTransformation.Translation.Length != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      IntPtr pCloudOut = IntPtr.Zero;
      int returnValue = CVCore3DLib.CreateTransformedPointCloud((IntPtr)pointCloudIn, ref affineTransformation, out pCloudOut);
      if (returnValue >= 0)
        pointCloudOut = new SharedComposite(pCloudOut, false);
      return returnValue;
    }

    /// <summary>
    /// Repeats the null and 4x4 checks of the Core.COMPOSITE overload it calls, then rewraps that
    /// handle on success.
    /// </summary>
    public static int CreateTransformedPointCloud(Core.COMPOSITE pointCloudIn, double[,] transformation, out SharedComposite pointCloudOut)
    {
      pointCloudOut = null;
      if (transformation == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (transformation.GetLength(0) != 4 || transformation.GetLength(1) != 4)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);//Invalid Variant size
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateTransformedPointCloud(pointCloudIn, transformation, out compositeHandle);
      if (returnValue >= 0)
        pointCloudOut = new SharedComposite(compositeHandle, false);
      return returnValue;
    }


    /// <summary>
    /// Takes a 4x4 double array instead of a Transformation. It is pinned and passed as a pointer
    /// to 16 row-major doubles, so transformation[2,3] is read at offset 2*4+3 = 11.
    /// </summary>
    public static unsafe int CreateTransformedPointCloud(Core.COMPOSITE pointCloudIn, double[,] transformation, out Core.COMPOSITE pointCloudOut)
    {
      pointCloudOut = null;
      if (transformation == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (transformation.GetLength(0) != 4 || transformation.GetLength(1) != 4)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant size
      fixed (double* firstEntry = &transformation[0, 0])
      {
        IntPtr pCloudOut;
        var returnValue = CVCore3DLib.CreateTransformedPointCloud((IntPtr)pointCloudIn, new IntPtr(firstEntry), out pCloudOut);
        if (returnValue >= 0)
          pointCloudOut = new Core.COMPOSITE(pCloudOut);
        return returnValue;
      }
    }

    /// <summary>
    /// Writes into a composite the caller supplies instead of creating one, so no handle is
    /// allocated or wrapped here.
    /// </summary>
    public static int ScalePointCloud(Core.COMPOSITE pointCloudIn, Factors factors, Core.COMPOSITE pointCloudOut)
    {
      return CVCore3DLib.ScalePointCloud((IntPtr)pointCloudIn, factors, (IntPtr)pointCloudOut);
    }

    /// <summary>
    /// In-place counterpart of CreateTransformedPointCloud: an invalid Transformation throws
    /// ArgumentException, and a valid one is passed by reference.
    /// </summary>
    public static int TransformPointCloud(Core.COMPOSITE pointCloudIn, Transformation affineTransformation, Core.COMPOSITE pointCloudOut)
    {
      if (!affineTransformation.IsValid())
        throw new ArgumentException("Transformation not valid", nameof(affineTransformation));
      return CVCore3DLib.TransformPointCloud((IntPtr)pointCloudIn, ref affineTransformation, (IntPtr)pointCloudOut);
    }
    
    /// <summary>
    /// A null matrix returns InvalidPointer and any size other than 4x4 returns IndexOutOfRange;
    /// otherwise the pinned 16 doubles are passed with the output composite.
    /// </summary>
    public static unsafe int TransformPointCloud(Core.COMPOSITE pointCloudIn, double[,] transformation, Core.COMPOSITE pointCloudOut)
    {
      if (transformation == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (transformation.GetLength(0) != 4 || transformation.GetLength(1) != 4)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);//Invalid Variant size
      fixed (double* firstEntry = &transformation[0, 0])
      {
        return CVCore3DLib.TransformPointCloud((IntPtr)pointCloudIn, new IntPtr(firstEntry), (IntPtr)pointCloudOut);
      }
    }

    #endregion

    #region General Operations

    /// <summary>
    /// Allocates the 3x3 array and pins it, so the native call fills the rotation matrix directly
    /// in row-major order.
    /// </summary>
    public static unsafe int RotationMatrixFromRollPitchYaw(double roll, double pitch, double yaw, out double[,] r)
    {
      r = new double[3, 3]; //the Rotation matrix
      fixed (double* pUserBuffer = &r[0, 0])
      {
        return CVCore3DLib.RotationMatrixFromRollPitchYaw(roll, pitch, yaw, new IntPtr(pUserBuffer));
      }
    }

    /// <summary>
    /// The angles are zeroed first, so every early return and failed validation leaves 0, 0, 0. The
    /// matrix must be non-null, two-dimensional and 3x3.
    /// </summary>
    public static unsafe int RollPitchYawFromRotationMatrix(double[,] m, out double roll, out double pitch, out double yaw)
    {
      roll = pitch = yaw = 0;
      if (m == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (m.Rank != 2)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);
      if (m.GetLength(0) != 3 || m.GetLength(1) != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      fixed (double* pUserBuffer = &m[0, 0])
      {
        return CVCore3DLib.RollPitchYawFromRotationMatrix(new IntPtr(pUserBuffer), out roll, out pitch, out yaw);
      }
    }

    /// <summary>
    /// r is allocated before validation, so even an error status leaves a 3x3 zero array. All three
    /// arrays are pinned in one fixed statement, so the native call reads a and b and writes r
    /// without any copy.
    /// </summary>
    public static unsafe int MultiplyMatrices(double[,] a, double[,] b, out double[,] r)
    {
      // ReSharper disable once RedundantAssignment
      r = new double[3, 3];
      if (a == null || b == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (a.GetLength(0) != 3 || a.GetLength(1) != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      if (b.GetLength(0) != 3 || b.GetLength(1) != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      fixed (double* podA = &a[0, 0], podB = &b[0, 0], podC = &r[0, 0])
      {
        return CVCore3DLib.MultiplyMatrices(new IntPtr(podA), new IntPtr(podB), new IntPtr(podC));
      }
    }

    /// <summary>
    /// aInverse is allocated up front, so a null or non-3x3 input still returns a zero 3x3 array
    /// alongside the error status.
    /// </summary>
    public static unsafe int InvertMatrix(double[,] a, out double[,] aInverse)
    {
      // ReSharper disable once RedundantAssignment
      aInverse = new double[3, 3];
      if (a == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (a.GetLength(0) != 3 || a.GetLength(1) != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      fixed (double* podA = &a[0, 0], podAInverse = &aInverse[0, 0])
      {
        return CVCore3DLib.InvertMatrix(new IntPtr(podA), new IntPtr(podAInverse));
      }
    }
    /// <summary>
    /// The determinant starts as NaN, so a call that stops at validation can be told apart from a
    /// genuine zero determinant.
    /// </summary>
    public static unsafe int MatrixDeterminant(double[,] a, out double determinant)
    {
      determinant = double.NaN;
      if (a == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (a.GetLength(0) != 3 || a.GetLength(1) != 3)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange); //Invalid Variant ArraySize
      fixed (double* podA = &a[0, 0])
      {
        return CVCore3DLib.MatrixDeterminant(new IntPtr(podA), out determinant);
      }
    }
    /// <summary>
    /// Both operands go through IsValid, which throws ArgumentException. The result from the native
    /// call has its Matrix rebuilt by FromPInvoke.
    /// </summary>
    public static int MultiplyTransformations(Transformation a, Transformation b, out Transformation r)
    {
      if (!a.IsValid())
        throw new ArgumentException("Invalid transformation", nameof(a));
      if (!b.IsValid())
        throw new ArgumentException("Invalid transformation", nameof(b));
      Transformation native;
      var returnValue = CVCore3DLib.MultiplyTransformations(ref a, ref b, out native);
      r = native.FromPInvoke();
      return returnValue;
    }

    /// <summary>
    /// True only for a non-null Translation of length 3 and a non-null 3x3 Matrix.
    /// Transformation.Identity passes, while a default Transformation with null arrays fails.
    /// </summary>
    private static bool IsValid(this Transformation transformation)
    {
      return transformation.Translation != null && transformation.Translation.Length == 3 &&
             transformation.Matrix != null && transformation.Matrix.GetLength(0) == 3 &&
             transformation.Matrix.GetLength(1) == 3;
    }

    /// <summary>
    /// Validates a, then rebuilds the inverse returned by the native call with FromPInvoke.
    /// </summary>
    public static int InvertTransformation(Transformation a, out Transformation aInverse)
    {
      if (!a.IsValid())
        throw new ArgumentException("Invalid transformation", nameof(a));
      Transformation native;
      var returnValue = CVCore3DLib.InvertTransformation(ref a, out native);
      aInverse = native.FromPInvoke();
      return returnValue;
    }

    /// <summary>
    /// a is passed by reference, and the determinant comes back as a double.
    /// </summary>
    public static int TransformationDeterminant(Transformation a, out double determinant)
    {
      return CVCore3DLib.TransformationDeterminant(ref a, out determinant);
    }

    #endregion
    
    /// <summary>
    /// Passes the x and y ranges, the target size and the background value straight to the native
    /// call, and wraps the returned image pointer as Image.IMG.
    /// </summary>
    public static int CreateRangeMapFromPointCloud(Core.COMPOSITE pointCloud, Range xRange, Range yRange, int targetWidth,
      int targetHeight, double backgroundValue, out Image.IMG rangeMap)
    {
      IntPtr pRangeMap;
      int returnValue = CVCore3DLib.CreateRangeMapFromPointCloud((IntPtr)pointCloud, xRange, yRange, targetWidth, targetHeight,
        backgroundValue, out pRangeMap);
      if (returnValue < 0)
      {
        rangeMap = null;
        return returnValue;
      }
      rangeMap = new Image.IMG(pRangeMap);
      return returnValue;
    }

    /// <summary>
    /// Same native call as above; the image pointer is wrapped in a SharedImg.
    /// </summary>
    public static int CreateRangeMapFromPointCloud(Core.COMPOSITE pointCloud, Range xRange, Range yRange, int targetWidth,
      int targetHeight, double backgroundValue, out SharedImg rangeMap)
    {
      IntPtr pRangeMap;
      int returnValue = CVCore3DLib.CreateRangeMapFromPointCloud((IntPtr)pointCloud, xRange, yRange, targetWidth, targetHeight,
        backgroundValue, out pRangeMap);
      if (returnValue < 0)
      {
        rangeMap = null;
        return returnValue;
      }
      rangeMap = new SharedImg(pRangeMap, false);
      return returnValue;
    }

    /// <summary>
    /// Both range maps are passed as raw handles; on a negative status differenceMap is null.
    /// </summary>
    public static int CreateDifferenceMap(Image.IMG rangeMap1, Image.IMG rangeMap2,
      out Image.IMG differenceMap)
    {
      IntPtr pDiffMap;
      int returnValue = CVCore3DLib.CreateDifferenceMap((IntPtr)rangeMap1, (IntPtr)rangeMap2,
        out pDiffMap);
      if (returnValue < 0)
      {
        differenceMap = null;
        return returnValue;
      }
      differenceMap = new Image.IMG(pDiffMap);
      return returnValue;
    }

    /// <summary>
    /// Same native call as above; the result is wrapped in a SharedImg.
    /// </summary>
    public static int CreateDifferenceMap(Image.IMG rangeMap1, Image.IMG rangeMap2,
      out SharedImg differenceMap)
    {
      IntPtr pDiffMap;
      int returnValue = CVCore3DLib.CreateDifferenceMap((IntPtr)rangeMap1, (IntPtr)rangeMap2,
        out pDiffMap);
      if (returnValue < 0)
      {
        differenceMap = null;
        return returnValue;
      }
      differenceMap = new SharedImg(pDiffMap);
      return returnValue;
    }

    /// <summary>
    /// Delegates to the Core.COMPOSITE overload and rewraps its handle in a SharedComposite on
    /// success.
    /// </summary>
    public static int CreateSparsePointCloudFromPointer(IntPtr[] pPlaneBasePtrs, int datatype, long numPoints,
      IntPtr[] planeIncs, Image.PFFINALRELEASE releaseCallback, IntPtr pPrivate, out SharedComposite pointCloud)
    {
      Core.COMPOSITE compositeHandle;
      int returnValue = CreateSparsePointCloudFromPointer(pPlaneBasePtrs, datatype, numPoints, planeIncs, releaseCallback, pPrivate, out compositeHandle);
      if (returnValue < 0)
      {
        pointCloud = null;
        return returnValue;
      }
      pointCloud = new SharedComposite(compositeHandle, false);
      return returnValue;
    }
    /// <summary>
    /// Builds a cloud from existing buffers: pPlaneBasePtrs holds one base pointer per component
    /// plane and planeIncs the matching increments. Both must be non-null, one-dimensional, of
    /// equal length and hold 3 or 4 entries, otherwise a status is returned and pointCloud stays
    /// null. Both arrays are pinned only during the call, and releaseCallback and pPrivate are
    /// forwarded to the native library.
    /// </summary>
    public static unsafe int CreateSparsePointCloudFromPointer(IntPtr[] pPlaneBasePtrs, int datatype, long numPoints,
      IntPtr[] planeIncs, Image.PFFINALRELEASE releaseCallback, IntPtr pPrivate, out Core.COMPOSITE pointCloud)
    {
      pointCloud = null;
      if (pPlaneBasePtrs == null || planeIncs == null)
        return Error.CVC_ERROR(Core.CvbError.InvalidPointer);
      if (pPlaneBasePtrs.Rank != 1 || planeIncs.Rank != 1)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);
      if (pPlaneBasePtrs.Length != planeIncs.Length)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);//Invalid Variant ArraySize
      if(pPlaneBasePtrs.Length < 3 || pPlaneBasePtrs.Length > 4)
        return Error.CVC_ERROR(Core.CvbError.IndexOutOfRange);//Invalid Variant ArraySize
      fixed (IntPtr* pPlaneBase = &pPlaneBasePtrs[0])
      fixed (IntPtr* pInc = &planeIncs[0])
      {
        IntPtr pCloud = IntPtr.Zero;
        int returnValue = CVCore3DLib.CreateSparsePointCloudFromPointer(new IntPtr(pPlaneBase),
          pPlaneBasePtrs.Length, datatype, numPoints, new IntPtr(pInc), releaseCallback, pPrivate, out pCloud);
        if (returnValue >= 0)
          pointCloud = new Core.COMPOSITE(pCloud);
        return returnValue;
      }
    }

    #region Object classes

    /// <summary>
    /// Typed calibrator handle built on Image.OBJ. The implicit operators let a raw int, long or
    /// IntPtr stand where a CALIBRATOR is expected, and the copy constructor makes a second wrapper
    /// around the same handle via ToIntPtr.
    /// </summary>
    public class CALIBRATOR : Image.OBJ
    {
      public CALIBRATOR(int handle) : base(handle)
      {
      }
      public CALIBRATOR(long handle) : base(handle)
      {
      }
      public CALIBRATOR(IntPtr handle) : base(handle)
      {
      }
      public CALIBRATOR(CALIBRATOR handle) : base(handle.ToIntPtr())
      {
      }
      public static implicit operator CALIBRATOR(int handle)
      {
        return new CALIBRATOR(handle);
      }
      public static implicit operator CALIBRATOR(long handle)
      {
        return new CALIBRATOR(handle);
      }
      public static implicit operator CALIBRATOR(IntPtr handle)
      {
        return new CALIBRATOR(handle);
      }
    }
    #endregion
  }
}
