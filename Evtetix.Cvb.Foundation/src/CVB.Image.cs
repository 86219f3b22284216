using System;
using System.Linq;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
	/// <summary>
	/// Provides extension methods for images.
	/// </summary>
	public static class ImageExtensions
	{
		/// <overloads>
		/// Fills the image with the given values.
		/// </overloads>
		/// <summary>
		/// Fills the image with the given scalar value.
		/// </summary>
		/// <param name="img">An image.</param>
		/// <param name="value">A scalar value.</param>
		public static void Init(this Image img, double value)
		{
			if (img == null)
				throw new ArgumentNullException("img");

			// One value is repeated per plane, for example value 5 on a three-plane image becomes
			// {5, 5, 5}.
			Init(img, Enumerable.Repeat(value, img.Planes.Count).ToArray());
		}

		/// <summary>
		/// Fills the image with the given values.
		/// </summary>
		/// <param name="img">An image.</param>
		/// <param name="values">Array of values.</param>
		/// <remarks>The values array needs to have at least the same items is the image has planes.</remarks>
		public static void Init(this Image img, double[] values)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			// The AOI defaults to the full image bounds.
			Init(img, img.Bounds, values);
		}


		/// <summary>
		/// Fills the AOI rectangle with the given scalar value.
		/// </summary>
		public static void Init(this Image img, Rect aoi, double value)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			Init(img, aoi, Enumerable.Repeat(value, img.Planes.Count).ToArray());
		}
		/// <summary>
		/// Fills the AOI rectangle with the given values.
		/// </summary>
		/// <param name="img">An image.</param>
		/// <param name="aoi">AOI to fill</param>
		/// <param name="values">Array of values.</param>
		/// <remarks>The values array needs to have at least the same items is the image has planes.</remarks>
		public static void Init(this Image img, Rect aoi, double[] values)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (values == null)
				throw new ArgumentNullException("values");
			// Extra values beyond the plane count are allowed and ignored; fewer values than
			// planes are rejected before any native call.
			if (values.Length < img.Planes.Count)
				throw new ArgumentException(string.Format(Properties.Messages.InsufficientData, "arithmetic operation"), "values");

			// The fill happens in place on img; no new image is created.
			Processing.StandardProcessing(img, () => FoundationLib.InitializeImageRect(img.Handle, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, values));
		}

		/// <summary>
		/// Returns a valid ROIs by intersecting rectangular area of interest %AOI with an area of interest %aoi.
		/// </summary>
		/// <remarks>
		/// See the sample for "Operations / Yuv Convert Extract ROI" for more information.
		/// </remarks>
		public static Image SubImage(this Image img, Area2D aoi)
		{
			return SubImage(img, aoi, Interpolation.Linear);
		}

		/// <summary>
		/// Returns a valid ROIs by intersecting rectangular area of interest %AOI with an area of interest %aoi.
		/// </summary>
		public static Image SubImage(this Image img, Area2D aoi, Interpolation interpolation)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			// The handle is used inside the delegate, so a disposed image is rejected first.
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// Interpolation is passed as its integer value, and the result is a new image.
			return Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.AreaSubImage(img.Handle, aoi, (int)interpolation, out x); });
		}
	}
}
