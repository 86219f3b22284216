using System;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Provides functions dependent on 3D elements such as points or Point clouds.
	/// </summary>
	public static class Transform3D
	{
		#region Affine transforms (with Matrix3D)

		/// <summary>
		/// Applies the 3D affine transformation matrix to the point cloud. Creates a new point cloud.
		/// </summary>
		/// <param name="pc">The point cloud to transform</param>
		/// <param name="affineTransformation">The affine transformation matrix</param>
		/// <returns>The affine-transformed point cloud</returns>
		public static SparsePointCloud Transform(this PointCloud pc, AffineMatrix3D affineTransformation)
		{
			if (pc == null)
			{
				throw new ArgumentNullException("pc");
			}

			IntPtr cloudHandle;
			var reval = CVCore3DLib.CreateTransformedPointCloud(pc.Handle, ref affineTransformation, out cloudHandle);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, "Error creating transformed point cloud");
			}
			return (SparsePointCloud)PointCloud.CreateTypedPointCloud(cloudHandle);
		}

		/// <summary>
		/// Applies the 3D affine transformation matrix to the point cloud.
		/// </summary>
		/// <param name="pc">The point cloud to transform</param>
		/// <param name="affineTransformation">The affine transformation matrix</param>
		/// <param name="target">The target point cloud of the transformation. Must be non-null.</param>
		public static void Transform(this PointCloud pc, AffineMatrix3D affineTransformation, SparsePointCloud target)
		{
			if (pc == null)
			{
				throw new ArgumentNullException("pc");
			}

			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			var reval = CVCore3DLib.TransformPointCloud(pc.Handle, ref affineTransformation, target.Handle);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, "Error transforming point cloud");
			}
		}
		#endregion

		#region 3D Perspective transforms (with Matrix3DH)

		/// <summary>
		/// Applies the 3D perspective transformation matrix to the point cloud. Creates a new point cloud.
		/// </summary>
		/// <param name="pc">The point cloud to transform</param>
		/// <param name="transformation">The perspective transformation matrix</param>
		/// <returns>The result of transforming the point cloud</returns>
#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif	
		unsafe public static SparsePointCloud Transform(this PointCloud pc, Matrix3DH transformation)
		{
			IntPtr cloudHandle;
			var reval = CVCore3DLib.CreateTransformedPointCloud(pc.Handle, new IntPtr(&transformation), out cloudHandle);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, "Error creating transformed point cloud");
			}
			return (SparsePointCloud)PointCloud.CreateTypedPointCloud(cloudHandle);
		}

		/// <summary>
		/// Applies the 3D perspective transformation matrix to the point cloud.
		/// </summary>
		/// <param name="pc">The point cloud to transform</param>
		/// <param name="transformation">The perspective transformation matrix</param>
		/// <param name="target">The target point cloud of the transformation. Must be non-null.</param>
#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif	
		unsafe public static void Transform(this PointCloud pc, Matrix3DH transformation, SparsePointCloud target)
		{
			var reval = CVCore3DLib.TransformPointCloud(pc.Handle, new IntPtr(&transformation), target.Handle);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, "Error transforming point cloud");
			}
		}
		#endregion
	}
}
