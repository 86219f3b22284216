/*
 * Wraps a native dense point cloud, whose points sit on a width by height lattice. Every public
 * constructor goes through CreateHandle, which asks the native library for a new cloud, and then
 * through the internal handle constructor, which rejects handles that are not dense. The other
 * members query the native object or derive new clouds from it through Handle. The lattice size is
 * read anew on each access, and each conversion returns a new cloud on a fresh native handle.
 */
using System;

namespace Evtetix.Cvb
{
   public class DensePointCloud : PointCloud
   {
      public static DensePointCloud Create<T>(Size2D size) where T : struct
      {
         return Create<T>(size.Width, size.Height);
      }

      public static DensePointCloud Create<T>(int width, int height) where T : struct
      {
         // The flags are derived from T by PointTypeToFlags rather than passed in.
         return new DensePointCloud(CreateHandle(width, height, PointTypeToFlags<T>()));
      }

      /// <summary>
      /// Without explicit flags, the cloud stores XYZ plus confidence.
      /// </summary>
      public DensePointCloud(Size2D size) : this(size.Width, size.Height, PointCloudFlags.XYZConfidence)
      {
      }

      public DensePointCloud(Size2D size, PointCloudFlags flags) : this(size.Width, size.Height, flags)
      {
      }

      public DensePointCloud(int width, int height) : this(width, height, PointCloudFlags.XYZConfidence)
      {
      }

      /// <summary>
      /// Creates new instance of <see cref="DensePointCloud"/> with given size and chosen <paramref name="flags"/>. Throws if <paramref name="flags"/> do not describe a dense point cloud.
      /// </summary>
      /// <param name="width">Width of dense point cloud</param>
      /// <param name="height">Height of dense point cloud</param>
      /// <param name="flags">What information should be stored in given dense point cloud.</param>
      public DensePointCloud(int width, int height, PointCloudFlags flags) : this(CreateHandle(width, height, flags))
      {
      }

      internal DensePointCloud(IntPtr handle) : base(handle)
      {
         // Every constructor of this class ends here, so a DensePointCloud only ever wraps a
         // handle that passed this check.
         if (!IsDense(handle))
            throw new ArgumentException("Given handle is not a dense point cloud handle.", nameof(handle));
      }

      public Size2D LatticeSize
      {
         get
         {
            var result = CVCore3DLib.PointCloudGetLatticeSize(Handle, out int width, out int height);
            if (result < 0)
               throw CvbException.FromCvbResult(result, "Error getting lattice size");

            return new Size2D(width, height);
         }
      }

      public DenseComponentsPointer3D<T> GetComponentsPointer3D<T>() where T : struct
      {
         var components = PointComponents;
         // Combines the component layout with the current lattice size, so the pointer object
         // reflects the cloud as it is at the time of this call.
         return new DenseComponentsPointer3D<T>(components.X, components.Y, components.Z, components.W, components.Confidence, LatticeSize);
      }

      public SparsePointCloud ToSparsePointCloud()
      {
         var result = CVCore3DLib.CreateSparseFromDensePointCloud(Handle, out IntPtr handle);
         if (result < 0)
            throw CvbException.FromCvbResult(result, "Error creating sparse pointcloud from dense pointcloud");

         return new SparsePointCloud(handle);
      }

      public DensePointCloud Shrink()
      {
         var result = CVCore3DLib.CreateShrinkedDensePointCloud(Handle, out IntPtr handle);
         if (result < 0)
            throw CvbException.FromCvbResult(result, "Error shrinking point cloud");

         // The cast throws InvalidCastException if the returned handle is not wrapped as a dense
         // cloud.
         return (DensePointCloud)PointCloud.CreateTypedPointCloud(handle);
      }

      private static IntPtr CreateHandle(int width, int height, PointCloudFlags flags)
      {
         var result = CVCore3DLib.CreateDensePointCloud(width, height, (int)flags, out IntPtr handle);
         if (result < 0)
            throw CvbException.FromCvbResult(result, "Error creating dense point cloud");
         return handle;
      }
   }
}
