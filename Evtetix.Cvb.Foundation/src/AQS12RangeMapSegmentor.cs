using System;

namespace Evtetix.Cvb.Foundation
{
	/// <summary>
	/// The range map segmentor made for AQS-12 piece.
	/// </summary>
	/// <remarks>
	/// See the sample for "Metrology AQS-12 / AQS-9 Intrinsic Calibration" for more information.
	/// </remarks>
	/// <seealso cref="RangeMapSegmentor" />
	public partial class AQS12RangeMapSegmentor : RangeMapSegmentor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AQS12RangeMapSegmentor" /> class.
		/// </summary>
		/// <param name="segmentationMethod">Segmentation method.</param>
		public AQS12RangeMapSegmentor(SegmentationMethod segmentationMethod)
			: this(CreateHandle(segmentationMethod))
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="AQS12RangeMapSegmentor" /> class.
		/// </summary>
		/// <param name="handle">Native handle of Cvb object.</param>
		internal AQS12RangeMapSegmentor(IntPtr handle)
			: base(handle)
		{ }

		/// <summary>
		/// This creates the native segmentor before the base constructor runs, so creation failures
		/// throw before any managed object wraps a handle.
		/// </summary>
		private static IntPtr CreateHandle(SegmentationMethod segmentationMethod)
		{
			IntPtr handle;
			int result = CVMetricLib.AQS12CreateSegmentorForRangeMap((int)segmentationMethod, out handle);
			if (result < 0)
				throw CvbException.FromCvbResult(result, "Error creating range map segmentor");
			return handle;
		}

		/// <inheritdoc />
		public override Image FaceSegmentationFromPiece(ImagePlane rangeMapPlane)
		{
			// The AOI defaults to the full bounds of the plane's parent image.
			return FaceSegmentationFromPiece(rangeMapPlane, rangeMapPlane.Parent.Bounds); 
		}

		/// <inheritdoc />
		public override Image FaceSegmentationFromPiece(ImagePlane rangeMapPlane, Rect aoi)
		{
			IntPtr handle;
			// The segmentor's own Handle is passed, so the native segmentation uses the method
			// chosen at construction.
			int result = CVMetricLib.AQS12CreateFaceSegmentationImageFromRangeMapRect(rangeMapPlane.Parent.Handle, rangeMapPlane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, Handle, out handle);
			if (result < 0)
				throw CvbException.FromCvbResult(result, "Error getting label image");
			// The returned label image owns the new native handle.
			return Image.FromHandle(handle);
		}

		/// <inheritdoc />
		public override Point3Dd[] ExtractProjectedPointsFromPiece(ImagePlane rangeMapPlane)
		{
			// This delegates to the AOI overload, which this partial class inherits or defines
			// elsewhere, using the full image bounds.
			return ExtractProjectedPointsFromPiece(rangeMapPlane, rangeMapPlane.Parent.Bounds);
		}

		/// <inheritdoc />
		public override unsafe Point3Dd[] ExtractProjectedPointsFromPiece(ImagePlane rangeMapPlane, Rect aoi)
		{
			// One projected point per face of the piece, written by the native call.
			var points = new Point3Dd[12];
			fixed (Point3Dd* pointsPtr = points)
			{
				int result = CVMetricLib.AQS12ExtractProjectedPointsFromRangeMapRect(rangeMapPlane.Parent.Handle, rangeMapPlane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, Handle, (IntPtr)pointsPtr);
				if (result < 0)
					throw CvbException.FromCvbResult(result, "Error extracting projected points");
			}
			return points;
		}
	}
}
