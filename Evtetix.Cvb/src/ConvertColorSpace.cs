using System;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb {
	/// <summary>
	/// Class to handle color space conversions
	/// </summary>
	public static class ConvertColorSpace {
		/// <summary>
		/// Converts to monochromatic image representation
		/// </summary>
		/// <param name="img">Image in ColorModel RGB representation</param>
		/// <param name="conversion">Conversion flag</param>
		/// <returns>Monochromatic conversion of the image</returns>
		public static Image ToMono(Image img, MonochromeConversion conversion) {
			switch (conversion) {
			case MonochromeConversion.EqualWeights:
				// Each weight is one third, written to 15 digits, so the three sum to
				// 0.999999999999999 rather than exactly 1.
				return ToMono(img, 0.333333333333333, 0.333333333333333, 0.333333333333333);
			case MonochromeConversion.PerceptiveWeights:
			// Any value not listed falls back to the perceptive weights.
			default:
				return ToMono(img);
			}
		}

		/// <summary>
		/// Converts to monochromatic image representation.
		/// </summary>
		/// <param name="img">Image in ColorModel RGB representation</param>
		/// <returns>Monochromatic conversion of the image</returns>
		public static Image ToMono(Image img) {
			if (img == null) throw new ArgumentNullException("img");

			// Mono input returns a clone, so the caller gets a separate image from either branch.
			// The default weights 0.299, 0.587 and 0.114 sum to 1.0.
			if (img.ColorModel == ColorModel.Mono || img.ColorModel == ColorModel.MonoGuess) return img.Clone();

			// default monochrom conversion weights
			return ToMono(img, 0.299, 0.587, 0.114);
		}

		/// <summary>
		/// Converts to monochromatic image representation
		/// </summary>
		///	<param name="img">Image in ColorModel RGB representation</param>
		///	<param name="weightR">weighting factor for red color channel</param>
		///	<param name="weightG">weighting factor for green color channel</param>
		///	<param name="weightB">weighting factor for blue color channel</param>
		///	<returns>Monochromatic conversion of the image</returns>
		public static Image ToMono(Image img, double weightR, double weightG, double weightB) {
			if (img == null) throw new ArgumentNullException("img");

			// For mono input the given weights are ignored.
			if (img.ColorModel == ColorModel.Mono || img.ColorModel == ColorModel.MonoGuess) return img.Clone();

			// fill coefficient array with weighting factors for red, green and blue
			var coefficients = new double[4] { weightR, weightG, weightB, 0 };

			return Processing.BoolProcessingImg(img, (out IntPtr handle) => ImgLib.CreateColorTransform(img.Handle, (int)ConversionType.MonoDestination, false, coefficients, out handle));
		}


		/// <summary>
		/// Converts an rgb image to an 3 channel feature img mono, hue and saturation
		/// </summary>
		///	<param name="img">Image in ColorModel RGB representation</param>
		public static Image ToRichColorFeatures(Image img) {

			if (img == null)
				throw new ArgumentNullException("img");

			// Only RGB and RGBGuess models with identical plane data types are accepted. Anything
			// else fails before the native call.
			if (img.ColorModel != ColorModel.RGB && img.ColorModel != ColorModel.RGBGuess)
				throw new ArgumentException(Messages.ImageFormatNotSupported);

			if (!img.Planes.DataTypesIdentical)
				throw new ArgumentException(Messages.ImageFormatNotSupported);

			return Processing.BoolProcessingImg(img, (out IntPtr x) => ImgLib.CreateColorFeatureImage(img.Handle, out x));
		}
	}
}
