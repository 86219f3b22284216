/*
 * Makes a point cloud with another element precision or layout by asking the native library for a
 * converted copy. To<T> builds the flags from the source's components and hands them to Convert,
 * which makes the native call and wraps the new handle through PointCloud.CreateTypedPointCloud.
 */
using System;

namespace Evtetix.Cvb
{
   public static class Convert3D
   {
      public static PointCloud To<T>(PointCloud source) where T : struct
      {
         if (source == null)
            throw new ArgumentNullException(nameof(source));

         if (typeof(T) != typeof(float) && typeof(T) != typeof(double))
            throw new ArgumentException("T must be either float or double");

         // Only the precision comes from T; the layout follows the source. Example: a float source
         // with W and confidence, converted by To<double>, yields Double | XYZW | WithConfidence.
         var flags = typeof(T) == typeof(float) ? PointCloudFlags.Float : PointCloudFlags.Double;
         var pc = source.PointComponents;
         if (pc.W.HasValue)
            flags |= PointCloudFlags.XYZW;
         else
            flags |= PointCloudFlags.XYZ;

         if (pc.Confidence.HasValue)
            flags |= PointCloudFlags.WithConfidence;

         return Convert(source, flags);
      }

      public static PointCloud Convert(PointCloud source, PointCloudFlags flags)
      {
         if (source == null)
            throw new ArgumentNullException(nameof(source));

         var result = CVCore3DLib.CreateConvertedPointCloud(source.Handle, (int)flags, out IntPtr handle);
         if (result < 0)
            throw CvbException.FromCvbResult(result, "Error creating converted point cloud");

         return PointCloud.CreateTypedPointCloud(handle);
      }
   }
}
