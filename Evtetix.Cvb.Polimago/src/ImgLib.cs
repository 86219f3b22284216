/*
 * Declares the managed entry points into the native CVCImg image library, so the rest of the
 * assembly can call its geometry, image, pixel-list, licensing, error and drawing functions. Most
 * members are extern declarations that the runtime binds to native exports on first use; the only
 * managed code is a wrapper that copies an error string. The class holds no state, so each call is
 * independent except where one call produces a handle, size or count that a later call consumes.
 * Geometry functions come in two overload families that bind to the same exports: one takes the
 * older Cvb.Image structs, the other takes Area2D, Matrix2D, AffineMatrix2D and RectD. Images and
 * pixel lists travel as raw IntPtr handles with no SafeHandle around them, so nothing here
 * releases them automatically.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using static Cvb.Image;

namespace Evtetix.Cvb
{
    /// <summary>
    /// On the .NET Framework this attribute skips the unmanaged-code permission stack walk on every
    /// call into these externs. The class has no access modifier, so it is internal and only this
    /// assembly can reach the bindings directly.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    static class ImgLib
    {
        /// <summary>
        /// The runtime's native loader resolves this name lazily, at the first call of any extern,
        /// and adds the platform's usual prefix and extension when probing. A missing library
        /// therefore surfaces as DllNotFoundException at that first call, not when the class loads.
        /// A missing export raises EntryPointNotFoundException only for the function concerned.
        /// </summary>
        public const string IMGLIB = "CVCImg";

        #region "Classic Cvb.Image (002) overloads"

        /// <summary>
        /// The classic overloads bind to the same native exports as the Matrix, Area2D and
        /// AffineMatrix2D regions below, because DllImport matches by method name. C# picks between
        /// them by the struct type of the arguments. Structs are passed by value, so each must have
        /// the memory layout the export reads. Check the one-byte result before using
        /// inverseMatrix, since a singular matrix has no inverse.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InverseMatrix(TMatrix matrix, out TMatrix inverseMatrix);
        /// <summary>
        /// A determinant of zero means the matrix is singular, which is the case in which
        /// InverseMatrix cannot produce an inverse.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern double MatrixDeterminant(TMatrix matrix);
        /// <summary>
        /// This R form keeps double coordinates, so sub-pixel positions survive the transform.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void MatrixRTransform(double xIn, double yIn, TMatrix matrix, out double xOut, out double yOut);
        [DllImport(IMGLIB)]
        public static extern void MatrixITransform(int xIn, int yIn, TMatrix matrix, out int xOut, out int yOut);
        [DllImport(IMGLIB)]
        public static extern void MatrixTransformArea(TArea areaIn, TMatrix matrix, out TArea areaOut);
        /// <summary>
        /// Builds the matrix from a single angle and writes it to the out parameter. The caller's
        /// variable needs no prior initialisation.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void RotationMatrix(double angle, out TMatrix matrix);
        /// <summary>
        /// Arguments are named by row and column. For example, SetMatrix(1, 0, 0, 1, out m) gives
        /// the identity, and SetMatrix(2, 0, 0, 2, out m) scales both axes by 2.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void SetMatrix(double a11, double a12, double a21, double a22, out TMatrix matrix);
        /// <summary>
        /// Matrix products do not commute, so swapping lhs and rhs generally changes res.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void MultiplyMatrices(TMatrix lhs, TMatrix rhs, out TMatrix res);
        /// <summary>
        /// The result is a TDRect computed from the area together with the given coordinate map,
        /// not from the area alone.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void BoundingRectangle(TArea area, TCoordinateMap coordinateSystem, out TDRect rectangle);
        /// <summary>
        /// img must be a live image handle. On a false result, area should not be used.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool MaxImageArea(System.IntPtr img, out TArea area);
        /// <summary>
        /// An area is set from three points given as x/y pairs in the order of the parameters.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void SetArea(double x0, double y0, double x1, double y1, double x2, double y2, out TArea area);
        /// <summary>
        /// The axis-aligned form: four edge values are turned into the same TArea type that SetArea
        /// produces.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void SetRectArea(double left, double top, double right, double bottom, out TArea area);
        /// <summary>
        /// Composition of coordinate maps is order-dependent, so coordinateSystem1 and
        /// coordinateSystem2 cannot be swapped freely.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void ComposeCoordinateMaps(TCoordinateMap coordinateSystem1, TCoordinateMap coordinateSystem2, out TCoordinateMap coordinateSystemOut);
        /// <summary>
        /// Returns a one-byte flag, so the marshaller reads exactly one byte for the bool.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CoordinateMapIsTranslation(TCoordinateMap coordinateSystem);
        /// <summary>
        /// The forward transform returns void and cannot report failure. The inverse below returns
        /// a flag instead, because a map without an inverse cannot be undone.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void CoordinateMapTransform(double xI, double yI, TCoordinateMap coordinateSystem, out double xP, out double yP);
        /// <summary>
        /// xP and yP hold meaningful values only when this returns true.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CoordinateMapInverseTransform(double xI, double yI, TCoordinateMap coordinateSystem, out double xP, out double yP);
        /// <summary>
        /// The area counterpart of CoordinateMapTransform, also without a failure result.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void CoordinateMapTransformArea(TArea areaIn, TCoordinateMap coordinateSystem, out TArea areaOut);
        /// <summary>
        /// As with the point inverse, areaOut is only usable when the result is true.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CoordinateMapInverseTransformArea(TArea areaIn, TCoordinateMap coordinateSystem, out TArea areaOut);
        /// <summary>
        /// Fills the caller's map entirely through the out parameter, so it needs no prior value.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void InitCoordinateMap(out TCoordinateMap coordinateSystem);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InverseCoordinateMap(TCoordinateMap coordinateSystemIn, out TCoordinateMap coordinateSystemOut);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetImageCoordinates(System.IntPtr image, out TCoordinateMap coordinateSystem);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetImageCoordinates(System.IntPtr image, TCoordinateMap coordinateSystem);
        /// <summary>
        /// ImageAreaToPixel and PixelAreaToImage are the two directions of one mapping for a given
        /// image. Applying one after the other should reproduce the input within floating-point
        /// error.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void ImageAreaToPixel(System.IntPtr image, TArea imageArea, out TArea pixelArea);
        [DllImport(IMGLIB)]
        public static extern void PixelAreaToImage(System.IntPtr image, TArea pixelArea, out TArea imageArea);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CopyImageArea(System.IntPtr sourceImage, System.IntPtr destinationImage, int sourcePlane, int destinationPlane, TArea area, int targetX, int targetY);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InitializeImageArea(System.IntPtr image, int plane, TArea area, int value);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InitializeImageAreaEx(System.IntPtr image, int plane, TArea area, double value);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ImageHistogram(System.IntPtr image, int plane, int density, TArea area, [MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] int[] histogram);
        [DllImport(IMGLIB)]
        public static extern int ScanPlaneUnary(System.IntPtr image, int plane, TArea area, int density, bool useCS, TFPixelUnary pixelCallback, TFLine startLineCallback, TFLine endLineCallback, System.IntPtr pPrivate);
        [DllImport(IMGLIB)]
        public static extern int ScanPlaneBinary(System.IntPtr image1, System.IntPtr image2, int plane1, int plane2, TArea area, int density, int dX, int dY, bool useCS, TFPixelBinary pixelBinaryCallback, TFLine startLineCallback, TFLine endLineCalback, System.IntPtr pPrivate);
        [DllImport(IMGLIB)]
        public static extern int ScanImageUnary(System.IntPtr image, TArea area, int density, bool useCS, TFPixelUnary pixelCallback, TFLine startLineCallback, TFLine endLineCallback, System.IntPtr pPrivate);
        [DllImport(IMGLIB)]
        public static extern int ScanImageBinary(System.IntPtr image1, System.IntPtr image2, TArea area, int density, int dX, int dY, bool useCS, TFPixelBinary pixelCallback, TFLine startLineCallback, TFLine endLineCallback, System.IntPtr pPrivate);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateAreaSubImage(System.IntPtr imageIn, TArea area, out System.IntPtr imageOut);
        [DllImport(IMGLIB)]
        public static extern int CreateImageFromPointer(System.IntPtr pImageMem, System.IntPtr memSize, int width, int height, int numPlanes, int dataType, System.IntPtr pitchX, System.IntPtr pitchY, System.IntPtr pitchPlane, [MarshalAs(UnmanagedType.LPArray)] int[] planeOrder, PFFINALRELEASE releaseCallback, System.IntPtr pUserData, out System.IntPtr imageOut);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateMatrixTransformedImage(System.IntPtr image, TMatrix matrix, out System.IntPtr imageOut);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateAffineTransformedImage(System.IntPtr image, ref TCoordinateMap matrix, out System.IntPtr imageOut);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateAreaAffineTransformedImage(System.IntPtr image, ref TCoordinateMap matrix, ref TArea area, out System.IntPtr imageOut);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateMatrixTransformedImageEx(System.IntPtr image, TMatrix matrix, out System.IntPtr imgOut);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateSubImage(System.IntPtr image, TArea area, out System.IntPtr imageOut);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateTransformedImage(System.IntPtr inImage, int targetWidth, int targetHeight, TFNonlinear transformationCallback, System.IntPtr pPrivate, out System.IntPtr outImage);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CalculateWhiteBalance(System.IntPtr image, TArea area, out double gainRed, out double gainGreen, out double gainBlue);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool TransformPixelListCoordinates(System.IntPtr pixelList, TCoordinateMap coordinateSystem);
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool TransformPixelListMatrix(System.IntPtr pixelList, TMatrix matrix, double offsetX, double offsetY);
        [DllImport(IMGLIB)]
        public static extern int DrawAreaInImage(System.IntPtr image, int index, TArea area, double intensity, int thickness, int drawMode, int antiAliasMode);
        [DllImport(IMGLIB)]
        public static extern int FillAreaInImage(System.IntPtr image, int index, TArea area, double intensity, int drawMode, int antiAliasMode);

        #endregion

        #region "License"

        /// <summary>
        /// The license functions return plain int values and take no buffers.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int GetLicenseInfo();

        [DllImport(IMGLIB)]
        public static extern int GetSerialNumber();

        /// <summary>
        /// UpdateLicenses and UpdateLicensesDeep bind to two separate native exports.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int UpdateLicenses();

        [DllImport(IMGLIB)]
        public static extern int GetLicenseCount();

        /// <summary>
        /// index pairs with the count from GetLicenseCount. isFoundation has no MarshalAs, so it is
        /// read as a 4-byte BOOL.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int GetLicenseInfoEx(int index, out int serialNumber, out bool isFoundation);

        [DllImport(IMGLIB)]
        public static extern int UpdateLicensesDeep();

        #endregion "License"

        #region "MagicNumber"

        /// <summary>
        /// Each StringBuilder must already have its capacity set. The matching ref IntPtr carries
        /// that size in, and the native side may write a value back to the caller's variable.
        /// ThrowOnUnmappableChar makes characters outside the ANSI code page throw instead of being
        /// silently replaced.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int GetMagicNumber(IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szProviderName, ref IntPtr providerNameBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szToolId, ref IntPtr toolIDBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szMagicNumber, ref IntPtr magicNumberBufferSize, out int serialNumber);

        /// <summary>
        /// The count bounds the index passed to GetMagicNumber.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int GetMagicNumberCount();

        /// <summary>
        /// The tool-filtered counterpart of GetMagicNumber: szToolId selects the tool, so it drops
        /// the tool-id output buffer.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int GetToolMagicNumber([MarshalAs(UnmanagedType.LPStr)] string szToolId, IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szProviderName, ref IntPtr providerNameBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szMagicNumber, ref IntPtr magicNumberBufferSize, out int serialNumber);

        /// <summary>
        /// The count for one tool, which bounds the index of GetToolMagicNumber.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int GetToolMagicNumberCount([MarshalAs(UnmanagedType.LPStr)] string szToolID);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsSerialNumberAvailable(int serialNumber);

        /// <summary>
        /// ignoreSerial999 has no MarshalAs, so it is sent as a 4-byte BOOL, while the result is
        /// read as one byte.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsToolMagicNumberAvailable([MarshalAs(UnmanagedType.LPStr)] string szToolID, bool ignoreSerial999);

        #endregion

        #region "Matrix"

        [DllImport(IMGLIB)]
        public static extern double Argument(double x, double y);

        /// <summary>
        /// This region repeats the classic matrix bindings for Matrix2D; the same export serves
        /// both overloads.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InverseMatrix(Matrix2D matrix, out Matrix2D inverseMatrix);

        /// <summary>
        /// Zero here likewise marks a Matrix2D that InverseMatrix cannot invert.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern double MatrixDeterminant(Matrix2D matrix);

        [DllImport(IMGLIB)]
        public static extern void MatrixRTransform(double xIn, double yIn, Matrix2D matrix, out double xOut, out double yOut);

        [DllImport(IMGLIB)]
        public static extern void MatrixITransform(int xIn, int yIn, Matrix2D matrix, out int xOut, out int yOut);

        /// <summary>
        /// Matrix2D and Area2D counterpart of the classic MatrixTransformArea.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void MatrixTransformArea(Area2D areaIn, Matrix2D matrix, out Area2D areaOut);

        [DllImport(IMGLIB)]
        public static extern void RotationMatrix(double angle, out Matrix2D matrix);

        [DllImport(IMGLIB)]
        public static extern void SetMatrix(double a11, double a12, double a21, double a22, out Matrix2D matrix);

        /// <summary>
        /// As with the classic form, lhs and rhs are not interchangeable.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void MultiplyMatrices(Matrix2D lhs, Matrix2D rhs, out Matrix2D res);

        #endregion

        #region "Area2D"

        /// <summary>
        /// Returns a RectD rather than a TDRect; otherwise it mirrors the classic
        /// BoundingRectangle.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void BoundingRectangle(Area2D area, AffineMatrix2D coordinateSystem, out RectD rectangle);

        /// <summary>
        /// Same export as the classic MaxImageArea; the out type selects this overload.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool MaxImageArea(IntPtr img, out Area2D area);

        [DllImport(IMGLIB)]
        public static extern void SetArea(double x0, double y0, double x1, double y1, double x2, double y2, out Area2D area);

        [DllImport(IMGLIB)]
        public static extern void SetRectArea(double left, double top, double right, double bottom, out Area2D area);

        /// <summary>
        /// A third SetRectArea overload takes a RectD by value, so a rectangle already held as a
        /// struct needs no unpacking into four doubles.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void SetRectArea(RectD rect, out Area2D area);

        #endregion

        #region "AffineMatrix2D"

        /// <summary>
        /// The AffineMatrix2D family mirrors the classic TCoordinateMap bindings, and the two
        /// families bind to the same exports by name.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void ComposeCoordinateMaps(AffineMatrix2D coordinateSystem1, AffineMatrix2D coordinateSystem2, out AffineMatrix2D coordinateSystemOut);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CoordinateMapIsTranslation(AffineMatrix2D coordinateSystem);

        [DllImport(IMGLIB)]
        public static extern void CoordinateMapTransform(double xI, double yI, AffineMatrix2D coordinateSystem, out double xP, out double yP);

        /// <summary>
        /// Only trust xP/yP when the flag is true.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CoordinateMapInverseTransform(double xI, double yI, AffineMatrix2D coordinateSystem, out double xP, out double yP);

        [DllImport(IMGLIB)]
        public static extern void CoordinateMapTransformArea(Area2D areaIn, AffineMatrix2D coordinateSystem, out Area2D areaOut);

        /// <summary>
        /// areaOut is only meaningful on a true result.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CoordinateMapInverseTransformArea(Area2D areaIn, AffineMatrix2D coordinateSystem, out Area2D areaOut);

        [DllImport(IMGLIB)]
        public static extern void InitCoordinateMap(out AffineMatrix2D coordinateSystem);

        /// <summary>
        /// false means the map has no inverse.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InverseCoordinateMap(AffineMatrix2D coordinateSystemIn, out AffineMatrix2D coordinateSystemOut);

        #endregion

        #region "GenericObject"

        /// <summary>
        /// Type checks on an arbitrary handle, useful before passing it to a function that expects
        /// an image.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsImage(IntPtr handle);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsIUnknown(IntPtr handle);

        /// <summary>
        /// Returns the native reference count of the handle as an int.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int RefCount(IntPtr handle);

        [DllImport(IMGLIB)]
        public static extern int ReleaseImage(IntPtr handle);

        /// <summary>
        /// The handle is passed by ref, so the native side can write to the caller's variable as
        /// well as act on the object.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReleaseObject(ref IntPtr handle);

        [DllImport(IMGLIB)]
        public static extern int ReleaseIUnknown(IntPtr handle);

        /// <summary>
        /// ShareImage returns int while ShareObject below returns a one-byte bool, although both
        /// take only the handle.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int ShareImage(IntPtr handle);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ShareObject(IntPtr handle);

        #endregion "GenericObject"

        #region "HandleImage"

        // bit width

        [DllImport(IMGLIB)]
        public static extern int BitsPerPixel(int dataType);

        /// <summary>
        /// Takes a data-type code, not an image handle. Obtain the code from ImageDatatype for a
        /// given plane.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int BytesPerPixel(int dataType);

        /// <summary>
        /// minVal and maxVal are only meaningful when this returns true.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetDatatypeMinMaxVal(int dataType, out int minVal, out int maxVal);

        // image properties

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetImageCoordinates(IntPtr image, out AffineMatrix2D coordinateSystem);

        /// <summary>
        /// The origin is read as two doubles. SetImageOrigin writes the same pair back to the
        /// image.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetImageOrigin(IntPtr image, out double x, out double y);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HasOverlay(IntPtr image);

        /// <summary>
        /// Returns an int code; NumPlanesNeededPerImage accepts the same kind of code.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int ImageColorModel(IntPtr image);

        /// <summary>
        /// Data type is per plane, so each plane of a multi-plane image may need its own query.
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

        /// <summary>
        /// Predicates on a data-type code, used together with ImageDatatype.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsFloatDatatype(int dataType);

        /// <summary>
        /// Takes a generic handle rather than an image, like IsImage.
        /// </summary>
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
        /// Takes a color-model code as returned by ImageColorModel, not an image.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int NumPlanesNeededPerImage(int colorModel);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetImageCoordinates(IntPtr image, AffineMatrix2D coordinateSystem);

        /// <summary>
        /// The new origin is written on the image handle itself.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetImageOrigin(IntPtr image, double x, double y);

        // map positions between area of image, pixel area of image and ims coordinate system

        [DllImport(IMGLIB)]
        public static extern void ImageAreaToPixel(IntPtr image, Area2D imageArea, out Area2D pixelArea);

        /// <summary>
        /// The void form cannot report failure, while ImageToPixelCoordinates below returns a flag
        /// that guards its outputs.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void ImageToPixel(IntPtr image, double xI, double yI, out double xP, out double yP);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ImageToPixelCoordinates(IntPtr image, double xI, double yI, out double xP, out double yP);

        /// <summary>
        /// The reverse of ImageAreaToPixel for the same image.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void PixelAreaToImage(IntPtr image, Area2D pixelArea, out Area2D imageArea);

        /// <summary>
        /// PixelToImage and PixelToImageCoordinates mirror the ImageToPixel pair: a void form and a
        /// flag-returning form.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void PixelToImage(IntPtr image, double xP, double yP, out double xI, out double yI);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool PixelToImageCoordinates(IntPtr image, double xP, double yP, out double xI, out double yI);

        // misc

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CopyImageArea(IntPtr sourceImage, IntPtr destinationImage, int sourcePlane, int destinationPlane, Area2D area, int targetX, int targetY);

        /// <summary>
        /// Copies a rectangle from one plane to one plane, given as four int edges instead of an
        /// Area2D.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CopyImageRect(IntPtr sourceImage, IntPtr destinationImage, int sourcePlane, int destinationPlane, int srcLeft, int srcTop, int srcRight, int srcBottom, int targetX, int targetY);

        /// <summary>
        /// Has no plane parameters, unlike CopyImageRect, so the call does not select a single
        /// plane.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CopyImageRectPlanes(IntPtr sourceImage, IntPtr destinationImage, int srcLeft, int srcTop, int srcRight, int srcBottom, int targetX, int targetY);

        /// <summary>
        /// Copies the overlay from one image handle onto another.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CopyOverlay(IntPtr sourceImage, IntPtr targetImage);

        /// <summary>
        /// pBase and addrVPAT come back as raw addresses with no lifetime tracking on the managed
        /// side. Keep the image alive while they are in use.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetImageVPA(IntPtr image, int plane, out IntPtr pBase, out IntPtr addrVPAT);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InitializeImageArea(IntPtr image, int plane, Area2D area, int value);

        /// <summary>
        /// The double-valued fill suits float data types, where an int value cannot express
        /// fractions.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InitializeImageAreaEx(IntPtr image, int plane, Area2D area, double value);

        // pixel operations

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ImageHistogram(IntPtr image, int plane, int density, Area2D area, [MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] int[] histogram);

        /// <summary>
        /// PixVal returns the value directly with no success flag. GetPixel below returns a bool
        /// alongside an out value.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int PixVal(IntPtr image, int plane, int x, int y);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetPixel(IntPtr image, int plane, int x, int y, out int value);

        /// <summary>
        /// value is passed by ref, so the caller must hold it in a variable even though it is only
        /// an input to the write.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetPixel(IntPtr image, int index, int x, int y, ref int value);

        // scanning

        [DllImport(IMGLIB)]
        public static extern int ScanPlaneUnary(IntPtr image, int plane, Area2D area, int density, bool useCS, PixelUnaryCallback pixelCallback, LineCallback startLineCallback, LineCallback endLineCallback, IntPtr pPrivate);

        /// <summary>
        /// Same layout as the classic ScanPlaneBinary, but with the PixelBinaryCallback and
        /// LineCallback delegate types.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int ScanPlaneBinary(IntPtr image1, IntPtr image2, int plane1, int plane2, Area2D area, int density, int dX, int dY, bool useCS, PixelBinaryCallback pixelBinaryCallback, LineCallback startLineCallback, LineCallback endLineCalback, IntPtr pPrivate);

        /// <summary>
        /// The delegates must stay alive until the scan returns.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int ScanImageUnary(IntPtr image, Area2D area, int density, bool useCS, PixelUnaryCallback pixelCallback, LineCallback startLineCallback, LineCallback endLineCallback, IntPtr pPrivate);

        [DllImport(IMGLIB)]
        public static extern int ScanImageBinary(IntPtr image1, IntPtr image2, Area2D area, int density, int dX, int dY, bool useCS, PixelBinaryCallback pixelCallback, LineCallback startLineCallback, LineCallback endLineCallback, IntPtr pPrivate);

        // image stream, raw statics

        [DllImport(IMGLIB)]
        public static extern IntPtr ImageToMemorySize(IntPtr image);

        /// <summary>
        /// capacity is an IntPtr, the same width as the value ImageToMemorySize returns, so that
        /// size can be passed straight through. memory is a caller-owned unmanaged buffer.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ImageToMemory(IntPtr image, IntPtr memory, IntPtr capacity);

        /// <summary>
        /// The raw-size query is the counterpart used with ImageToMemoryRaw.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern IntPtr ImageToMemoryRawSize(IntPtr image);

        /// <summary>
        /// Adds a layout code to the raw export; the buffer and capacity rules match ImageToMemory.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ImageToMemoryRaw(IntPtr image, IntPtr memory, IntPtr capacity, int layout);

        /// <summary>
        /// Produces a new image handle from a buffer, using the same memory and capacity shape as
        /// ImageToMemory.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool MemoryToImage(IntPtr memory, IntPtr capacity, out IntPtr image);

        // image file io

        [DllImport(IMGLIB, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LoadImageFileW(string fileName, out IntPtr image);

        /// <summary>
        /// The Ansi form converts fileName to the system code page without ThrowOnUnmappableChar.
        /// Characters it cannot map are replaced rather than rejected, so the W form is needed for
        /// paths outside that code page.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LoadImageFile(string fileName, out IntPtr image);

        /// <summary>
        /// The W form marshals fileName as UTF-16, so any path a .NET string can hold is passed
        /// intact.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WriteImageFileW(IntPtr image, string fileName);

        [DllImport(IMGLIB, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WriteImageFile(IntPtr image, string fileName);

        /// <summary>
        /// windowHandle is passed as a raw IntPtr window handle.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CopyImageClipboard(IntPtr image, IntPtr windowHandle);

        /// <summary>
        /// On success the pasted image arrives as a new handle in the out parameter.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool PasteClipboardImage(IntPtr windowHandle, out IntPtr image);

        /// <summary>
        /// quality is passed straight through as a double, with the file name marshalled as UTF-16.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WriteLossyImageFileW(IntPtr image, Double quality, string fileName);

        [DllImport(IMGLIB, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WriteLossyImageFile(IntPtr image, Double quality, string fileName);

        // image display

        [DllImport(IMGLIB)]
        public static extern void ImageToDC(IntPtr image, IntPtr deviceContext, int left, int top, int sourceLeft, int sourceTop, int sourceRight, int sourceBottom, int targetWidth, int targetHeight, int redPlane, int greenPlane, int bluePlane, double gain, int offset);

        /// <summary>
        /// Takes the same arguments as ImageToDC plus a trailing mode.
        /// redPlane/greenPlane/bluePlane pick which image planes feed each display channel.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void ImageToDCEx(IntPtr image, IntPtr deviceContext, int left, int top, int sourceLeft, int sourceTop, int sourceRight, int sourceBottom, int targetWidth, int targetHeight, int redPlane, int greenPlane, int bluePlane, double gain, int offset, int mode);

        #endregion "HandleImage"

        #region "ImageCreation"

        /// <summary>
        /// The ImageCreation functions return new handles through out IntPtr. Nothing in this class
        /// wraps or frees them.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateAreaSubImage(IntPtr imageIn, Area2D area, out IntPtr imageOut);

        /// <summary>
        /// The IntPtr overload lets the caller pass coefficients held in unmanaged memory.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateColorTransform(IntPtr sourceImage, int targetDimension, bool reflect, IntPtr coefficients, out IntPtr targetImage);

        /// <summary>
        /// The double[] overload pins a managed array for the duration of the call. Both overloads
        /// reach the same export.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateColorTransform(IntPtr sourceImage, int targetDimension, bool reflect, [MarshalAs(UnmanagedType.LPArray)] double[] coefficients, out IntPtr targetImage);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateColorFeatureImage(IntPtr imgIn, out IntPtr imgOut);

        /// <summary>
        /// forceOverlay has no MarshalAs, so it is sent as a 4-byte BOOL.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateCompatibleImage(IntPtr inImage, int width, int height, bool forceOverlay, out IntPtr outImage);

        /// <summary>
        /// arrayLength is pointer-sized and should equal images.Length, because the native side
        /// sees only a pointer to the first handle.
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

        /// <summary>
        /// CreateGenericImage chooses an overlay flag, while CreateGenericImageDT below takes an
        /// explicit data-type code instead.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateGenericImage(int dimension, int width, int height, bool forceOverlay, out IntPtr image);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateGenericImageDT(int dimension, int width, int height, int datatype, out IntPtr image);

        /// <summary>
        /// count and plane select the planes involved; share chooses whether the result shares
        /// memory with inImage.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateImageDeleteList(IntPtr inImage, int plane, int count, bool share, out IntPtr outImage);

        /// <summary>
        /// The newer counterpart of the classic CreateImageFromPointer, taking
        /// FinalReleaseCallback. Keep that delegate referenced for as long as the native side may
        /// still call it.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int CreateImageFromPointer(IntPtr pImageMem, IntPtr memSize, int width, int height, int numPlanes, int dataType, IntPtr pitchX, IntPtr pitchY, IntPtr pitchPlane, [MarshalAs(UnmanagedType.LPArray)] int[] planeOrder, FinalReleaseCallback releaseCallback, IntPtr pUserData, out IntPtr imageOut);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateImageInsertList(IntPtr image1, IntPtr image2, int plane, bool share, bool intersect, out IntPtr img);

        /// <summary>
        /// Maps a source rectangle onto a destination of the given width and height, so sizes that
        /// differ from the rectangle rescale it.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateImageMap(IntPtr sourceImage, int sourceLeft, int sourceTop, int sourceRight, int sourceBottom, int destinationWidth, int destinationHeight, out IntPtr destinationImage);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateImageSubList(IntPtr inImage, int plane, int count, bool share, out IntPtr outImg);

        /// <summary>
        /// As with CreateColorTransform, coefficients can come from unmanaged memory via IntPtr or
        /// from a pinned double[] in the next overload.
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
        /// The map is passed by ref, as in the classic overload.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateAffineTransformedImage(IntPtr image, ref AffineMatrix2D matrix, out IntPtr imageOut);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateAreaAffineTransformedImage(IntPtr image, ref AffineMatrix2D matrix, ref Area2D area, out IntPtr imageOut);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateMatrixTransformedImageEx(IntPtr image, Matrix2D matrix, out IntPtr imgOut);

        /// <summary>
        /// One call yields two new handles, and the caller must manage both.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateMinMaxImage(IntPtr image, out IntPtr imageMin, out IntPtr imageMax);

        /// <summary>
        /// Also returns two handles, one for the mean and one for the variance.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateMeanVarianceImage(IntPtr img, out IntPtr imageMean, out IntPtr imageVariance);

        /// <summary>
        /// The meaning of targetMeanMin and targetVarianceMax depends on mode, so the pair is
        /// interpreted by the native code.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateNormalizedImage(IntPtr inImage, int mode, double targetMeanMin, double targetVarianceMax, out IntPtr outImg);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateOverlayImage(IntPtr inImg, out IntPtr outImg);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateNonOverlayImage(IntPtr inImg, out IntPtr outImg);

        /// <summary>
        /// The Ex variant adds alphaTotal; this form has no such parameter.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreatePolarImage(IntPtr image, Double x, Double y, Double startAngle, Double minRadius, Double maxRadius, out IntPtr imageOut);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreatePolarImageEx(IntPtr image, Double x, Double y, Double startAngle, Double alphaTotal, Double minRadius, Double maxRadius, out IntPtr imageOut);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateInversePolarImage(IntPtr src, Double alpha0, Double rMin, out IntPtr dst);

        /// <summary>
        /// Unlike CreateInversePolarImage, dst is passed in rather than returned, so it must be an
        /// existing image that this call writes into.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool InversePolarTransform(IntPtr src, Double cx, Double cy, Double alpha0, Double rMin, IntPtr dst);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateSubImage(IntPtr image, Area2D area, out IntPtr imageOut);

        /// <summary>
        /// Same shape as the classic CreateTransformedImage, with the NonlinearCallback delegate
        /// type.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateTransformedImage(IntPtr inImage, int targetWidth, int targetHeight, NonlinearCallback transformationCallback, IntPtr pPrivate, out IntPtr outImage);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool MapTo8Bit(IntPtr image, bool collectiveNormalization, out IntPtr imageOut);

        /// <summary>
        /// Applies the gains to the image handle itself rather than creating a new one, and pairs
        /// with CalculateWhiteBalance.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ApplyWhiteBalance(IntPtr image, double gainRed, double gainGreen, double gainBlue);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CalculateWhiteBalance(IntPtr image, Area2D area, out double gainRed, out double gainGreen, out double gainBlue);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreatePanoramicImageMap(IntPtr imageA, IntPtr imageB, int panoMode, out IntPtr imgOut);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateRotatedImageMap(IntPtr imgIn, int rotation, out IntPtr imgOut);

        /// <summary>
        /// Takes three input images plus a gain and returns a new corrected image through the out
        /// handle.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreateFlatfieldCorrectedImage(IntPtr imgIn, IntPtr imgFlat, IntPtr imgDark, double gain, out IntPtr imgOut);

        #endregion

        #region "PixelList"

        /// <summary>
        /// data is pinned for the call. Its length should cover one pixel's values for the list's
        /// dimension, which PixelListDimension reports.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool AddPixel(IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] data);

        /// <summary>
        /// Returns the resulting list directly as an IntPtr instead of via an out parameter with a
        /// flag.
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
        /// The dimension fixed at creation is the one PixelListDimension later reports and
        /// AddPixel's data must match.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern IntPtr CreatePixelList(int dimension);

        /// <summary>
        /// The parameter named Bottom is capitalised unlike its siblings; the name does not affect
        /// binding, which uses position.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CreatePixelListFromOverlay(IntPtr imageIn, int dimension, int left, int top, int right, int Bottom, out IntPtr pixelList);

        /// <summary>
        /// Obsolete produces a compile-time warning that points callers to FindMaximaEx, which
        /// takes a double threshold.
        /// </summary>
        [DllImport(IMGLIB)]
        [Obsolete("Use FindMaximaEx instead.")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool FindMaxima(IntPtr image, int plane, int left, int top, int right, int bottom, int locality, int threshold, out IntPtr maximaPixelList);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool FindMaximaEx(IntPtr image, int planeIndex, int left, int top, int right, int bottom, int locality, Double threshold, out IntPtr maximaPixelList);

        /// <summary>
        /// Adds subPixelMode and radius to the FindMaximaEx parameters and returns the maxima as a
        /// pixel list.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool FindSubPixelMaxima(IntPtr image, int planeIndex, int left, int top, int right, int bottom, int locality, Double threshold, int subPixelMode, int radius, out IntPtr maxima);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsPixels(IntPtr handle);

        /// <summary>
        /// The int form returns three coordinates. ListPixelEx returns a double per dimension
        /// instead.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ListPixel(IntPtr pixelList, int index, out int x, out int y, out int z);

        /// <summary>
        /// data is filled in place, so it must be allocated by the caller with room for every value
        /// of one entry.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ListPixelEx(IntPtr pixelList, int index, [Out][MarshalAs(UnmanagedType.LPArray)] double[] data);

        /// <summary>
        /// Overwrites the entry at index with the values in data, using the same sizing rule as
        /// AddPixel.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ModifyListPixel(IntPtr list, int index, [MarshalAs(UnmanagedType.LPArray)] double[] data);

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

        /// <summary>
        /// Sorts relative to the point x/y given in the call.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SortPixelsByPosition(IntPtr pixelList, int x, int y);

        /// <summary>
        /// projectionVector is pinned for the call and its length should match the list's
        /// dimension.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SortPixelsEx(IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] projectionVector);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool TransformPixelListCoordinates(IntPtr pixelList, AffineMatrix2D coordinateSystem);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool TransformPixelListMatrix(IntPtr pixelList, Matrix2D matrix, Double offsetX, Double offsetY);

        /// <summary>
        /// numberToKeep bounds the list length after the call.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool TruncatePixelList(IntPtr pixelList, int numberToKeep);

        /// <summary>
        /// qualityProjection has the same sizing rule as SortPixelsEx's vector, and separation is
        /// passed as a double.
        /// </summary>
        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SeparatePixels(IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] qualityProjection, Double separation);

        #endregion

        #region "StmError"

        /// <summary>
        /// The error functions manage a native error record. The Get, Peek and Retract calls
        /// operate on its most recent entry.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void FlushCVBErrorCache();

        /// <summary>
        /// The count is pointer-sized, matching sequenceNumber in GetLastCVBError.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern IntPtr GetCVBErrorCount();

        /// <summary>
        /// The native string stays owned by the library; it is copied, not freed.
        /// </summary>
        public static string GetCVBErrorStringPtr(int errorCode)
        {
            // PtrToStringAnsi returns null when the native pointer is zero, so callers must allow
            // a null result.
            return Marshal.PtrToStringAnsi(GetCVBErrorStringPtrNative(errorCode));
        }

        /// <summary>
        /// EntryPoint binds this private extern to the native export, leaving the managed name free
        /// for the string-returning wrapper above.
        /// </summary>
        [DllImport(IMGLIB, EntryPoint = "GetCVBErrorStringPtr")]
        private static extern IntPtr GetCVBErrorStringPtrNative(int errorCode);

        [DllImport(IMGLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetLastCVBError(out int errorCode, out IntPtr sequenceNumber, IntPtr infoPtr, out IntPtr infoLength, IntPtr contextPtr, out IntPtr contextLength);

        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetLastCVBError(out int errorCode, out IntPtr sequenceNumber, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szInfo, ref IntPtr szInfoMaxLen, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szContext, ref IntPtr szContextMaxLen);

        [DllImport(IMGLIB)]
        public static extern void PauseCVBErrorLogging();

        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool PeekLastCVBError(out int errorCode, out IntPtr sequenceNumber, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szInfo, IntPtr szInfoMaxLen, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szContext, IntPtr szContextMaxLen);

        /// <summary>
        /// Sizes are pointer-sized. errorCodeOffset is added on the native side to the registered
        /// range.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int RegisterCVBErrorStrings(IntPtr hModule, IntPtr firstID, IntPtr count, int errorCodeOffset);

        /// <summary>
        /// szContext is converted to ANSI and throws on characters it cannot map.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern void ReportCVBError(int errorCode, string szContext);

        /// <summary>
        /// erroCode is spelled as declared; the parameter name has no effect on binding.
        /// </summary>
        [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern void ReportCVBErrorEx(int erroCode, string szCustomText, string szContext);

        [DllImport(IMGLIB)]
        public static extern void ResetCVBErrorCount();

        /// <summary>
        /// The pair with PauseCVBErrorLogging.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern void ResumeCVBErrorLogging();

        [DllImport(IMGLIB)]
        public static extern void RetractLastCVBError();

        #endregion

        #region "ImpDraw"

        /// <summary>
        /// The drawing functions return an int status. Parameters here are capitalised, unlike the
        /// rest of the class, which does not affect binding.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int DrawLineInImage(IntPtr Image, int Index, int X0, int Y0, int X1, int Y1, double Intensity, int Thickness, int DrawMode, int AntiAliasMode);

        [DllImport(IMGLIB)]
        public static extern int DrawCircleInImage(IntPtr image, int index, int centerX, int centerY, int radius, double intensity, int thickness, int drawMode, int antiAliasMode);

        /// <summary>
        /// The fill variants drop the thickness parameter that the draw variants take.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int FillCircleInImage(IntPtr image, int index, int centerX, int centerY, int radius, double intensity, int drawMode, int antiAliasMode);

        [DllImport(IMGLIB)]
        public static extern int DrawEllipseInImage(IntPtr image, int index, int centerX, int centerY, int axisA, int axisB, double rotation, double intensity, int thickness, int drawMode, int antiAliasMode);

        [DllImport(IMGLIB)]
        public static extern int FillEllipseInImage(IntPtr image, int index, int centerX, int centerY, int axisA, int axisB, double rotation, double intensity, int drawMode, int antiAliasMode);

        /// <summary>
        /// maxDelta bounds how far neighbouring values may differ from the start point and still be
        /// filled.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int FloodFillMono(IntPtr image, int index, int centerX, int centerY, double intensity, double maxDelta);

        /// <summary>
        /// The bitwise fill takes an int val and a drawMode instead of an intensity and delta.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int FloodFillBitwise(IntPtr image, int index, int centerX, int centerY, int drawMode, int val);

        [DllImport(IMGLIB)]
        public static extern int DrawAreaInImage(IntPtr image, int index, Area2D area, double intensity, int thickness, int drawMode, int antiAliasMode);

        /// <summary>
        /// The Area2D counterpart of the classic FillAreaInImage, binding to the same export.
        /// </summary>
        [DllImport(IMGLIB)]
        public static extern int FillAreaInImage(IntPtr image, int index, Area2D area, double intensity, int drawMode, int antiAliasMode);

        #endregion
    }
}
