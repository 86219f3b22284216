using System;
using System.Linq;
using Cvb = Evtetix.Cvb;
using Evtetix.Cvb.Foundation;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
	/// <summary>
	/// Provides Cvb.Metric functions.
	/// </summary>
	public static class Metric
	{
		/// <overloads>
		/// Creates a calibrator for intrinsic calibration.
		/// </overloads>
		/// <summary>
		/// Creates a calibrator for intrinsic calibration, using AQS-12 method. It works from whole AOI.
		/// </summary>
		/// <param name="rangeMapPlane">Plane used as depth map.</param>
		/// <param name="segmentor">Calibration segmentor, applicable to AQS-9 and AQS-12 pieces.</param>
		/// <param name="config">Calibration configuration.</param>
		/// <param name="residuals">Residuals of calibration.</param>
		/// <returns>A calibrator that may be used in other methods.</returns>
		/// <remarks>
		/// See the sample for "Metrology AQS-12 / AQS-9 Intrinsic Calibration" for more information.
		/// </remarks>
		public static LaserPlaneHomographyCalibrator3D CalibratorFromAqs12Piece(ImagePlane rangeMapPlane, AQS12RangeMapSegmentor segmentor, CalibrationConfiguration config, out Point3Dd[] residuals)
		{
			// The whole image bounds are taken from the plane's parent, so rangeMapPlane must not
			// be null; this overload does not check it before dereferencing.
			return CalibratorFromAqs12Piece(rangeMapPlane, segmentor, config, out residuals, rangeMapPlane.Parent.Bounds);
		}

		/// <summary>
		/// Creates a calibrator for intrinsic calibration, using AQS-12 method. It works from given AOI.
		/// </summary>
		/// <param name="rangeMapPlane">Plane used as depth map.</param>
		/// <param name="segmentor">Calibration segmentor, applicable to AQS-9 and AQS-12 pieces.</param>
		/// <param name="config">Calibration configuration.</param>
		/// <param name="residuals">Residuals of calibration.</param>
		/// <param name="aoi">AOI where the AQS-12 piece is located.</param>
		/// <returns>A calibrator that may be used in other methods.</returns>
		/// <remarks>
		/// See the sample for "Metrology AQS-12 / AQS-9 Intrinsic Calibration" for more information.
		/// </remarks>
		public static unsafe LaserPlaneHomographyCalibrator3D CalibratorFromAqs12Piece(ImagePlane rangeMapPlane, AQS12RangeMapSegmentor segmentor, CalibrationConfiguration config, out Point3Dd[] residuals, Rect aoi)
		{
			if (segmentor == null)
				throw new ArgumentNullException("segmentor");
			if (config == null)
				throw new ArgumentNullException("config");
			// The native call writes twelve residual points into this buffer, so its length must
			// stay at 12 to match what the library fills.
			residuals = new Point3Dd[12];
			IntPtr handle;
			// Pinning keeps the array from moving while the native code writes through the raw
			// pointer; the pointer is only valid inside this block.
			fixed (Point3Dd* residualsPtr = residuals)
			{
				// The AOI is passed as its four edges rather than as a Rect, so Left, Top, Right
				// and Bottom must already be in image coordinates.
				int result = CVMetricLib.AQS12CreateIntrinsicCalibratorFromPieceRect(rangeMapPlane.Parent.Handle, rangeMapPlane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, segmentor.Handle, config.Handle, out handle, (IntPtr)residualsPtr);
				// Negative results are errors; zero and positive values are treated as success.
				if (result < 0)
					throw CvbException.FromCvbResult(result, "Error creating intrinsic calibrator");
			}
			// ShareObject.No hands ownership of the new native handle to the returned object. The
			// cast throws InvalidCastException if the handle does not wrap a laser plane
			// homography calibrator.
			return (LaserPlaneHomographyCalibrator3D)Calibrator3D.FromHandle(handle, ShareObject.No);
		}

		/// <overloads>
		/// Calculates the correction of laser plane inclination of profile.
		/// </overloads>
		/// <summary>
		/// Calculates the correction of laser plane inclination of profile from point cloud where AQS-12 piece, using AQS-12 method.
		/// </summary>
		/// <param name="cloud">A dense point cloud profile containing the AQS-12 piece.</param>
		/// <param name="segmentor">AQS-12 segmentor.</param>
		/// <param name="config">Calculation configuration.</param>
		/// <param name="residuals">Residuals of calculation.</param>
		/// <returns>A tuple that the first item is the 3D affine matrix of transformation and the second item is the transformation parameters. The transformation parameters only valid for CalculationMethod.TransformationParameters.</returns>
		/// <remarks>
		/// See the sample for "Metrology AQS-12 / AQS-9 Calculation (Scan / Flat) / Profile" for more information.
		/// </remarks>
		public static Tuple<AffineMatrix3D, AffineTransformationParameters?> CalculateCorrectionOfLaserPlaneInclinationFromAqs12Piece(DensePointCloud cloud, AQS12DensePointCloudSegmentor segmentor, CalibrationConfiguration config, out Point3Dd[] residuals)
		{
			if (cloud == null)
				throw new ArgumentNullException("cloud");
			// The default AOI covers the whole lattice from the origin, for example a 640 by 480
			// lattice gives Left 0, Top 0, Width 640, Height 480.
			var latticeSize = cloud.LatticeSize;
			return CalculateCorrectionOfLaserPlaneInclinationFromAqs12Piece(cloud, segmentor, config, out residuals, new Rect { Width = latticeSize.Width, Height = latticeSize.Height });
		}

		/// <summary>
		/// Calculates the correction of laser plane inclination of profile from point cloud where AQS-12 piece, using AQS-12 method from given AOI.
		/// </summary>
		/// <param name="cloud">A dense point cloud profile containing the AQS-12 piece.</param>
		/// <param name="segmentor">AQS-12 segmentor.</param>
		/// <param name="config">Calculation configuration.</param>
		/// <param name="residuals">Residuals of calculation.</param>
		/// <param name="aoi">AOI where the AQS-12 piece is located.</param>
		/// <returns>A tuple that the first item is the 3D affine matrix of transformation and the second item is the transformation parameters. The transformation parameters only valid for CalculationMethod.TransformationParameters.</returns>
		/// <remarks>
		/// See the sample for "Metrology AQS-12 / AQS-9 Calculation (Scan / Flat) / Profile" for more information.
		/// </remarks>
		public static unsafe Tuple<AffineMatrix3D, AffineTransformationParameters?> CalculateCorrectionOfLaserPlaneInclinationFromAqs12Piece(DensePointCloud cloud, AQS12DensePointCloudSegmentor segmentor, CalibrationConfiguration config, out Point3Dd[] residuals, Rect aoi)
		{
			if (cloud == null)
				throw new ArgumentNullException("cloud");
			if (segmentor == null)
				throw new ArgumentNullException("segmentor");
			if (config == null)
				throw new ArgumentNullException("config");
			// The buffer is sized for the twelve residuals the native call writes.
			residuals = new Point3Dd[12];
			fixed (Point3Dd* residualsPtr = residuals)
			{
				AffineMatrix3D transform;
				AffineTransformationParameters parameters;
				int result = CVMetricLib.AQS12CalculateCorrectionOfLaserPlaneInclinationWithParamsFromPieceRect(cloud.Handle, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, segmentor.Handle, config.Handle, out transform, out parameters, (IntPtr)residualsPtr);
				if (result < 0)
					throw CvbException.FromCvbResult(result, "Error calculating correction of laser plane inclination from piece");
				// A NaN inclination marks the parameters as not computed, which happens for
				// calculation methods other than TransformationParameters. In that case the caller
				// gets null instead of meaningless values.
				if (double.IsNaN(parameters.InclinationX))
					return Tuple.Create(transform, (AffineTransformationParameters?)null);
				else
					return Tuple.Create(transform, (AffineTransformationParameters?)parameters);
			}
		}

		/// <overloads>
		/// Calculates the rigid body transformation.
		/// </overloads>
		/// <summary>
		/// Calculates the rigid body transformation from point cloud where AQS-12 piece, using AQS-12 method.
		/// </summary>
		/// <param name="cloud">A dense point cloud profile containing the AQS-12 piece.</param>
		/// <param name="segmentor">AQS-12 segmentor.</param>
		/// <param name="piece">AQS-12 piece metadata.</param>
		/// <param name="residuals">Residuals of calculation</param>
		/// <returns>A tuple that the first item is the 3D affine matrix of transformation and the second item is the transformation parameters.</returns>
		/// <remarks>
		/// See the sample for "Metrology AQS-12 / AQS-9 Calculation (Scan / Flat) / Profile" for more information.
		/// </remarks>
		public static Tuple<AffineMatrix3D, AffineTransformationParameters> CalculateRigidBodyTransformationFromAqs12Piece(DensePointCloud cloud, AQS12DensePointCloudSegmentor segmentor, AQS12Piece piece, out Point3Dd[] residuals)
		{
			if (cloud == null)
				throw new ArgumentNullException("cloud");
			// As in the inclination overload, the default AOI starts at the origin and spans the
			// full lattice.
			var latticeSize = cloud.LatticeSize;
			return CalculateRigidBodyTransformationFromAqs12Piece(cloud, segmentor, piece, out residuals, new Rect { Width = latticeSize.Width, Height = latticeSize.Height });
		}

		/// <summary>
		/// Calculates the rigid body transformation from point cloud where AQS-12 piece, using AQS-12 method from given AOI.
		/// </summary>
		/// <param name="cloud">A dense point cloud profile containing the AQS-12 piece.</param>
		/// <param name="segmentor">AQS-12 segmentor.</param>
		/// <param name="piece">AQS-12 piece metadata.</param>
		/// <param name="residuals">Residuals of calculation</param>
		/// <param name="aoi">AOI where the AQS-12 piece is located.</param>
		/// <returns>A tuple that the first item is the 3D affine matrix of transformation and the second item is the transformation parameters.</returns>
		/// <remarks>
		/// The ReferencePoints and TopBasePlaneDistance values of AQS-12 Piece must be calculated already in order to use to use this method.
		/// 
		/// See the sample for "Metrology AQS-12 / AQS-9 Calculation (Scan / Flat) / Profile" for more information.
		/// </remarks>
		public static unsafe Tuple<AffineMatrix3D, AffineTransformationParameters> CalculateRigidBodyTransformationFromAqs12Piece(DensePointCloud cloud, AQS12DensePointCloudSegmentor segmentor, AQS12Piece piece, out Point3Dd[] residuals, Rect aoi)
		{
			if (cloud == null)
				throw new ArgumentNullException("cloud");
			if (segmentor == null)
				throw new ArgumentNullException("segmentor");
			if (piece == null)
				throw new ArgumentNullException("piece");
			residuals = new Point3Dd[12];
			fixed (Point3Dd* residualsPtr = residuals)
			{
				AffineMatrix3D transform;
				AffineTransformationParameters parameters;
				// The piece's ReferencePoints and TopBasePlaneDistance are read directly, so they
				// must be filled in before this call.
				int result = CVMetricLib.AQS12CalculateRigidBodyTransformationWithParamsFromPieceRect(cloud.Handle, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, segmentor.Handle, piece.ReferencePoints, piece.TopBasePlaneDistance, out transform, out parameters, (IntPtr)residualsPtr);
				if (result < 0)
					throw CvbException.FromCvbResult(result, "Error calculating correction of laser plane inclination from piece");
				// Unlike the inclination correction, the parameters are always returned here, with
				// no NaN check.
				return Tuple.Create(transform, parameters);
			}
		}

		/// <summary>
		/// Calculates the affine transformation of the given reference points and measured points.
		/// </summary>
		/// <param name="referencePoints">Reference points.</param>
		/// <param name="measuredPoints">Measured points.</param>
		/// <returns>The affine transformation of the scan correction.</returns>
		/// <remarks>At least four pairs of points need to be given.</remarks>
		public static unsafe AffineMatrix3D CalculateAffineTransformation(Point3Dd[] referencePoints, Point3Dd[] measuredPoints)
		{
			if (referencePoints == null)
				throw new ArgumentNullException("referencePoints");
			if (measuredPoints == null)
				throw new ArgumentNullException("measuredPoints");
			int count = referencePoints.Length;
			// Four point pairs is the minimum accepted for a 3D affine fit.
			if (count < 4)
				throw new ArgumentException("At least 4 points are needed");
			// Points are matched by index, so both arrays must have the same length; count is
			// taken from referencePoints only.
			if (count != measuredPoints.Length)
				throw new ArgumentException("Reference points and measured points need to be the same amount");

			AffineMatrix3D transform;
			// Both arrays stay pinned for the whole native call, so the pointers stay valid while
			// it reads them.
			fixed (Point3Dd* referencePtr = referencePoints)
			{
				fixed (Point3Dd* measuredPtr = measuredPoints)
				{
					int result = CVMetricLib.CalculateAffineTransformation((IntPtr)referencePtr, (IntPtr)measuredPtr, count, out transform);
					if (result < 0)
						throw CvbException.FromCvbResult(result, "Error calculating rigid body transformation");
				}
			}
			return transform;
		}
	}
}
