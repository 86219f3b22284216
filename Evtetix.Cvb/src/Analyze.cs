using System;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Runtime.InteropServices.Miscellaneous;

namespace Evtetix.Cvb {
	/// <summary>
	/// Provides access to CVB Analysis-Combinator library methods
	/// </summary>
	public static class Analyze {
		/// <summary>
		/// Creates a histogram of a monochrome image plane.
		/// </summary>
		/// <param name="plane">The plane to create a histogram for.</param>
		/// <exception cref="System.ArgumentNullException">plane.Parent is null</exception>
		public static int[] Histogram(this ImagePlane plane) {
			return Histogram(plane, 1.0);
		}

		/// <summary>
		/// Creates a histogram of a monochrome image plane.
		/// </summary>
		/// <param name="plane">The image plane.</param>
		/// <param name="density">The density.</param>
		/// <exception cref="System.ArgumentNullException">plane.Parent is null</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The <paramref name="density"/> is invalid.</exception>
		public static int[] Histogram(this ImagePlane plane, double density) {
			// The default area is the whole parent image, in the parent's coordinate system.
			return Histogram(plane, new Area2D(plane.Parent.Bounds, plane.Parent.CoordinateSystem), density);
		}

		/// <summary>
		/// Creates a histogram of a monochrome image plane.
		/// </summary>
		/// <param name="plane">The image plane.</param>
		/// <param name="aoi">The area to to be analyzed.</param>
		/// <exception cref="System.ArgumentNullException">plane.Parent is null</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The <paramref name="aoi"/> is invalid.</exception>
		public static int[] Histogram(this ImagePlane plane, Area2D aoi) {
			return Histogram(plane, aoi, 1.0);
		}

		/// <summary>
		/// Creates a histogram of a monochrome image plane.
		/// </summary>
		/// <param name="plane">The image plane.</param>
		/// <param name="aoi">The area to to be analyzed.</param>
		/// <param name="density">The density.</param>
		/// <exception cref="System.ArgumentNullException">plane.Parent is null</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The <paramref name="aoi"/> is invalid, or <paramref name="density"/> is invalid.</exception>
		public static int[] Histogram(this ImagePlane plane, Area2D aoi, double density) {
			if (plane.Parent == null) throw new ArgumentNullException("Parent");
			if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);
			// Density must lie in [0, 1]. The native call takes it as an integer per-mille value,
			// truncated: 0.5 becomes 500, 1.0 becomes 1000 and 0.0004 becomes 0.
			if (density < 0.0 || density > 1.0) throw new ArgumentOutOfRangeException(String.Format(Cvb.Properties.Messages.ValueOutOfRange, 0.0, "density", 1.0));

			// Only 8-bit unsigned planes are accepted, which is what lets a fixed 256-bin result
			// give exactly one bin per gray value.
			if (plane.DataType.BitsPerPixel != 8 || !plane.DataType.IsUnsignedInteger) throw CvbException.FromCvbResult((int)CvbError.ImageTypeMismatch);

			// The caller allocates the array and the native call fills it in place.
			int[] histogram = new int[256];
			if (!ImgLib.ImageHistogram(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, histogram)) throw CvbException.FromCvbResult((int)CvbError.PluginError);

			return histogram;
		}

		/// <summary>
		/// Finds the local maxima in a Mono8 image.
		/// Searches for the g-values, which are bigger than all the surrounding values and above a threshold.
		/// </summary>
		/// <param name="plane">The plane.</param>
		/// <param name="locality">if set to 3  3x3,5=5x5 filter.</param>
		/// <param name="threshold">The threshold.</param>
		public static LocalMaximum[] FindLocalMaxima(this ImagePlane plane, int locality, double threshold) {
			// The default search area is the full parent image bounds.
			return FindLocalMaxima(plane, locality, threshold, plane.Parent.Bounds);
		}

		/// <summary>
		/// Finds the local maxima in a Mono8 image in a specified AOI.
		/// Searches for the g-values, which are bigger than all the surrounding values and above a threshold.
		/// </summary>
		/// <param name="plane">The plane.</param>
		/// <param name="locality">if set to 3  3x3,5=5x5 filter.</param>
		/// <param name="threshold">The threshold.</param>
		/// <param name="aoi">The area of interest.</param>
		public static LocalMaximum[] FindLocalMaxima(this ImagePlane plane, int locality, double threshold, Rect aoi) {
			if (plane.Parent == null) throw new ArgumentNullException("plane.Parent");
			if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);

			// reserve a point list to be filled with the results of SearchLocalMaxima
			IntPtr handle = IntPtr.Zero;
			try {
				// The Rect is handed over as its left, top, right and bottom edges.
				if (!ImgLib.FindMaximaEx(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, locality, threshold, out handle)) throw CvbException.FromCvbResult((int)CvbError.PluginError);

				// create preallocated point list object
				return Runtime.InteropServices.PixelListConversion.ToLocalMaxima(handle);
			}
			finally {
				ImgLib.ReleaseObject(ref handle);
			}
		}

		/// <summary>
		/// Advanced local maxima search in a Mono8 image plane.
		/// Enables sub-pixel maxima resolution in different modes.
		/// </summary>
		/// <param name="locality">Defines how the current pixel value must be bigger than the surrounding values.</param>
		public static LocalMaximum[] FindLocalMaxima(this ImagePlane plane, int locality, double threshold, SubPixelMode mode, Neighborhood radius) {
			return FindLocalMaxima(plane, locality, threshold, plane.Parent.Bounds, mode, radius);
		}

		/// <summary>
		/// Advanced local maxima search in a Mono8 image AOI.
		/// Enables sub-pixel maxima resolution in different modes.
		/// </summary>
		/// <param name="locality">Defines how the current pixel value must be bigger than the surrounding values.</param>
		public static LocalMaximum[] FindLocalMaxima(this ImagePlane plane, int locality, double threshold, Rect aoi, SubPixelMode mode, Neighborhood radius) {
			if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);

			//the parabolic maxima is only possible with 3x3 pixel neighborhood
			if (mode == SubPixelMode.ParabolicFast && radius != Neighborhood.Use3x3) throw new InvalidOperationException(string.Format(Cvb.Properties.Messages.InvalidCombination, mode.ToString(), radius.ToString()));

			// reserve a point list to be filled with the results of findSubPixelMaxima
			IntPtr handle = IntPtr.Zero;
			try {
				// Mode and radius are passed as their integer enum values, so those numbers must
				// match what the native function expects.
				if (!ImgLib.FindSubPixelMaxima(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, locality, threshold, (int)mode, (int)radius, out handle)) throw CvbException.FromCvbResult((int)CvbError.PluginError);

				// create preallocated point list object:
				return Runtime.InteropServices.PixelListConversion.ToLocalMaxima(handle);
			}
			finally {
				ImgLib.ReleaseObject(ref handle);
			}
		}
	}
}
