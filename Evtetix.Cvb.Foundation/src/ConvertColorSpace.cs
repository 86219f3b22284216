using System;
using System.Runtime.CompilerServices;
using Evtetix.Cvb.Collections.Generic;

namespace Evtetix.Cvb.Foundation
{
	#region --- Enumerations ---
	#endregion
	
	/// <summary>
	/// Monochrome conversion options
	/// </summary>
	public enum MonochromeConversion 
	{
		/// <summary>
		/// Weighted equally for R,G and B, use 0.33333 : 0.33333 : 0.33333.
		/// </summary>
		Equal = 0,
		/// <summary>
		/// Using the CCTV standard of using 0.299 : 0.587 : 0.114.
		/// </summary>
		Cctv = 1,
	}

	#region --- Semi-hand-written methods ---
	public static class ConvertColorSpace
	{
		/// <summary>
		/// This struct contains the values of the color twist matrix.
		/// Each channel of the destination image is calculated form the channels in the source
		/// image as a weighted sum and with an additional constant:
		/// D_1 = A_11 * S_1 + A_12 * S_2 + A_13 * S_3 + A_14
		/// D_2 = A_21 * S_1 + A_22 * S_2 + A_23 * S_3 + A_24
		/// D_3 = A_31 * S_1 + A_32 * S_2 + A_33 * S_3 + A_34
		/// </summary>
		public struct ColorTwistMatrix
		{
			/// <summary>
			/// Weight for channel 1 to channel 1
			/// </summary>
			public double A11 { get; set; }
			/// <summary>
			/// Weight for channel 2 to channel 1
			/// </summary>
			public double A12 { get; set; }
			/// <summary>
			/// Weight for channel 3 to channel 1
			/// </summary>
			public double A13 { get; set; }
			/// <summary>
			/// Constant added to channel 1
			/// </summary>
			public double A14 { get; set; }
			/// <summary>
			/// Weight for channel 1 to channel 2
			/// </summary>
			public double A21 { get; set; }
			/// <summary>
			/// Weight for channel 2 to channel 2
			/// </summary>
			public double A22 { get; set; }
			/// <summary>
			/// Weight for channel 3 to channel 2
			/// </summary>
			public double A23 { get; set; }
			/// <summary>
			/// Constant added to channel 2
			/// </summary>
			public double A24 { get; set; }
			/// <summary>
			/// Weight for channel 1 to channel 3
			/// </summary>
			public double A31 { get; set; }
			/// <summary>
			/// Weight for channel 2 to channel 3
			/// </summary>
			public double A32 { get; set; }
			/// <summary>
			/// Weight for channel 3 to channel 3
			/// </summary>
			public double A33 { get; set; }
			/// <summary>
			/// Constant added to channel 3
			/// </summary>
			public double A34 { get; set; }
		}
		/// <summary>
		/// This function applies a so called color twist matrix to each pixel.
		/// Each channel of the destination image is calculated form the channels in the source
		/// image as a weighted sum and with an additional constant:
		/// 
		///  \f$D_1 = A_{11} \cdot S_1 + A_{12} \cdot S_2 + A_{13} \cdot S_3 + A_{14}\f$
		///  \f$D_2 = A_{21} \cdot S_1 + A_{22} \cdot S_2 + A_{23} \cdot S_3 + A_{24}\f$
		///  \f$D_3 = A_{31} \cdot S_1 + A_{32} \cdot S_2 + A_{33} \cdot S_3 + A_{34}\f$
		///  
		/// Please note that to preserve the values in the source image, there needs to be a final transformation
		/// that changes the value range back to [0..255].
		/// Therefore e.g. in the case of an identity matrix, the image is NOT transformed back to its original state
		/// but to the range [0..255]. E.g. a grayscale image will remain a (pseudo)grayscale image but print "full intensity"!
		/// </summary>
		public static Image TwistColors(Image /*!*/ img, Evtetix.Cvb.Foundation.ConvertColorSpace.ColorTwistMatrix matrix)
		{
			// The twelve fields are copied into locals so the anonymous delegate captures plain
			// doubles and not the struct parameter.
			double a11 = matrix.A11;
			double a12 = matrix.A12;
			double a13 = matrix.A13;
			double a14 = matrix.A14;
			double a21 = matrix.A21;
			double a22 = matrix.A22;
			double a23 = matrix.A23;
			double a24 = matrix.A24;
			double a31 = matrix.A31;
			double a32 = matrix.A32;
			double a33 = matrix.A33;
			double a34 = matrix.A34;
			// This method has no null or disposal check. A null img fails when img.Handle is read
			// inside the delegate, not with ArgumentNullException.
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ApplyColorTwistMatrix(img.Handle, a11, a12, a13, a14, a21, a22, a23, a24, a31, a32, a33, a34, out x); });
		}

		/// <summary>
		/// Convert a CVB image of a supported color model into RGB. Images that are in RGB already
		/// will be returned as a copy. Images in grayscale color model will be expanded into a grayscale RGB image.
		/// </summary>
		public static Image ToRGB(Image /*!*/ img)
		{
			// ToRGB treats an RGBGuess image as RGB, so it is returned as a copy.
			return ToRGBFrom(img, ColorModel.RGB);
		}

		/// <summary>
		/// Convert a CVB image of a supported color model into RGB. Images that are in RGB already
		/// will be returned as a copy. Images in grayscale color model will be expanded into a grayscale RGB image.
		/// </summary>
		public static Image ToRGBFrom(Image /*!*/ img, ColorModel assumedColorModel)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// Only RGBGuess is replaced by the assumed model. MonoGuess and every other model are
			// used as the image reports them.
			var colorModel = img.ColorModel;
			// If assumedColorModel is itself RGBGuess, the switch reaches the RGBGuess case and
			// returns a copy.
			if (colorModel == ColorModel.RGBGuess)
				colorModel = assumedColorModel;
			switch (colorModel)
			{
				// A mono image is expanded by using it three times as the planes of a new
				// three-plane image. CopyPixels gives the result its own pixel data.
				case ColorModel.MonoGuess:
				case ColorModel.Mono:
					return Image.FromImages(MappingOption.CopyPixels, new Image[]{img, img, img});
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return img.Copy();
				case ColorModel.YUV:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertYUVToRGB(img.Handle, out x); });
				// HSI and HSV share the same native HSV-to-RGB conversion.
				case ColorModel.HSI:
				case ColorModel.HSV:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertHSVToRGB(img.Handle, out x); });
				case ColorModel.YCbCr:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertYCbCrToRGB(img.Handle, out x); });
				case ColorModel.CieLUV:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertLUVToRGB(img.Handle, out x); });
				case ColorModel.CieLab:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertLabToRGB(img.Handle, out x); });
				case ColorModel.HLS:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertHLSToRGB(img.Handle, out x); });
				case ColorModel.YCC:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertYCCToRGB(img.Handle, out x); });
				case ColorModel.CieXYZ:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertXYZToRGB(img.Handle, out x); });
				// Any model without a case here throws InvalidCastException, for example a model
				// passed in as assumedColorModel that cannot be converted.
				default:
					throw new InvalidCastException();
			}
		}

		/// <summary>
		/// Convert an RGB image to an YUV image. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToYUV(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// The input's ColorModel is checked directly, so RGBGuess is taken as RGB and is not
			// first copied.
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToYUV(img.Handle, out x); });
				default:
					// Any other model goes through ToRGB first, and the result is converted again.
					// The intermediate RGB image is disposed once the result exists. If ToRGB has
					// no conversion for the model, its InvalidCastException is what reaches the
					// caller.
					using (var tmp = ToRGB(img))
						return ToYUV(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an YCbCr image. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToYCbCr(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToYCbCr(img.Handle, out x); });
				default:
					// Same two-step path as ToYUV. The temporary RGB image is disposed, and models
					// without an RGB conversion throw from ToRGB.
					using (var tmp = ToRGB(img))
						return ToYCbCr(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an CieXYZ image. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToCieXYZ(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToXYZ(img.Handle, out x); });
				default:
					// Same two-step path as ToYUV. A non-RGB input is converted to RGB, the
					// temporary image is disposed and the recursion ends after one level.
					using (var tmp = ToRGB(img))
						return ToCieXYZ(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an CieLUV image. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToCieLUV(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToLUV(img.Handle, out x); });
				default:
					// Same two-step path as ToYUV, through a temporary RGB image that is disposed
					// afterwards.
					using (var tmp = ToRGB(img))
						return ToCieLUV(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an CieLab image with 16-bit encoding. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToCieLab16(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					// The boolean argument chooses the Lab encoding. true is used here for 16-bit,
					// and ToCieLab8 passes false.
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToLab(img.Handle, true, out x); });
				default:
					// Same two-step path as ToYUV, keeping the 16-bit flag on the recursive call.
					using (var tmp = ToRGB(img))
						return ToCieLab16(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an CieLab image with 8-bit encoding. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToCieLab8(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToLab(img.Handle, false, out x); });
				default:
					// Same two-step path as ToYUV, keeping the 8-bit flag on the recursive call.
					using (var tmp = ToRGB(img))
						return ToCieLab8(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an Ycc image. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToYCC(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToYCC(img.Handle, out x); });
				default:
					// Same two-step path as ToYUV, through a temporary RGB image that is disposed
					// afterwards.
					using (var tmp = ToRGB(img))
						return ToYCC(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an Hls image. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToHLS(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToHLS(img.Handle, out x); });
				default:
					// Same two-step path as ToYUV, through a temporary RGB image that is disposed
					// afterwards.
					using (var tmp = ToRGB(img))
						return ToHLS(tmp);
			}
		}
		/// <summary>
		/// Convert an RGB image to an HSV image. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToHSV(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			switch (img.ColorModel)
			{
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToHSV(img.Handle, out x); });
				default:
					// Same two-step path as ToYUV. An HSV input is not returned as a copy: it goes
					// HSV to RGB and back to HSV.
					using (var tmp = ToRGB(img))
						return ToHSV(tmp);
			}
		}

		/// <summary>
		/// Convert an image to monochrome using one of the preset conversion weights. Please choose from:
		///  - MonochromeConversion.Equal: Weights each channel equally, converting from RGB to monochrome using 0.333 : 0.333 : 0.333
		///  - MonochromeConversion.Cctv: Weights each channel by the CCD-TV standard, converting from RGB to monochrome using 0.299 : 0.587 : 0.114
		/// </summary>
		public static Image ToMono(Image /*!*/ img, Evtetix.Cvb.Foundation.MonochromeConversion conversion)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// Only Equal is mapped to explicit weights. Cctv and any other enum value, including
			// undefined ones, take the standard conversion without error.
			switch (conversion)
			{
				case MonochromeConversion.Equal:
					// 1.0/3.0 is about 0.33333 for each channel, so the three weights add up to 1.
					return ToMono(img, 1.0/3.0, 1.0/3.0, 1.0/3.0);
				default:
					return ToMono(img);
			}
		}

		/// <summary>
		/// Convert an image to monochrome using the CCD-TV standard (0.299 : 0.587 : 0.114). Monochrome input images are
		/// returned as a copy. If the image is not in RGB already, then it will be converted to RGB first.
		/// </summary>
		public static Image ToMono(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// Mono input is copied, so the caller always owns a new image and may dispose it
			// separately from img.
			switch (img.ColorModel)
			{
				case ColorModel.MonoGuess:
				case ColorModel.Mono:
					return img.Copy();
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToGrayScaleStandard(img.Handle, out x); });
				default:
					// Non-RGB color input is converted to RGB first. The temporary image is
					// disposed after the gray result is made.
					using (var tmp = ToRGB(img))
						return ToMono(tmp);
			}
		}

		/// <summary>
		/// Convert an image to monochrome using a custom weighting, eg 0.3333 : 0.3333 : 0.3333
		/// </summary>
		public static Image ToMono(Image /*!*/ img, double weightR, double weightG, double weightB)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// Mono input is copied as it is and the custom weights are ignored.
			switch (img.ColorModel)
			{
				case ColorModel.MonoGuess:
				case ColorModel.Mono:
					return img.Copy();
				case ColorModel.RGBGuess:
				case ColorModel.RGB:
					// The weights go to the native call unchanged. No range check or normalization
					// is done here.
					return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertRGBToGrayScale(img.Handle, weightR, weightG, weightB, out x); });
				default:
					using (var tmp = ToRGB(img))
						return ToMono(tmp, weightR, weightG, weightB);
			}
		}
		/// <summary>
		/// Swap the order of the channels in a multi channel image to store colors in a different color model.
		/// The new channel order is given by the new arrangement: e.g.the image has planes p1, p2 and p3.
		/// Specifying an arratement of {0, 2, 1} will result in an image with planes p1, p3 and p2.
		/// Usually this function is used for converting RGB images to BGR images as BGR images are better supported.
		/// </summary>
		public static Image SwapChannels(Image /*!*/ img, int[] /*!*/ newArrangement)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			if (newArrangement == null)
				throw new ArgumentNullException("newArrangement");
			// The arrangement must have at least one entry per plane. Extra entries are allowed.
			// For a three-plane image, {0, 2} throws and {0, 2, 1} passes.
			if (newArrangement.Length < img.Planes.Count)
				throw new ArgumentException(string.Format(Evtetix.Cvb.Foundation.Properties.Messages.InsufficientData, "plane reordering"), "values");
			// The entries of the arrangement are not checked for range or duplicates here. They go
			// to the native call as given.
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.SwapRGBChannels(img.Handle, newArrangement, out x); });
		}
	} // class
	#endregion

} // namespace
