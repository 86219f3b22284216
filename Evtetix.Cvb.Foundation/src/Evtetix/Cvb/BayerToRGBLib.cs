/*
 * Declares bindings into the native library named by B2RGBLIB for white balance and for converting
 * between Bayer, RGB and mono images. Images pass as IntPtr handles, and white-balance factors
 * pass as a ref struct that the native side can read or fill.
 */
namespace Evtetix.Cvb
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;



    [SuppressUnmanagedCodeSecurity]
	internal static class BayerToRGBLib
	{
		public const string B2RGBLIB = "etBayerToRGB";



        [DllImport(B2RGBLIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int etWhiteBalance(
			IntPtr imgIn,
			int pixelMode,
			int WBMode,
			ref Cvb.Area2D imgArea,
			ref WhiteBalanceFactors imgWB);


		/// <summary>
		/// imgOut is ref, so the caller's handle goes in and may be replaced, while
		/// etCreateOutputImage, etRGBToBayer and etBayerToMono return a new handle through out.
		/// </summary>
		[DllImport(B2RGBLIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int etBayerToRGB(
			IntPtr imgIn,
			ref IntPtr imgOut,
			int pixelMode,
			int RGBMode,
			int gammaMode,
			ref WhiteBalanceFactors imgWB);

        
        [DllImport(B2RGBLIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int etCreateOutputImage(
			IntPtr imgIn,
			out IntPtr imgOut,
			int RGBMode);



        [DllImport(B2RGBLIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int etRGBToBayer(
			IntPtr ImgIn,
			out IntPtr ImgOut,
			int PixelMode);
        


        [DllImport(B2RGBLIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int etBayerToMono(
			IntPtr ImgIn,
            out IntPtr ImgOut,
            int PixelMode,
            int RGBMode,
            int GammaMode,
			ref WhiteBalanceFactors ImgWB);


	}
}
