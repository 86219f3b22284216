using System;
using Cvb = Evtetix.Cvb;
using Evtetix.Cvb.Foundation;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
	/// <summary>
	/// Provides static methods for polarization cameras processing.
	/// </summary>
	public static class Polarization
	{
		/// <summary>
		/// Enumerates polarization patterns.
		/// </summary>
		[FlagsAttribute()]
		public enum Pattern
		{
			/// <summary>90,45,135,evenloc</summary>
			Square_90_45_135_0 = 0,
			/// <summary>0,90,135</summary>
			Line_0_90_135 = 1,
			/// <summary>evenloc pattern</summary>
			BayerGreenBlue = 0x10000,
			/// <summary>oddlines pattern</summary>
			BayerBlueGreen = 0x20000,
			/// <summary>evenlines pattern</summary>
			BayerRedGreen = 0x40000,
			/// <summary>oddloc pattern</summary>
			BayerGreenRed = 0x80000
		}

		/// <summary>
		/// Converts raw polarization imege to polarization image.
		/// </summary>
		/// <param name="rawImage">Input raw image.</param>
		/// <param name="pattern">Input pattern.</param>
		/// <param name="resolution">Input resolution.</param>
		/// <returns>The polarization image.</returns>
		/// <remarks>
		/// See the sample for "Multi Spectral / Polarization PFMA Planes" for more information.
		/// </remarks>
		public static Image ConvertToPlanes(Image rawImage, Pattern pattern, ImageResolution resolution)
		{
			// StandardProcessingImg calls this delegate to get the handle of the new image and
			// wraps it; the delegate's return code reports success or failure.
			return Processing.StandardProcessingImg(rawImage, delegate (out IntPtr x)
			{
				// The enum values are passed as raw integers, so their numeric values must match
				// what the native library expects. Pattern is marked as flags, so a layout value
				// and a Bayer value can be combined.
				return PolarizationLib.CVPolConvertPatternImageToPlanes(rawImage.Handle, (int)pattern, (int)resolution, out x);
			}
			);
		}

		/// <summary>
		/// Enumerates image resolutions.
		/// </summary>
		public enum ImageResolution
		{
			/// <summary>
			/// These numeric values go straight to the native conversion and must not be
			/// renumbered.
			/// </summary>
			Half = 0, 
			Full = 1
		}

		/// <summary>
		/// Calculates a stokes image from polarization image.
		/// </summary>
		/// <param name="polarizationImage">Input image.</param>
		/// <returns>The stokes image.</returns>
		/// <remarks><p>If the calculated stokes image can be used in the AdjustDopLinFacstretch function always rounding up is used while calculating the stokes image. The size and pixel type of the images stay the same during the calculation.</p>
		/// 
		/// <p>See the sample for "Multi Spectral / Polarization Setup" for more information.</p></remarks>
		public static Image CalculateStokesImage(Image polarizationImage)
		{
			// The result keeps the input's size and pixel type; only the pixel contents become
			// Stokes values.
			return Processing.StandardProcessingImg(polarizationImage, delegate (out IntPtr x)
			{
				return PolarizationLib.CVPolCalculateStokesImage(polarizationImage.Handle, out x);
			}
			);
		}

		/// <summary>
		/// Calculates the Stokes Zero image from a stokes image.
		/// </summary>
		/// <param name="polarizationImage">Input image.</param>
		/// <returns>The Stokes Zero image.</returns>
		/// <remarks>
		/// See the sample for "Multi Spectral / Polarization High Contrast" for more information.
		/// </remarks>
		public static Image CalculateStokes0(Image polarizationImage)
		{
			// The input is expected to be a Stokes image, as produced by CalculateStokesImage, not
			// a raw polarization image.
			return Processing.StandardProcessingImg(polarizationImage, delegate (out IntPtr x)
			{
				return PolarizationLib.CVPolCalculateStokes0(polarizationImage.Handle, out x);
			}
			);
		}

		/// <summary>
		/// Calculates the Stokes One image from a stokes image.
		/// </summary>
		/// <param name="polarizationImage">Input image.</param>
		/// <returns>The Stokes One image.</returns>
		/// <remarks>
		/// See the sample for "Multi Spectral / Polarization High Contrast" for more information.
		/// </remarks>
		public static Image CalculateStokes1(Image polarizationImage)
		{
			return Processing.StandardProcessingImg(polarizationImage, delegate (out IntPtr x)
			{
				return PolarizationLib.CVPolCalculateStokes1(polarizationImage.Handle, out x);
			}
			);
		}
		
		/// <summary>
		/// Calculates the Stokes Two image from a stokes image.
		/// </summary>
		/// <param name="polarizationImage">Input image.</param>
		/// <returns>The Stokes Two image.</returns>
		/// <remarks>
		/// See the sample for "Multi Spectral / Polarization High Contrast" for more information.
		/// </remarks>
		public static Image CalculateStokes2(Image polarizationImage)
		{
			return Processing.StandardProcessingImg(polarizationImage, delegate (out IntPtr x)
			{
				return PolarizationLib.CVPolCalculateStokes2(polarizationImage.Handle, out x);
			}
			);
		}

		/// <summary>
		/// Calculates Min Reflection image from polarization image.
		/// </summary>
		/// <param name="polarizationImage">Input image.</param>
		/// <returns>The Min Reflection image.</returns>
		/// <remarks>
		/// See the sample for "Multi Spectral / Polarization Min Reflection" for more information.
		/// </remarks>
		public static Image CalculateMinReflectionImage(Image polarizationImage)
		{
			// Unlike the Stokes0, Stokes1 and Stokes2 functions, this one takes the polarization
			// image itself.
			return Processing.StandardProcessingImg(polarizationImage, delegate (out IntPtr x)
			{
				return PolarizationLib.CVPolCalculateMinReflectionImage(polarizationImage.Handle, out x);
			}
			);
		}

		/// <summary>
		/// Enumerates pseudo color representations.
		/// </summary>
		public enum PseudoColorMode
		{
			/// <summary>Representation mode 1 (Computer Graphics Techniques).</summary>
			Hsv1,
			/// <summary>Representation mode 2 (Computer Graphics Techniques).</summary>
			Hsv2,
			/// <summary>Representation mode degree (Computer Graphics Techniques).</summary>
			Degree,
			/// <summary>Mono mode by principal axis angle (Polarisation and Imaging, John Wiley and Sons, 1991).</summary>
			AngleMono,
			/// <summary>RGB mode by principal axis angle (Polarisation and Imaging, John Wiley and Sons, 1991).</summary>
			AngleRgb
		}

		/// <summary>
		/// Colorizes Stokes Planes.
		/// </summary>
		/// <param name="stokesImage">Stokes input image.</param>
		/// <param name="colorMode">Color output image.</param>
		/// <returns>The Colorized Polarization image.</returns>
		/// <remarks>
		/// See the sample for "Multi Spectral / Polarization FTIR Image Colorization" for more information.
		/// </remarks>
		public static Image Colorize(Image stokesImage, PseudoColorMode colorMode)
		{
			return Processing.StandardProcessingImg(stokesImage, delegate (out IntPtr x)
			{
				// The mode is cast to its ordinal, so the declaration order of PseudoColorMode is
				// part of the native contract; reordering the members changes which mode is used.
				return PolarizationLib.CVPolColorizePolarization(stokesImage.Handle, (int)colorMode, out x);
			}
			);
		}
	}
}
