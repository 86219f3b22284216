/*
 * Declares the plain value types and enums that Core3D exchanges with the native library: points,
 * ranges, boxes, scale factors, planes and transformations.
 */
using System.Runtime.InteropServices;

namespace Cvb
{
  public static partial class Core3D
  {
    public enum DownsampleMode
    {
      CVC3DDownsampleByFactor = 0,
      CVC3DRemoveRandomly = 1,
    }
  
    /// <summary>
    /// Float fields with Pack = 4 keep PointF at 12 bytes without padding, so an array is a run of
    /// X, Y, Z triples, as CalculatePlane expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PointF
    {
      public float X;
      public float Y;
      public float Z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PointCF
    {
      public float X;
      public float Y;
      public float Z;
      public float C;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PointHF
    {
      public float X;
      public float Y;
      public float Z;
      public float W;
    }

    public struct PointD
    {
      public double X;
      public double Y;
      public double Z;
    }

    public struct PointCD
    {
      public double X;
      public double Y;
      public double Z;
      public double C;
    }

    public struct PointHD
    {
      public double X;
      public double Y;
      public double Z;
      public double W;
    }

    /// <summary>
    /// Matrix is two-dimensional for callers but marshalled as nine values; Core3D rebuilds native
    /// results with FromPInvoke.
    /// </summary>
    public struct Transformation
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public double[] Translation;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3 * 3)]
      public double[,] Matrix;
      /// <summary>
      /// Returns a new instance each time, with a zero translation and the 3x3 identity matrix,
      /// which passes IsValid.
      /// </summary>
      public static Transformation Identity
      {
        get
        {
          return new Transformation
          {
            Translation = new double[3],
            Matrix = new[,]
            {
              { 1, 0.0, 0.0 },
              { 0.0, 1, 0.0 },
              { 0.0, 0.0, 1 }
            }
          };
        }
      }
}

    public struct Range
    {
      public double Min;
      public double Max;
    }

    public struct Cuboid
    {
      public Range X;
      public Range Y;
      public Range Z;
    }

    public struct Factors
    {
      public double X;
      public double Y;
      public double Z;
    }
    
    public struct Plane3D
    {
      public PointD Normal;
      public double DistanceToOrigin;
    }
  }
}
