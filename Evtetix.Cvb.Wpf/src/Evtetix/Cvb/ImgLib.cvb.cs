/*
 * Declares the managed entry points into the native CVCImg library through platform invoke. They
 * are grouped into licensing, 2D matrix and coordinate-map math, object reference handling, image
 * creation and conversion, pixel lists, error reporting and manual drawing. Apart from two small
 * hand-written wrappers, every method is an extern declaration bound to the native export of the
 * same name, or to the export picked by EntryPoint. Images, pixel lists and other native objects
 * travel between calls as IntPtr handles. The garbage collector does not track these handles, so
 * creating, sharing and releasing them is left to explicit calls. Booleans returned by native code
 * are read as one byte, and sizes and counts that travel as IntPtr are pointer-width.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Evtetix.Cvb
{
	/// <summary>
	/// SuppressUnmanagedCodeSecurity drops the runtime's security stack walk on every call into the
	/// native library, which lowers per-call cost. It only has an effect where code access security
	/// is enforced.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal static class ImgLib
	{
		/// <summary>
		/// Every DllImport in the class names this module, and the platform loader resolves it on
		/// the first call. Pointing the bindings at a differently named native module only requires
		/// changing this constant.
		/// </summary>
		public const string IMGLIB = "CVCImg";
		#region LicenseFunctions

		[DllImport(IMGLIB)]
		public static extern Int32 GetLicenseInfo();

		[DllImport(IMGLIB)]
		public static extern Int32 GetSerialNumber();

		[DllImport(IMGLIB)]
		public static extern int UpdateLicenses();

		[DllImport(IMGLIB)]
		public static extern int GetLicenseCount();

		/// <summary>
		/// isFoundation has no MarshalAs, so this out bool is read as a four-byte Win32 BOOL. The
		/// one-byte returns used elsewhere in this class work differently.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int GetLicenseInfoEx(int index, out int serialNumber, out bool isFoundation);

		[DllImport(IMGLIB)]
		public static extern int UpdateLicensesDeep();

		/// <summary>
		/// Each StringBuilder is marshalled as an ANSI buffer sized from its Capacity, and the
		/// native text is copied back after the call, so set the capacity before calling. The
		/// paired ref IntPtr sizes let the native side read a pointer-width length and write one
		/// back. ThrowOnUnmappableChar makes characters with no ANSI mapping raise an exception
		/// instead of being silently replaced.
		/// </summary>
		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		public static extern int GetMagicNumber(IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szProviderName, ref IntPtr providerNameBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szToolId, ref IntPtr toolIDBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szMagicNumber, ref IntPtr magicNumberBufferSize, out Int32 serialNumber);

		[DllImport(IMGLIB)]
		public static extern int GetMagicNumberCount();

		/// <summary>
		/// szToolId is an in-only string, converted to a temporary ANSI copy for the call. The two
		/// output buffers follow the same StringBuilder and ref size pattern as GetMagicNumber, and
		/// the index is pointer-width.
		/// </summary>
		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		public static extern int GetToolMagicNumber([MarshalAs(UnmanagedType.LPStr)] string szToolId, IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szProviderName, ref IntPtr providerNameBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szMagicNumber, ref IntPtr magicNumberBufferSize, out Int32 serialNumber);

		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		public static extern int GetToolMagicNumberCount([MarshalAs(UnmanagedType.LPStr)] string szToolID);

		/// <summary>
		/// [return: MarshalAs(UnmanagedType.U1)] reads the native result as a single byte, where
		/// any nonzero byte becomes true. Without it the marshaller would read a four-byte BOOL,
		/// picking up whatever lies in the upper three bytes.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsSerialNumberAvailable(Int32 serialNumber);

		/// <summary>
		/// The bool argument carries no MarshalAs and goes out as four bytes, while the result
		/// comes back as one byte. Each direction has to agree with the native declaration on its
		/// own.
		/// </summary>
		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsToolMagicNumberAvailable([MarshalAs(UnmanagedType.LPStr)] string szToolID, bool ignoreSerial999);

		#endregion

		#region MatrixFunctions

		/// <summary>
		/// Calculates the arcus tangent of the given value.
		/// Similar to atan(y/x) but not to arithmetic problems when using x=0.
		/// </summary>
		/// <param name="x">Proportion of the parallel line.</param>
		/// <param name="y">Opposite line.</param>
		/// <returns>Angle in rad.</returns>
		[DllImport(IMGLIB)]
		public static extern double Argument(double x, double y);

		/// <summary>
		/// The result must be checked before inverseMatrix is used. As an out parameter it holds
		/// whatever the native side left there when the call reports false.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool InverseMatrix(Matrix2D matrix, out Matrix2D inverseMatrix);

		[DllImport(IMGLIB)]
		public static extern double MatrixDeterminant(Matrix2D matrix);

		/// <summary>
		/// Works on doubles; MatrixITransform below is the integer counterpart with the same
		/// argument order, input point, matrix, then output point.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void MatrixRTransform(double xIn, double yIn, Matrix2D matrix, out double xOut, out double yOut);

		/// <summary>
		/// Coordinates go in and come back as int, so the transformed point carries no fractional
		/// part.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void MatrixITransform(int xIn, int yIn, Matrix2D matrix, out int xOut, out int yOut);

		[DllImport(IMGLIB)]
		public static extern void MatrixTransformArea(Area2D areaIn, Matrix2D matrix, out Area2D areaOut);

		[DllImport(IMGLIB)]
		public static extern void RotationMatrix(double angle, out Matrix2D matrix);

		[DllImport(IMGLIB)]
		public static extern void SetMatrix(double a11, double a12, double a21, double a22, out Matrix2D matrix);

		[DllImport(IMGLIB)]
		public static extern void MultiplyMatrices(Matrix2D lhs, Matrix2D rhs, out Matrix2D res);

		/// <summary>
		/// The bounding rectangle comes back as a RectD, the same type the SetRectArea wrapper
		/// below accepts, so the two can be chained to turn a bounding box back into an area.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void BoundingRectangle(Area2D area, AffineMatrix2D coordinateSystem, out RectD rectangle);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool MaxImageArea(IntPtr img, out Area2D area);

		[DllImport(IMGLIB)]
		public static extern void SetArea(double x0, double y0, double x1, double y1, double x2, double y2, out Area2D area);

		[DllImport(IMGLIB)]
		public static extern void SetRectArea(double left, double top, double right, double bottom, out Area2D area);

		/// <summary>
		/// This overload takes the rectangle as a struct and passes its four edges to the
		/// four-double overload above, the form the native side takes.
		/// </summary>
		public static void SetRectArea(RectD rect, out Area2D area)
		{
			// Edges are forwarded in left, top, right, bottom order, the parameter order of the
			// extern overload. Swapping any two of them would silently describe a different area
			// rather than fail.
			SetRectArea(rect.Left, rect.Top, rect.Right, rect.Bottom, out area);
		}

		[DllImport(IMGLIB)]
		public static extern void ComposeCoordinateMaps(AffineMatrix2D coordinateSystem1, AffineMatrix2D coordinateSystem2, out AffineMatrix2D coordinateSystemOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CoordinateMapIsTranslation(AffineMatrix2D coordinateSystem);

		/// <summary>
		/// The forward transform returns void and cannot signal failure, whereas the inverse
		/// variants below return a bool that should be checked before their out values are used.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void CoordinateMapTransform(double xI, double yI, AffineMatrix2D coordinateSystem, out double xP, out double yP);

		/// <summary>
		/// Takes the same arguments as CoordinateMapTransform, but reports success. xP and yP are
		/// only meaningful when the call returns true.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CoordinateMapInverseTransform(double xI, double yI, AffineMatrix2D coordinateSystem, out double xP, out double yP);

		[DllImport(IMGLIB)]
		public static extern void CoordinateMapTransformArea(Area2D areaIn, AffineMatrix2D coordinateSystem, out Area2D areaOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CoordinateMapInverseTransformArea(Area2D areaIn, AffineMatrix2D coordinateSystem, out Area2D areaOut);

		[DllImport(IMGLIB)]
		public static extern void InitCoordinateMap(out AffineMatrix2D coordinateSystem);

		/// <summary>
		/// Like the other inverse functions here, it reports success, so coordinateSystemOut should
		/// only be used after a true result.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool InverseCoordinateMap(AffineMatrix2D coordinateSystemIn, out AffineMatrix2D coordinateSystemOut);

		#endregion

		#region ObjectFunctions

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsImage(IntPtr handle);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsIUnknown(IntPtr handle);

		/// <summary>
		/// Returns the native reference count as an int, which is useful for checking that share
		/// and release calls stay balanced.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int RefCount(IntPtr handle);

		/// <summary>
		/// ReleaseImage and ReleaseIUnknown take the handle by value and return an int.
		/// ReleaseObject below takes it by ref and returns a bool.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int ReleaseImage(IntPtr handle);

		/// <summary>
		/// The handle is passed by ref, so the native side receives the address of the caller's
		/// variable and may overwrite it. Read the variable again after the call rather than
		/// relying on a copy taken before.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ReleaseObject(ref IntPtr handle);

		[DllImport(IMGLIB)]
		public static extern int ReleaseIUnknown(IntPtr handle);

		/// <summary>
		/// ShareImage returns an int while ShareObject below returns a one-byte bool, so their
		/// results are checked differently.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int ShareImage(IntPtr handle);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ShareObject(IntPtr handle);

		#endregion

		#region HighlevelFunctions

		[DllImport(IMGLIB)]
		public static extern int BitsPerPixel(int dataType);

		[DllImport(IMGLIB)]
		public static extern int BytesPerPixel(int dataType);

		/// <summary>
		/// Both limits come back as int, so for float data types the range the native side reports
		/// is truncated to whole numbers.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetDatatypeMinMaxVal(int dataType, out int minVal, out int maxVal);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetImageCoordinates(IntPtr image, out AffineMatrix2D coordinateSystem);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetImageOrigin(IntPtr image, out double x, out double y);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool HasOverlay(IntPtr image);

		[DllImport(IMGLIB)]
		public static extern int ImageColorModel(IntPtr image);

		/// <summary>
		/// The data type is queried per plane and comes back as an int. That int has the same form
		/// as the dataType parameters of BitsPerPixel, BytesPerPixel, GetDatatypeMinMaxVal,
		/// IsFloatDatatype and IsSignedDatatype.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int ImageDatatype(IntPtr image, int plane);

		[DllImport(IMGLIB)]
		public static extern int ImageDimension(IntPtr image);

		[DllImport(IMGLIB)]
		public static extern int ImageHeight(IntPtr image);

		[DllImport(IMGLIB)]
		public static extern int ImageWidth(IntPtr image);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsAll8Bit(IntPtr image);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsFloatDatatype(int dataType);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsGrabber(IntPtr handle);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsOverlayImage(IntPtr image);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsSignedDatatype(int dataType);

		/// <summary>
		/// Takes the int color model, the same form ImageColorModel returns, and gives back a plane
		/// count as an int.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int NumPlanesNeededPerImage(int colorModel);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetImageCoordinates(IntPtr image, AffineMatrix2D coordinateSystem);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetImageOrigin(IntPtr image, double x, double y);

		[DllImport(IMGLIB)]
		public static extern void ImageAreaToPixel(IntPtr image, Area2D imageArea, out Area2D pixelArea);

		/// <summary>
		/// Returns void, so an invalid image or coordinate system cannot be detected here.
		/// ImageToPixelCoordinates below takes the same arguments and reports success.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void ImageToPixel(IntPtr image, double xI, double yI, out double xP, out double yP);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ImageToPixelCoordinates(IntPtr image, double xI, double yI, out double xP, out double yP);

		[DllImport(IMGLIB)]
		public static extern void PixelAreaToImage(IntPtr image, Area2D pixelArea, out Area2D imageArea);

		/// <summary>
		/// PixelToImage and PixelToImageCoordinates mirror ImageToPixel and
		/// ImageToPixelCoordinates, one returning void and the other a bool.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void PixelToImage(IntPtr image, double xP, double yP, out double xI, out double yI);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PixelToImageCoordinates(IntPtr image, double xP, double yP, out double xI, out double yI);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CopyImageArea(IntPtr sourceImage, IntPtr destinationImage, int sourcePlane, int destinationPlane, Area2D area, int targetX, int targetY);

		/// <summary>
		/// CopyImageRect copies between a chosen source and destination plane. CopyImageRectPlanes
		/// below takes no plane arguments but otherwise has the same rectangle and target
		/// parameters.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CopyImageRect(IntPtr sourceImage, IntPtr destinationImage, int sourcePlane, int destinationPlane, int srcLeft, int srcTop, int srcRight, int srcBottom, int targetX, int targetY);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CopyImageRectPlanes(IntPtr sourceImage, IntPtr destinationImage, int srcLeft, int srcTop, int srcRight, int srcBottom, int targetX, int targetY);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CopyOverlay(IntPtr sourceImage, IntPtr targetImage);

		/// <summary>
		/// Both outputs are raw native addresses that the marshaller does not track. Reading
		/// through them needs Marshal methods or unsafe code.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetImageVPA(IntPtr image, int plane, out IntPtr pBase, out IntPtr addrVPAT);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool InitializeImageArea(IntPtr image, int plane, Area2D area, int value);

		/// <summary>
		/// Same as InitializeImageArea but with a double fill value, so non-integer data types can
		/// be filled with fractional values.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool InitializeImageAreaEx(IntPtr image, int plane, Area2D area, double value);

		/// <summary>
		/// SizeConst declares 256 elements. The int[] is blittable and is passed by address with no
		/// length, so the caller should allocate at least 256 elements.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ImageHistogram(IntPtr image, int plane, int density, Area2D area, [MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] int[] histogram);

		/// <summary>
		/// Returns the pixel value directly, with no success flag. GetPixel below returns the value
		/// through an out parameter and reports success separately.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int PixVal(IntPtr image, int plane, int x, int y);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetPixel(IntPtr image, int plane, int x, int y, out int value);

		/// <summary>
		/// value is passed by ref, so the native side receives a pointer to the caller's int. The
		/// plane is given by the parameter named index.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetPixel(IntPtr image, int index, int x, int y, ref int value);

		/// <summary>
		/// Each delegate is turned into a native function pointer that stays valid for the duration
		/// of this call. pPrivate is an opaque pointer that the marshaller passes through as-is,
		/// and the bool useCS goes out as four bytes.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int ScanPlaneUnary(IntPtr image, int plane, Area2D area, int density, bool useCS, PixelUnaryCallback pixelCallback, LineCallback startLineCallback, LineCallback endLineCallback, IntPtr pPrivate);

		/// <summary>
		/// The binary scan walks two images at once with a plane for each. It adds the dX and dY
		/// integers to the unary signature and uses the same callback and pPrivate handling.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int ScanPlaneBinary(IntPtr image1, IntPtr image2, int plane1, int plane2, Area2D area, int density, int dX, int dY, bool useCS, PixelBinaryCallback pixelBinaryCallback, LineCallback startLineCallback, LineCallback endLineCalback, IntPtr pPrivate);

		[DllImport(IMGLIB)]
		public static extern int ScanImageUnary(IntPtr image, Area2D area, int density, bool useCS, PixelUnaryCallback pixelCallback, LineCallback startLineCallback, LineCallback endLineCallback, IntPtr pPrivate);

		[DllImport(IMGLIB)]
		public static extern int ScanImageBinary(IntPtr image1, IntPtr image2, Area2D area, int density, int dX, int dY, bool useCS, PixelBinaryCallback pixelCallback, LineCallback startLineCallback, LineCallback endLineCallback, IntPtr pPrivate);

		/// <summary>
		/// The size is pointer-width, the same form as the capacity parameter of ImageToMemory. A
		/// caller can allocate that many bytes, for example with Marshal.AllocHGlobal, and pass the
		/// pointer and the size together.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern IntPtr ImageToMemorySize(IntPtr image);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ImageToMemory(IntPtr image, IntPtr memory, IntPtr capacity);

		/// <summary>
		/// Counterpart of ImageToMemorySize for ImageToMemoryRaw. Its result has the same
		/// pointer-width form as that function's capacity.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern IntPtr ImageToMemoryRawSize(IntPtr image);

		/// <summary>
		/// Raw variant of ImageToMemory with an extra int layout argument. The buffer and its
		/// capacity are passed the same way.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ImageToMemoryRaw(IntPtr image, IntPtr memory, IntPtr capacity, int layout);

		/// <summary>
		/// Takes a buffer and its pointer-width capacity and returns a new image handle through
		/// image. That handle is then the caller's to release.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool MemoryToImage(IntPtr memory, IntPtr capacity, out IntPtr image);

		/// <summary>
		/// EntryPoint binds to the wide-character export, and CharSet.Unicode with LPWStr passes
		/// the path as UTF-16. File names with characters outside the ANSI code page therefore
		/// reach the native side intact.
		/// </summary>
		[DllImport(IMGLIB, EntryPoint = "LoadImageFileW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool LoadImageFile([MarshalAs(UnmanagedType.LPWStr)] string fileName, out IntPtr image);

		/// <summary>
		/// Uses the same wide-character binding as LoadImageFile, so paths are passed as UTF-16.
		/// </summary>
		[DllImport(IMGLIB, EntryPoint = "WriteImageFileW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool WriteImageFile(IntPtr image, [MarshalAs(UnmanagedType.LPWStr)] string fileName);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CopyImageClipboard(IntPtr image, IntPtr windowHandle);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PasteClipboardImage(IntPtr windowHandle, out IntPtr image);

		/// <summary>
		/// Wide-character export like WriteImageFile, with an extra double quality argument ahead
		/// of the file name.
		/// </summary>
		[DllImport(IMGLIB, EntryPoint = "WriteLossyImageFileW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool WriteLossyImageFile(IntPtr image, double quality, [MarshalAs(UnmanagedType.LPWStr)] string fileName);

		/// <summary>
		/// Takes a native device context handle as IntPtr together with source rectangle, target
		/// size, three plane indices, gain and offset. All of these are passed by value.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void ImageToDC(IntPtr image, IntPtr deviceContext, int left, int top, int sourceLeft, int sourceTop, int sourceRight, int sourceBottom, int targetWidth, int targetHeight, int redPlane, int greenPlane, int bluePlane, double gain, int offset);

		/// <summary>
		/// Takes exactly the arguments of ImageToDC plus a trailing int mode.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern void ImageToDCEx(IntPtr image, IntPtr deviceContext, int left, int top, int sourceLeft, int sourceTop, int sourceRight, int sourceBottom, int targetWidth, int targetHeight, int redPlane, int greenPlane, int bluePlane, double gain, int offset, int mode);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateAreaSubImage(IntPtr imageIn, Area2D area, out IntPtr imageOut);

		/// <summary>
		/// Two overloads bind to the same export. This one takes coefficients as a raw pointer, so
		/// the caller can pass IntPtr.Zero or unmanaged memory. The next one marshals a managed
		/// double[] as a pointer to its first element.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateColorTransform(IntPtr sourceImage, int targetDimension, bool reflect, IntPtr coefficients, out IntPtr targetImage);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateColorTransform(IntPtr sourceImage, int targetDimension, bool reflect, [MarshalAs(UnmanagedType.LPArray)] double[] coefficients, out IntPtr targetImage);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateColorFeatureImage(IntPtr imgIn, out IntPtr imgOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateCompatibleImage(IntPtr inImage, int width, int height, bool forceOverlay, out IntPtr outImage);

		/// <summary>
		/// An LPArray carries no element count, so the count travels separately as pointer-width
		/// arrayLength. For a three-element images array, pass new IntPtr(3).
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateConcatenatedImage([MarshalAs(UnmanagedType.LPArray)] IntPtr[] images, IntPtr arrayLength, bool shareMemory, out IntPtr imgOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateDuplicateImage(IntPtr inImage, out IntPtr outImage);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateDuplicateImageEx(IntPtr inImage, out IntPtr outImage);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateGenericImage(int dimension, int width, int height, bool forceOverlay, out IntPtr image);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateGenericImageDT(int dimension, int width, int height, int datatype, out IntPtr image);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateImageDeleteList(IntPtr inImage, int plane, int count, bool share, out IntPtr outImage);

		/// <summary>
		/// Unlike the other Create functions, this returns an int rather than a bool. The pitches
		/// are signed pointer-width values. The marshaller keeps releaseCallback alive only for
		/// this call, so if the native side stores it, the caller must keep the delegate reachable
		/// until it has run.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int CreateImageFromPointer(IntPtr pImageMem, IntPtr memSize, int width, int height, int numPlanes, int dataType, IntPtr pitchX, IntPtr pitchY, IntPtr pitchPlane, [MarshalAs(UnmanagedType.LPArray)] int[] planeOrder, FinalReleaseCallback releaseCallback, IntPtr pUserData, out IntPtr imageOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateImageInsertList(IntPtr image1, IntPtr image2, int plane, bool share, bool intersect, out IntPtr img);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateImageMap(IntPtr sourceImage, int sourceLeft, int sourceTop, int sourceRight, int sourceBottom, int destinationWidth, int destinationHeight, out IntPtr destinationImage);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateImageSubList(IntPtr inImage, int plane, int count, bool share, out IntPtr outImg);

		/// <summary>
		/// Same pattern as the two CreateColorTransform overloads: a raw coefficient pointer here
		/// and a managed double[] in the next declaration.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateLinearCombinationImage(IntPtr sourceImg, bool reflect, IntPtr coefficients, out IntPtr targetImg);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateLinearCombinationImage(IntPtr sourceImg, bool reflect, [MarshalAs(UnmanagedType.LPArray)] double[] coefficients, out IntPtr targetImg);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateMatrixTransformedImage(IntPtr image, Matrix2D matrix, out IntPtr imageOut);

		/// <summary>
		/// Unlike most methods here, which take AffineMatrix2D by value, this one passes it by ref,
		/// so the native function receives the address of the caller's value.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateAffineTransformedImage(IntPtr image, ref AffineMatrix2D matrix, out IntPtr imageOut);

		/// <summary>
		/// Both the matrix and the area go by ref here, while CreateSubImage and CreateAreaSubImage
		/// take Area2D by value.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateAreaAffineTransformedImage(IntPtr image, ref AffineMatrix2D matrix, ref Area2D area, out IntPtr imageOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateMatrixTransformedImageEx(IntPtr image, Matrix2D matrix, out IntPtr imgOut);

		/// <summary>
		/// Two new image handles come back from one call, and each one is released on its own.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateMinMaxImage(IntPtr image, out IntPtr imageMin, out IntPtr imageMax);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateMeanVarianceImage(IntPtr img, out IntPtr imageMean, out IntPtr imageVariance);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateNormalizedImage(IntPtr inImage, int mode, double targetMeanMin, double targetVarianceMax, out IntPtr outImg);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateOverlayImage(IntPtr inImg, out IntPtr outImg);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateNonOverlayImage(IntPtr inImg, out IntPtr outImg);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreatePolarImage(IntPtr image, double x, double y, double startAngle, double minRadius, double maxRadius, out IntPtr imageOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreatePolarImageEx(IntPtr image, double x, double y, double startAngle, double alphaTotal, double minRadius, double maxRadius, out IntPtr imageOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateInversePolarImage(IntPtr src, double alpha0, double rMin, out IntPtr dst);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool InversePolarTransform(IntPtr src, double cx, double cy, double alpha0, double rMin, IntPtr dst);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateSubImage(IntPtr image, Area2D area, out IntPtr imageOut);

		/// <summary>
		/// The callback is only guaranteed alive while this call runs. pPrivate is handed over as
		/// an opaque pointer.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateTransformedImage(IntPtr inImage, int targetWidth, int targetHeight, NonlinearCallback transformationCallback, IntPtr pPrivate, out IntPtr outImage);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool MapTo8Bit(IntPtr image, bool collectiveNormalization, out IntPtr imageOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ApplyWhiteBalance(IntPtr image, double gainRed, double gainGreen, double gainBlue);

		/// <summary>
		/// The three gains come out in the same order and form that ApplyWhiteBalance takes them,
		/// so a calculated balance can be passed straight on.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CalculateWhiteBalance(IntPtr image, Area2D area, out double gainRed, out double gainGreen, out double gainBlue);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreatePanoramicImageMap(IntPtr imageA, IntPtr imageB, int panoMode, out IntPtr imgOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateRotatedImageMap(IntPtr imgIn, int rotation, out IntPtr imgOut);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateFlatfieldCorrectedImage(IntPtr imgIn, IntPtr imgFlat, IntPtr imgDark, double gain, out IntPtr imgOut);

		#endregion

		#region PixelListFunctions
		/// <summary>
		/// Add pixelcoordinates in double values to a pixelList.
		/// If the pixelList already exist it will add one more pixel to it.
		/// The value Array defines the dimension of the List.
		/// The function PixelListDimension can be used to get the dimension of the list.
		/// </summary>
		/// <param name="pixelList">Resultlist which will incorporate the computed values</param>
		/// <param name="data">pixeldata (x and y value of the pixel)</param>
		/// <returns></returns>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool AddPixel(IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] data);

		/// <summary>
		/// Returns the new list handle directly instead of through an out parameter, so there is no
		/// separate success flag to check.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern IntPtr ConcatenatePixelLists(IntPtr pixelListA, IntPtr pixelListB);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CopyPixelList(IntPtr sourcePixelList, out IntPtr targetPixelList);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreateOverlayFromPixelList(IntPtr pixelList, IntPtr imageIn, out IntPtr imageOut);

		/// <summary>
		/// Returns the new list handle directly, with the dimension as the only input.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern IntPtr CreatePixelList(int dimension);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CreatePixelListFromOverlay(IntPtr imageIn, int dimension, int left, int top, int right, int Bottom, out IntPtr pixelList);

		/// <summary>
		/// This function has deprecated and replaced by FindMaximaEx.
		/// </summary>
		/// <param name="image">Image on which the maxima will be determined</param>
		/// <param name="plane">Retrieval of the maxima should be within the picture - plane</param>
		/// <param name="left">Determination of the retrieval range by defining the rectangular region in the picture</param>
		/// <param name="top"></param>
		/// <param name="right"></param>
		/// <param name="bottom"></param>
		/// <param name="locality">The search is done for each pixel within a (2 * locality + 1) x (2 * locality +1) rectangular region.
		/// The pixel is a maximum if no pixel within the region has a higher gray value.</param>
		/// <param name="threshold">Pixel is not a maximum of the value is smaller than the threshold.</param>
		/// <param name="maximaPixelList">name of the resulting pixellist</param>
		/// <returns></returns>
		[Obsolete("Use FindMaximaEx instead.")]
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool FindMaxima(IntPtr image, int plane, int left, int top, int right, int bottom, int locality, int threshold, out IntPtr maximaPixelList);

		/// <summary>
		/// Replacement for the obsolete FindMaxima with the same parameters, except that threshold
		/// is a double rather than an int.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool FindMaximaEx(IntPtr image, int planeIndex, int left, int top, int right, int bottom, int locality, double threshold, out IntPtr maximaPixelList);

		/// <summary>
		/// Extends FindMaximaEx with an int subPixelMode and an int radius before the output list.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool FindSubPixelMaxima(IntPtr image, int planeIndex, int left, int top, int right, int bottom, int locality, double threshold, int subPixelMode, int radius, out IntPtr maxima);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsPixels(IntPtr handle);

		/// <summary>
		/// Returns up to three integer coordinates through out parameters. ListPixelEx below
		/// returns doubles into a caller-supplied array.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ListPixel(IntPtr pixelList, int index, out int x, out int y, out int z);

		/// <summary>
		/// The array is passed as a pointer with no length, so the caller allocates it beforehand.
		/// [Out] makes the marshaller copy the values written by the native side back into it.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ListPixelEx(IntPtr pixelList, int index, [Out][MarshalAs(UnmanagedType.LPArray)] double[] data);

		/// <summary>
		/// The array here carries no [Out], so it is treated as input to the native side.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ModifyListPixel(IntPtr list, int index, [MarshalAs(UnmanagedType.LPArray)] double[] data);

		/// <summary>
		/// Count and dimension are plain ints, which is the form that ListPixel, RemovePixel and
		/// TruncatePixelList take as index or count arguments.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int PixelListCount(IntPtr pixelList);

		[DllImport(IMGLIB)]
		public static extern int PixelListDimension(IntPtr pixelList);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool RemoveAllPixels(IntPtr pixelList);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool RemovePixel(IntPtr pixelList, int index);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SortPixelsByValue(IntPtr pixelList);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SortPixelsByPosition(IntPtr pixelList, int x, int y);

		/// <summary>
		/// The projection vector is passed as a pointer to the array's first element with no
		/// length.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SortPixelsEx(IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] projectionVector);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TransformPixelListCoordinates(IntPtr pixelList, AffineMatrix2D coordinateSystem);

		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TransformPixelListMatrix(IntPtr pixelList, Matrix2D matrix, double offsetX, double offsetY);

		/// <summary>
		/// numberToKeep is an int count of entries to retain, the same form that PixelListCount
		/// returns.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TruncatePixelList(IntPtr pixelList, int numberToKeep);

		/// <summary>
		/// The quality projection array is passed without a length and separation as a double, like
		/// the array argument of SortPixelsEx.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SeparatePixels(IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] qualityProjection, double separation);

		#endregion

		#region EvalCallBack

		[DllImport(IMGLIB)]
		public static extern void FlushCVBErrorCache();

		/// <summary>
		/// The count is returned pointer-width rather than as an int.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern IntPtr GetCVBErrorCount();

		/// <summary>
		/// The native string stays owned by the library; it is copied, not freed.
		/// </summary>
		public static string GetCVBErrorStringPtr(int errorCode)
		{
			// Marshal.PtrToStringAnsi returns null for a zero pointer, so callers can get null
			// back when the native call returns no string.
			return Marshal.PtrToStringAnsi(GetCVBErrorStringPtrNative(errorCode));
		}

		/// <summary>
		/// Bound to the same export through EntryPoint. The public wrapper above can then keep the
		/// native name while returning a managed string instead of a raw pointer.
		/// </summary>
		[DllImport(IMGLIB, EntryPoint = "GetCVBErrorStringPtr")]
		private static extern IntPtr GetCVBErrorStringPtrNative(int errorCode);

		/// <summary>
		/// Raw-buffer overload: the caller supplies unmanaged memory for the info and context text.
		/// The native side reports the lengths through the out IntPtr values.
		/// </summary>
		[DllImport(IMGLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetLastCVBError(out int errorCode, out IntPtr sequenceNumber, IntPtr infoPtr, out IntPtr infoLength, IntPtr contextPtr, out IntPtr contextLength);

		/// <summary>
		/// StringBuilder overload of the same export. The lengths go by ref, so the capacity is
		/// sent in and a length can come back, as in the license functions above.
		/// </summary>
		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetLastCVBError(out int errorCode, out IntPtr sequenceNumber, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szInfo, ref IntPtr szInfoMaxLen, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szContext, ref IntPtr szContextMaxLen);

		[DllImport(IMGLIB)]
		public static extern void PauseCVBErrorLogging();

		/// <summary>
		/// Unlike GetLastCVBError, the buffer lengths are passed by value, so the native side can
		/// read them but cannot report a size back.
		/// </summary>
		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PeekLastCVBError(out int errorCode, out IntPtr sequenceNumber, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szInfo, IntPtr szInfoMaxLen, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szContext, IntPtr szContextMaxLen);

		/// <summary>
		/// The module handle, first id and count are pointer-width, and errorCodeOffset is a plain
		/// int.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int RegisterCVBErrorStrings(IntPtr hModule, IntPtr firstID, IntPtr count, int errorCodeOffset);

		/// <summary>
		/// With CharSet.Ansi and no MarshalAs, szContext is converted to a temporary ANSI string
		/// for the call, and unmappable characters throw.
		/// </summary>
		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		public static extern void ReportCVBError(int errorCode, string szContext);

		/// <summary>
		/// Same ANSI conversion as ReportCVBError, applied to both the custom text and the context
		/// string.
		/// </summary>
		[DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		public static extern void ReportCVBErrorEx(int erroCode, string szCustomText, string szContext);

		[DllImport(IMGLIB)]
		public static extern void ResetCVBErrorCount();

		[DllImport(IMGLIB)]
		public static extern void ResumeCVBErrorLogging();

		[DllImport(IMGLIB)]
		public static extern void RetractLastCVBError();

		#endregion

		#region ManualDrawFunctions

		/// <summary>
		/// Draw and fill functions return an int rather than a one-byte bool and take the plane as
		/// an int index.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int DrawLineInImage(IntPtr Image, int Index, int X0, int Y0, int X1, int Y1, double Intensity, int Thickness, int DrawMode, int AntiAliasMode);

		[DllImport(IMGLIB)]
		public static extern int DrawCircleInImage(IntPtr image, int index, int centerX, int centerY, int radius, double intensity, int thickness, int drawMode, int antiAliasMode);

		[DllImport(IMGLIB)]
		public static extern int FillCircleInImage(IntPtr image, int index, int centerX, int centerY, int radius, double intensity, int drawMode, int antiAliasMode);

		[DllImport(IMGLIB)]
		public static extern int DrawEllipseInImage(IntPtr image, int index, int centerX, int centerY, int axisA, int axisB, double rotation, double intensity, int thickness, int drawMode, int antiAliasMode);

		[DllImport(IMGLIB)]
		public static extern int FillEllipseInImage(IntPtr image, int index, int centerX, int centerY, int axisA, int axisB, double rotation, double intensity, int drawMode, int antiAliasMode);

		/// <summary>
		/// Fills with a double intensity and a double maxDelta. FloodFillBitwise below takes an int
		/// draw mode and an int value instead.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int FloodFillMono(IntPtr image, int index, int centerX, int centerY, double intensity, double maxDelta);

		[DllImport(IMGLIB)]
		public static extern int FloodFillBitwise(IntPtr image, int index, int centerX, int centerY, int drawMode, int val);

		/// <summary>
		/// Area2D is passed by value here, unlike the ref Area2D of
		/// CreateAreaAffineTransformedImage.
		/// </summary>
		[DllImport(IMGLIB)]
		public static extern int DrawAreaInImage(IntPtr image, int index, Area2D area, double intensity, int thickness, int drawMode, int antiAliasMode);

		[DllImport(IMGLIB)]
		public static extern int FillAreaInImage(IntPtr image, int index, Area2D area, double intensity, int drawMode, int antiAliasMode);

		#endregion
	}

}
