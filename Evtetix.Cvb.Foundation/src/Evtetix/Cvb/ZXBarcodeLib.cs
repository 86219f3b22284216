using static Evtetix.Cvb.Foundation.ZxBarcode;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Evtetix.Cvb
{
	/// <summary>
	/// The external (native) library
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	static class ZXBarcodeLib
	{
		/// <summary>
		/// Base name passed to DllImport. The runtime resolves it to the platform's library file
		/// name, so the native binary must be deployable under this name next to the assembly or on
		/// the search path.
		/// </summary>
		public const string ZXBARCODELIB = "ZXBarcode";
		/// <summary>
		/// Bounds intended for the number of results a caller requests from ZXReadMultipleCodes.
		/// The range is 16 to 256 inclusive, and this class does not enforce them itself.
		/// </summary>
		public const int MAXEXPECTEDLOWERLIMIT = 16;
		public const int MAXEXPECTEDUPPERLIMIT = 256;

		/// <summary>
		/// Converts an image into a one-bit image that can be further processed by library methods using available binarization and deskewing methods.
		/// </summary>
		/// <param name="imageIn">Source image.</param>
		/// <param name="plane">Plane of the source image to be used for decoding, e.g. the R plane of an RGB image.</param>
		/// <param name="left">Left coordinate of the region of interest.</param>
		/// <param name="top">Top coordinate of the region of interest.</param>
		/// <param name="right">Right coordinate of the region of interest.</param>
		/// <param name="bottom">Bottom coordinate of the region of interest.</param>
		/// <param name="binarizer">Binarization mode.</param>
		/// <param name="imageOut">Source image, converted to a one-bit image.</param>
		/// <returns>0 if successful, otherwise &lt; 0.</returns>
		[DllImport(ZXBARCODELIB)]
		public static extern Int32 ZXBinarize(IntPtr imageIn, Int32 plane, Int32 left, Int32 top, Int32 right, Int32 bottom, Int32 binarizer, out IntPtr imageOut);

		/// <summary>
		/// The main method that tries to find and decode an optical code.
		/// </summary>
		/// <param name="imageIn">Source image.</param>
		/// <param name="plane">Plane of the source image to be used for decoding, e.g. the R plane of an RGB image.</param>
		/// <param name="left">Left coordinate of the region of interest.</param>
		/// <param name="top">Top coordinate of the region of interest.</param>
		/// <param name="right">Right coordinate of the region of interest.</param>
		/// <param name="bottom">Bottom coordinate of the region of interest.</param>
		/// <param name="binarizerMode">The mode used to binarize the image data.</param>
		/// <param name="readerMode">The reader mode, e.g. whether inverted codes can be detected or deskewing should be performed.</param>
		/// <param name="barcodeFormats">Bit flags that define the formats of the barcodes that should be detect.</param>
		/// <param name="result">The decoded barcode if it was found.</param>
		/// <returns>0 if a barcode was found and decoded, otherwise &lt; 0.</returns>
		[DllImport(ZXBARCODELIB)]
		public static extern Int32 ZXReadCode(IntPtr imageIn, Int32 plane, Int32 left, Int32 top, Int32 right, Int32 bottom, Int32 binarizerMode, Int32 readerMode, Int32 barcodeFormats, out NativeResult result);

		/// <summary>
		/// An alternative method that tries to find and decode multiple optical codes. It is significantly slower than ZXReadCode().
		/// </summary>
		/// <param name="imageIn">Source image.</param>
		/// <param name="plane">Plane of the source image to be used for decoding, e.g. the R plane of an RGB image.</param>
		/// <param name="left">Left coordinate of the region of interest.</param>
		/// <param name="top">Top coordinate of the region of interest.</param>
		/// <param name="right">Right coordinate of the region of interest.</param>
		/// <param name="bottom">Bottom coordinate of the region of interest.</param>
		/// <param name="binarizerMode">The mode used to binarize the image data.</param>
		/// <param name="readerMode">The reader mode, e.g. whether inverted codes can be detected or deskewing should be performed.</param>
		/// <param name="barcodeFormats">Bit flags that define the formats of the barcodes that should be detect.</param>
		/// <param name="maxResults">The maximal count of results, which must be provided in the unmanaged array results.</param>
		/// <param name="results">Unmanaged array that can take up to maxResults results. This must be allocated by the caller.</param>
		/// <returns>0 if a barcode was found and decoded, &gt; 0 for the number of results, otherwise &lt; 0.</returns>
		[DllImport(ZXBARCODELIB)]
		public static extern int ZXReadMultipleCodes(IntPtr imageIn, int plane, int left, int top, int right, int bottom, int binarizerMode, int readerMode, int barcodeFormats, ref UIntPtr maxResults, IntPtr results);
	}
}
