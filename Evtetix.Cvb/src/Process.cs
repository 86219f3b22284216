using System;
using System.Diagnostics;

using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Static class of extensions providing image-based methods
	/// </summary>
	public static class Process
	{
		#region --- Fundamental image operations ---

		/// <summary>
		/// Images with most popular affine methods (moving, scaling, rotation, deskewing).
		/// </summary>
		/// <param name="img">Image to transform.</param>
		/// <param name="m">The affine transformation to use.</param>
		public static Image AffineTransform(this Image img, AffineMatrix2D m)
		{
			// Transforms the whole image area.
			return AffineTransform(img, m, new Area2D(img.Bounds));
		}

		/// <summary>
		/// Images with most popular affine methods (moving, scaling, rotation, deskewing).
		/// </summary>
		/// <param name="img">Image to transform.</param>
		/// <param name="m">The affine transformation to use.</param>
		/// <param name="a">The area to transform</param>
		public static Image AffineTransform(this Image img, AffineMatrix2D m, Area2D a)
		{
			// m and a are passed by ref, but they are the lambda's captured copies, so the
			// caller's variables are not changed by the native call.
			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.CreateAreaAffineTransformedImage(img.Handle, ref m, ref a, out x));
		}

		/// <summary>
		/// Transforms an image with the given linear transformation matrix.
		/// </summary>
		/// <param name="img">Image to transform.</param>
		/// <param name="m">The matrix to use.</param>
		public static Image LinearTransform(this Image img, Matrix2D m)
		{
			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.CreateMatrixTransformedImageEx(img.Handle, m, out x));
		}

		/// <summary>
		///  Converts an image to 8-bit bit-depth. Pixel-values will be forced into the range 0..+255.
		///  When a collective conversion is performed, the overall image data is examined and rescaled to
		///  be color-correct in the relation of the subimages.
		///  When a individual conversion is performed, the data of each subimage is examined and rescaled
		///  so that each subimage will make use of the full 8-bit range.
		/// </summary>
		/// <param name="img">Image to transform.</param>
		/// <param name="collective">If to be collective.</param>
		public static Image MapTo8Bit(this Image img, bool collective)
		{
			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.MapTo8Bit(img.Handle, collective, out x));
		}

		/// <summary>
		/// Converts an image to 8-bit bit-depth with collective interpretation.
		/// </summary>
		/// <param name="img">Image to transform.</param>
		///<remarks>No remarks.<seealso cref="MapTo8Bit(Image,bool)"/></remarks>
		public static Image MapTo8Bit(this Image img)
		{
			// Collective mapping keeps the relative intensities between the subimages.
			return MapTo8Bit(img, true);
		}

		/// <summary>
		/// Normalize intensity of the image to the interval targetMin .... targetMax.
		/// </summary>
		/// <param name="img">Image to transform.</param>
		/// <param name="targetMin">Minimum target value</param>
		/// <param name="targetMax">Maximum target value</param>
		public static Image NormalizeMinMax(this Image img, double targetMin, double targetMax)
		{
			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.CreateNormalizedImage(img.Handle, 1 /* CVB_NORMALIZE_MINMAX */, targetMin, targetMax, out x));
		}

		/// <summary>
		/// Normalize intensity of the image to the targetMean.... targetVariance.
		/// </summary>
		/// <param name="img">Image to transform.</param>
		/// <param name="targetMean">Mean target value</param>
		/// <param name="targetVariance">Variance target value</param>
		public static Image NormalizeMeanVariance(this Image img, double targetMean, double targetVariance)
		{
			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.CreateNormalizedImage(img.Handle, 0 /* CVB_NORMALIZE_MEANVARIANCE */, targetMean, targetVariance, out x));
		}

		/// <summary>
		///  Converts an image to polar coordinates over the full circle (0 to 360 degrees).
		/// </summary>
		/// <param name="img">Image to transform.</param>
		/// <param name="center">Center the polar transform.</param>
		/// <param name="innerRadius">Inner radius of the transform.</param>
		/// <param name="outerRadius">Outer radius of the transform.</param>
		///<remarks>No remarks.<seealso cref="PolarTransform(Image,Point2Dd,double,double,Angle,Angle)"/></remarks>
		public static Image PolarTransform(this Image img, Point2Dd center, double innerRadius, double outerRadius)
		{
			// Start 0 and total 360 degrees cover the full circle.
			return PolarTransform(img, center, innerRadius, outerRadius, Angle.FromDegrees(0), Angle.FromDegrees(360));
		}

		/// <summary>
		///  Converts an image to polar coordinates. When the zero element is outside the image, the outside parts
		///  will be filled with (the examined minimum value of the original image - 3)
		/// </summary>
        /// <param name="img">Image to transform.</param>
		/// <param name="center">Center the polar transform.</param>
		/// <param name="innerRadius">Inner radius of the transform.</param>
		/// <param name="outerRadius">Outer radius of the transform.</param>
		/// <param name="startAngle">Angle where sets in the transform.</param>
		/// <param name="totalAngle">Angle range of the transform.</param>
		///<remarks>No remarks.<seealso cref="InversePolarTransform(Image,Angle,double)"/></remarks>
		public static Image PolarTransform(this Image img, Point2Dd center, double innerRadius, double outerRadius, Angle startAngle, Angle totalAngle)
		{
			// The radii are sorted before the call, so swapped arguments still work: inner 50 with
			// outer 20 sends 20 and 50. Angles are passed in degrees.
			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.CreatePolarImageEx(img.Handle, center.X, center.Y, startAngle.Deg, totalAngle.Deg,  Math.Min(innerRadius, outerRadius), Math.Max(innerRadius, outerRadius), out x));
		}

		/// <summary>
		///  Converts an inversely polar transformed image back into normal rectangular coordinates.
		/// </summary>
        /// <param name="img">Image to transform.</param>
		/// <param name="startAngle">Angle where sets in the transform.</param>
		/// <param name="innerRadius">Inner radius of the transform.</param>
		///<remarks>No remarks.<seealso cref="PolarTransform(Image,Point2Dd,double,double,Angle,Angle)"/></remarks>
		public static Image InversePolarTransform(this Image img, Angle startAngle, double innerRadius)
		{
			// Angles are passed in degrees; no center is given here, unlike the overload that
			// writes into an existing image.
			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.CreateInversePolarImage(img.Handle, startAngle.Deg, innerRadius, out x));
		}

		/// <summary>
		/// (Inverse) Polar Transformation.
		/// </summary>
        /// <param name="imgSrc">Source image to transform.</param>
		/// <param name="center">Center the polar transform.</param>
		/// <param name="startAngle">Angle where sets in the transform.</param>
		/// <param name="innerRadius">Inner radius of the transform.</param>
		/// <param name="imgDst">Destination image about which the result is transfered.</param>
		///<remarks>No remarks.<seealso cref="InversePolarTransform(Image,Angle,double)"/></remarks>
		public static void InversePolarTransform(this Image imgSrc, Point2Dd center, Angle startAngle, double innerRadius, Image imgDst)
		{
			var result = ImgLib.InversePolarTransform(imgSrc.Handle, center.X, center.Y, startAngle.Deg, innerRadius, imgDst.Handle);
			if (!result)
			{
			    Evtetix.Cvb.Utilities.SystemInfo.ThrowLastError(true);
			}
			// Listeners on imgDst are notified after the native call has written into it.
			imgDst.RaisePixelContentChanged();
		}

		/// <summary>
		/// Calculates the flatfield correction of the Source image.
		/// </summary>
		/// <param name="imgSrc">Source image to transform.</param>
        /// <param name="imgFlat">Image about which the result is transfered.</param>
		/// <param name="gain">Intesity correction factor.</param>
		public static Image FlatfieldCorrection(this Image imgSrc, Image imgFlat, double gain)
		{
			// Runs without a dark reference.
			return FlatfieldCorrection(imgSrc, imgFlat, null, gain);
		}

        /// <summary>
        /// Calculates the flatfield correction of the Source image.
        /// </summary>
        /// <param name="imgSrc">Source image to transform.</param>
        /// <param name="imgFlat">Image about which the result is transfered.</param>
		/// <param name="imgDark">Dark references.</param>
        /// <param name="gain">Intesity correction factor.</param>
        public static Image FlatfieldCorrection(this Image imgSrc, Image imgFlat, Image imgDark, double gain)
        {
            // A null dark image is sent as a zero handle.
            return Processing.BoolProcessingImg(imgSrc, (out IntPtr x) => ImgLib.CreateFlatfieldCorrectedImage(imgSrc.Handle, imgFlat.Handle, imgDark == null ? IntPtr.Zero : imgDark.Handle, gain, out x));
        }

		/// <summary>
		/// Calculates the differenece of the Source image heigh.
		/// </summary>
		/// <param name="rangeMap1">Range Image.</param>
		/// <param name="rangeMap2">Range Image.</param>
		public static Image DifferenceMap(Image rangeMap1, Image rangeMap2)
		{
            // Not an extension method; both maps are validated before any native call.
            if (rangeMap1 is null)
                throw new ArgumentNullException(nameof(rangeMap1));
			if (rangeMap1.IsDisposed)
				throw new ObjectDisposedException(nameof(rangeMap1));
			if (rangeMap2 is null)
				throw new ArgumentNullException(nameof(rangeMap2));
			if (rangeMap2.IsDisposed)
				throw new ObjectDisposedException(nameof(rangeMap2));

			var result = CVCore3DLib.CreateDifferenceMap(rangeMap1.Handle, rangeMap2.Handle, out var y);
			// A negative result is an error code and goes into the exception; zero or positive
			// counts as success.
			if (result < 0)
			{
				throw CvbException.FromCvbResult(result, "Error creating difference map");
			}
			// The new handle is wrapped in an Image.
			return Image.FromHandle(y);
		}

		/// <summary>
		/// Fills gaps in the image with specified options
		/// </summary>
        /// <param name="plane">The plane to use</param>
        /// <param name="options">Options describing the gap filling</param>
		public static unsafe void FillGaps(ImagePlane plane, GapFillingOptions options)
		{
			if (plane.Parent.IsDisposed)
			{
				// nameof(plane.Parent) yields "Parent" as the reported name.
				throw new ObjectDisposedException(nameof(plane.Parent));
			}

			// &options is the address of the by-value parameter copy on this method's stack, so it
			// is valid only during this call and the caller's struct is never changed.
			if (CVCore3DLib.RangeMapFillGaps(new IntPtr(&options), plane.Parent.Handle) < 0)
			{
				Evtetix.Cvb.Utilities.SystemInfo.ThrowLastError(true);
			}
		}
		#endregion

	}
}
