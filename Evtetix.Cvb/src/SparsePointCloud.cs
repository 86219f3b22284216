using System;

using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents a sparse point cloud
	/// </summary>
	public class SparsePointCloud : PointCloud
	{

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif		
		new public static SparsePointCloud Create<T>(long numPoints)
			where T : struct
		{
			return new SparsePointCloud(CreateHandle(numPoints, PointCloud.PointTypeToFlags<T>()));
		}

		/// <summary>
		/// Constructs a new instance while specifying the number of points.
		/// </summary>
		/// <param name="numPoints">The number of points the point cloud shall contain.</param>
		public SparsePointCloud(long numPoints)
			: this(numPoints, PointCloudFlags.Float)
		{
		}

		/// <summary>
		/// Constructs a new instance while specifying the number of points and the format.
		/// </summary>
		/// <param name="numPoints">The number of points the point cloud shall contain.</param>
		/// <param name="flags">
		/// Valid flags are PCF_FLOAT (float point cloud) and PCF_CONFIDENCE (point cloud with confidence).
		/// pointFormat can be a binary or combination.
		/// If no point cloud type was specified, double is used as default type.
		/// </param>
		public SparsePointCloud(long numPoints, PointCloudFlags flags)
			: this(CreateHandle(numPoints, flags))
		{
		}

		internal SparsePointCloud(IntPtr handle)
			: base(handle)
		{
			if (PointCloud.IsDense(handle))
			{
				throw new ArgumentException("handle", "Given handle is not a sparse point cloud handle.");
			}
		}

		/// <summary>
		/// Gets the component pointers of the sparse point cloud
		/// </summary>
		/// <typeparam name = "T">The point type to return</typeparam>
		/// <returns></returns>
		public SparseComponentsPointer3D<T> GetComponentsPointer3D<T>() where T : struct
		{
			var p = PointComponents;
			return new SparseComponentsPointer3D<T>(p.X, p.Y, p.Z, p.W, p.Confidence, NumPoints);
		}

		/// <summary>
		/// Converts this sparse point cloud to a dense point cloud, if possible.
		/// </summary>
		/// <param name="conversionMode">Defines whether the conversion is done manually or automatically.</param>
		/// <returns>The dense point cloud</returns>
		/// <exception cref="CvbException">
		/// CVB Exception with one of the following error codes:
		/// <list type="bullet">
		/// <item>ErrSizeMax:Conversion failed, because a dimension becomes too large. Try to change workplane, then conversion is possible.</item>
		/// <item>ErrScale:Conversion failed, because no workplane was found that allows conversion. Remove outliers or change workplane.</item>
		/// <item>ErrUnknown:Conversion failed, due to double point in point cloud. Remove double points.</item>
		/// </list>
		/// </exception>
		public DensePointCloud ToDensePointCloud(ConversionMode conversionMode = ConversionMode.Automatic)
		{
			long numDroppedPoints;
			return ToDensePointCloud(out numDroppedPoints, ConversionMode.Automatic);
		}



		/// <summary>
		/// Converts this sparse point cloud to a dense point cloud, if possible.
		/// </summary>
		/// <param name="numDroppedPoints">The number of dropped points after the conversion (e.g. saturated without information).</param>
		/// <param name="conversionMode">Defines whether the conversion is done manually or automatically.</param>
		/// <returns>The dense point cloud</returns>
		/// <exception cref="CvbException">
		/// CVB Exception with one of the following error codes:
		/// <list type="bullet">
		/// <item>ErrSizeMax:Conversion failed, because a dimension becomes too large. Try to change workplane, then conversion is possible.</item>
		/// <item>ErrScale:Conversion failed, because no workplane was found that allows conversion. Remove outliers or change workplane.</item>
		/// <item>ErrUnknown:Conversion failed, due to double point in point cloud. Remove double points.</item>
		/// </list>
		/// </exception>
		public DensePointCloud ToDensePointCloud(out long numDroppedPoints, ConversionMode conversionMode = ConversionMode.Automatic)
		{
			IntPtr denseHandle;
			UIntPtr numDropped;
			var reval = CVCore3DLib.ConvertSparseToDensePointCloudAutomatic(Handle, out denseHandle, out numDropped);
			if (reval < 0)
			{
				SystemInfo.ThrowLastError(true);
			}
			numDroppedPoints = (long)(ulong)numDropped;
			return new DensePointCloud(denseHandle);
		}

		#region Protected and private helpers
#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		private static IntPtr CreateHandle(long numPoints, PointCloudFlags flags)
		{
			IntPtr cloudHandle;
			var reval = CVCore3DLib.CreateSparsePointCloud(numPoints, (int)flags, out cloudHandle);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, "Error creating sparse point cloud");
			}
			return cloudHandle;
		}
		#endregion
	}
}
