/*
 * Declares the managed entry points into the native image library named by IMGLIB: licensing
 * queries, matrix and coordinate-map geometry, image handle lifetime and properties, pixel access
 * and callback-driven scans, memory and file serialization, display, image creation, white
 * balance, pixel lists, error reporting and drawing. Images, pixel lists and other native objects
 * cross as raw IntPtr handles that the managed side passes through without inspecting. Geometry
 * values such as TMatrix, TArea and TCoordinateMap cross as structs, mostly by value for inputs
 * and through out parameters for results. Each declaration's attributes must match the native
 * signature exactly, because nothing on the managed side checks them. GetCVBErrorStringPtr is the
 * only method with a managed body; it turns a native error-text pointer into a string.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

using Cvb.Image;

namespace Evtetix.Cvb
{
  /// <summary>
  /// Under code-access security this attribute skips the runtime's stack walk for the
  /// unmanaged-code permission on every call into these imports. Keeping the class internal keeps
  /// the raw imports out of the public surface.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  internal static class ImgLib
  {
    /// <summary>
    /// Every import below names this constant, so the runtime loader resolves one native library
    /// for all of them, and changing the value retargets every entry point at once.
    /// </summary>
    public const string IMGLIB = "CVCImg";
    /*!
     *  \~english
     *  \defgroup ImgLib_License License Information Functions
     *  \ingroup ImgLib
     *  \{
     *  \~german
     *  \defgroup ImgLib_License Befehle zur Lizenzprüfung
     *  \ingroup ImgLib
     *  \{
     */
    [DllImport(IMGLIB)]
    public static extern int GetLicenseInfo();
    /// <summary>
    /// The license queries return the native int unchanged; nothing here turns a particular value
    /// into an exception, so callers interpret each result themselves.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int GetSerialNumber();
    [DllImport(IMGLIB)]
    public static extern int UpdateLicenses();
    [DllImport(IMGLIB)]
    public static extern int GetLicenseCount();
    /// <summary>
    /// isFoundation has no MarshalAs, so it is marshaled as a four-byte Win32 BOOL; the native side
    /// must write a four-byte value there, not a one-byte bool.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int GetLicenseInfoEx(int index, out int serialNumber, out bool isFoundation);
    [DllImport(IMGLIB)]
    public static extern int UpdateLicensesDeep();
    /// <summary>
    /// Each StringBuilder is marshaled as an ANSI buffer sized from its Capacity, and the matching
    /// ref size tells the native side how large that buffer is. The size passed must not exceed the
    /// builder's capacity. Because the sizes are ref, the native call can also write a value back
    /// into them.
    /// </summary>
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int GetMagicNumber(System.IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szProviderName, ref System.IntPtr providerNameBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szToolId, ref System.IntPtr toolIDBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szMagicNumber, ref System.IntPtr magicNumberBufferSize, out int serialNumber);
    /// <summary>
    /// The count comes back as int while GetMagicNumber takes its index as pointer-sized IntPtr, so
    /// callers convert each index with new IntPtr(i) before the call.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int GetMagicNumberCount();
    /// <summary>
    /// szToolId is converted to ANSI before the call; with ThrowOnUnmappableChar set, a character
    /// the ANSI code page cannot represent throws instead of being silently replaced.
    /// </summary>
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int GetToolMagicNumber([MarshalAs(UnmanagedType.LPStr)] string szToolId, System.IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szProviderName, ref System.IntPtr providerNameBufferSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szMagicNumber, ref System.IntPtr magicNumberBufferSize, out int serialNumber);
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern int GetToolMagicNumberCount([MarshalAs(UnmanagedType.LPStr)] string szToolID);
    /// <summary>
    /// Without a return MarshalAs, the bool result is read as a four-byte BOOL; a native function
    /// returning a one-byte bool here would leave the upper bytes undefined.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool IsSerialNumberAvailable(int serialNumber);
    /// <summary>
    /// Both the ignoreSerial999 argument and the result use four-byte BOOL marshaling, and the tool
    /// id string follows the same ANSI rules as GetToolMagicNumber.
    /// </summary>
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern bool IsToolMagicNumberAvailable([MarshalAs(UnmanagedType.LPStr)] string szToolID, bool ignoreSerial999);
    /*! \} end of group */

    /*!
     *  \~english
     *  \defgroup ImgLib_Transformations     Transformation Functions
     *  \ingroup ImgLib
     *  \{
     *  \~german
     *  \defgroup ImgLib_Transformations     Bildverarbeitung - Transformationen
     *  \ingroup ImgLib
     *  \{
     */
    [DllImport(IMGLIB)]
    public static extern double Argument(double x, double y);
    /// <summary>
    /// From here on some imports read their bool result as one byte (U1) and others as four-byte
    /// BOOL. Each attribute has to stay as declared, since swapping them reads the wrong width. The
    /// matrix is passed by value, so the caller's copy is untouched, and the inverse arrives
    /// through the out parameter.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool InverseMatrix(TMatrix matrix, out TMatrix inverseMatrix);
    /// <summary>
    /// TMatrix is copied into the call; the determinant comes back as the function result.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern double MatrixDeterminant(TMatrix matrix);
    /// <summary>
    /// The real-valued transform keeps double coordinates. MatrixITransform below takes and returns
    /// int coordinates, so pick that one only when integer pixel positions are wanted.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void MatrixRTransform(double xIn, double yIn, TMatrix matrix, out double xOut, out double yOut);
    [DllImport(IMGLIB)]
    public static extern void MatrixITransform(int xIn, int yIn, TMatrix matrix, out int xOut, out int yOut);
    /// <summary>
    /// Maps all of an area's points through the matrix and returns the result as a new TArea
    /// through out; areaIn is a copy and is left unchanged.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void MatrixTransformArea(TArea areaIn, TMatrix matrix, out TArea areaOut);
    [DllImport(IMGLIB)]
    public static extern void RotationMatrix(double angle, out TMatrix matrix);
    /// <summary>
    /// Builds a TMatrix from four coefficients named in row-column order (a11 a12 / a21 a22);
    /// RotationMatrix above fills the same struct from a single angle.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void SetMatrix(double a11, double a12, double a21, double a22, out TMatrix matrix);
    [DllImport(IMGLIB)]
    public static extern void MultiplyMatrices(TMatrix lhs, TMatrix rhs, out TMatrix res);
    /// <summary>
    /// Takes both an area and a coordinate map and returns the enclosing rectangle as a TDRect of
    /// doubles.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void BoundingRectangle(TArea area, TCoordinateMap coordinateSystem, out TDRect rectangle);
    /// <summary>
    /// Reads the result as a four-byte BOOL; area receives the largest area the image handle
    /// allows.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool MaxImageArea(System.IntPtr img, out TArea area);
    /// <summary>
    /// An area is defined by three points (x0,y0), (x1,y1) and (x2,y2), passed here as six doubles.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void SetArea(double x0, double y0, double x1, double y1, double x2, double y2, out TArea area);
    /// <summary>
    /// Both SetRectArea overloads carry no EntryPoint, so both bind to the same native export name:
    /// one with four separate doubles, the other with a TDRect by value.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void SetRectArea(double left, double top, double right, double bottom, out TArea area);
    [DllImport(IMGLIB)]
    public static extern void SetRectArea(TDRect rect, out TArea area);
    /// <summary>
    /// Combines two coordinate maps into a third; both inputs are copies, so neither is changed.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void ComposeCoordinateMaps(TCoordinateMap coordinateSystem1, TCoordinateMap coordinateSystem2, out TCoordinateMap coordinateSystemOut);
    /// <summary>
    /// Returns a one-byte bool that reports whether the map is a pure translation.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CoordinateMapIsTranslation(TCoordinateMap coordinateSystem);
    [DllImport(IMGLIB)]
    public static extern void CoordinateMapTransform(double xI, double yI, TCoordinateMap coordinateSystem, out double xP, out double yP);
    /// <summary>
    /// The forward transform above is void, while the inverse returns a one-byte bool. The out
    /// coordinates are copied back whatever the result, so check the bool before using xP and yP.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CoordinateMapInverseTransform(double xI, double yI, TCoordinateMap coordinateSystem, out double xP, out double yP);
    [DllImport(IMGLIB)]
    public static extern void CoordinateMapTransformArea(TArea areaIn, TCoordinateMap coordinateSystem, out TArea areaOut);
    /// <summary>
    /// Same pattern for areas: the forward area transform is void, the inverse reports success
    /// through its one-byte bool result.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CoordinateMapInverseTransformArea(TArea areaIn, TCoordinateMap coordinateSystem, out TArea areaOut);
    /// <summary>
    /// Fills a TCoordinateMap through out, so the caller needs no initialized struct beforehand.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void InitCoordinateMap(out TCoordinateMap coordinateSystem);
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool InverseCoordinateMap(TCoordinateMap coordinateSystemIn, out TCoordinateMap coordinateSystemOut);
    /// <summary>
    /// IsImage and IsIUnknown take any raw handle and answer through a one-byte bool.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsImage(System.IntPtr handle);
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsIUnknown(System.IntPtr handle);
    /// <summary>
    /// RefCount, ReleaseImage, ReleaseIUnknown and ShareImage return int, while ReleaseObject and
    /// ShareObject return four-byte BOOL; the managed side does no reference bookkeeping of its
    /// own.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int RefCount(System.IntPtr handle);
    [DllImport(IMGLIB)]
    public static extern int ReleaseImage(System.IntPtr handle);
    /// <summary>
    /// The handle is passed by ref, so the native call can overwrite the caller's handle variable
    /// rather than only reading it.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool ReleaseObject(ref System.IntPtr handle);
    [DllImport(IMGLIB)]
    public static extern int ReleaseIUnknown(System.IntPtr handle);
    [DllImport(IMGLIB)]
    public static extern int ShareImage(System.IntPtr handle);
    [DllImport(IMGLIB)]
    public static extern bool ShareObject(System.IntPtr handle);
    /// <summary>
    /// Takes a data type as a plain int, the same kind of value ImageDatatype returns, and works
    /// without any image handle.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int BitsPerPixel(
    int dataType);
    [DllImport(IMGLIB)]
    public static extern int BytesPerPixel(
    int dataType);
    /// <summary>
    /// Both limits come back through out ints and the success flag as a four-byte BOOL.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool GetDatatypeMinMaxVal(
    int dataType,
    out int minVal,
    out int maxVal);
    [DllImport(IMGLIB)]
    public static extern bool GetImageCoordinates(
    System.IntPtr image,
    out TCoordinateMap coordinateSystem);
    /// <summary>
    /// The origin is written into two out doubles and success is a one-byte bool; SetImageOrigin
    /// below takes the same pair by value.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetImageOrigin(
    System.IntPtr image,
    out double x,
    out double y);
    [DllImport(IMGLIB)]
    public static extern bool HasOverlay(
    System.IntPtr image);
    [DllImport(IMGLIB)]
    public static extern int ImageColorModel(
    System.IntPtr image);
    /// <summary>
    /// The data type is queried per plane, so images whose planes differ need one call per plane
    /// index.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int ImageDatatype(
    System.IntPtr image,
    int plane);
    [DllImport(IMGLIB)]
    public static extern int ImageDimension(
    System.IntPtr image);
    [DllImport(IMGLIB)]
    public static extern int ImageHeight(
    System.IntPtr image);
    [DllImport(IMGLIB)]
    public static extern int ImageWidth(
    System.IntPtr image);
    [DllImport(IMGLIB)]
    public static extern bool IsAll8Bit(
    System.IntPtr image);
    [DllImport(IMGLIB)]
    public static extern bool IsFloatDatatype(
    int dataType);
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsGrabber(
    System.IntPtr handle);
    [DllImport(IMGLIB)]
    public static extern bool IsOverlayImage(
    System.IntPtr image);
    [DllImport(IMGLIB)]
    public static extern bool IsSignedDatatype(
    int dataType);
    /// <summary>
    /// Takes a color model as an int, such as the value ImageColorModel returns, and yields a plane
    /// count.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int NumPlanesNeededPerImage(
    int colorModel);
    [DllImport(IMGLIB)]
    public static extern bool SetImageCoordinates(
    System.IntPtr image,
    TCoordinateMap coordinateSystem);
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool SetImageOrigin(
    System.IntPtr image,
    double x,
    double y);
    /// <summary>
    /// ImageAreaToPixel and PixelAreaToImage convert a whole TArea between image and pixel
    /// coordinates, writing the converted area through out.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void ImageAreaToPixel(
    System.IntPtr image,
    TArea imageArea,
    out TArea pixelArea);
    /// <summary>
    /// ImageToPixel is void, while ImageToPixelCoordinates below returns a one-byte bool for the
    /// same inputs. Only the latter lets the caller detect failure before using xP and yP.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void ImageToPixel(
    System.IntPtr image,
    double xI,
    double yI,
    out double xP,
    out double yP);
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ImageToPixelCoordinates(
    System.IntPtr image,
    double xI,
    double yI,
    out double xP,
    out double yP);
    [DllImport(IMGLIB)]
    public static extern void PixelAreaToImage(
    System.IntPtr image,
    TArea pixelArea,
    out TArea imageArea);
    /// <summary>
    /// Mirrors the image-to-pixel pair: the void PixelToImage has a bool-returning
    /// PixelToImageCoordinates twin.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void PixelToImage(
    System.IntPtr image,
    double xP,
    double yP,
    out double xI,
    out double yI);
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool PixelToImageCoordinates(
    System.IntPtr image,
    double xP,
    double yP,
    out double xI,
    out double yI);
    /// <summary>
    /// Copies from one plane of the source to one plane of the destination, with the source region
    /// given as a TArea and placement given by targetX and targetY.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CopyImageArea(
    System.IntPtr sourceImage,
    System.IntPtr destinationImage,
    int sourcePlane,
    int destinationPlane,
    TArea area,
    int targetX,
    int targetY);
    /// <summary>
    /// Same as CopyImageArea, but the source region is an axis-aligned rectangle of four ints.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CopyImageRect(
    System.IntPtr sourceImage,
    System.IntPtr destinationImage,
    int sourcePlane,
    int destinationPlane,
    int srcLeft,
    int srcTop,
    int srcRight,
    int srcBottom,
    int targetX,
    int targetY);
    /// <summary>
    /// Has no plane arguments, so the rectangle is copied for planes as a group rather than one
    /// chosen plane.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CopyImageRectPlanes(
    System.IntPtr sourceImage,
    System.IntPtr destinationImage,
    int srcLeft,
    int srcTop,
    int srcRight,
    int srcBottom,
    int targetX,
    int targetY);
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CopyOverlay(
    System.IntPtr sourceImage,
    System.IntPtr targetImage);
    /// <summary>
    /// Returns two raw pointers per plane through out parameters. They point into native memory,
    /// and managed code can read through them only with Marshal or unsafe access.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool GetImageVPA(
    System.IntPtr image,
    int plane,
    out System.IntPtr pBase,
    out System.IntPtr addrVPAT);
    /// <summary>
    /// The int and Ex variants differ only in the fill value type: int here, double in
    /// InitializeImageAreaEx below.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool InitializeImageArea(
    System.IntPtr image,
    int plane,
    TArea area,
    int value);
    [DllImport(IMGLIB)]
    public static extern bool InitializeImageAreaEx(
    System.IntPtr image,
    int plane,
    TArea area,
    double value);
    /// <summary>
    /// int[] is blittable, so the array is pinned and the native side writes counts straight into
    /// it. The declaration names a fixed length of 256, so the caller allocates at least that many
    /// elements.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ImageHistogram(
    System.IntPtr image,
    int plane,
    int density,
    TArea area,
    [MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] int[] histogram);

    /// <summary>
    /// Returns the pixel value directly with no success flag. GetPixel below reports success
    /// separately and delivers the value through out.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int PixVal(System.IntPtr image, int plane, int x, int y);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetPixel(
    System.IntPtr image,
    int plane,
    int x,
    int y,
    out int value);
    /// <summary>
    /// value is passed by ref, so the native side reads the caller's int in place; the parameter
    /// named index sits where GetPixel has plane.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool SetPixel(
    System.IntPtr image,
    int index,
    int x,
    int y,
    ref int value);
    /// <summary>
    /// The three callbacks are delegates marshaled to function pointers for the duration of the
    /// call, and pPrivate is passed through untouched as caller context. useCS is a four-byte BOOL,
    /// and the result is an int.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int ScanPlaneUnary(
    System.IntPtr image,
    int plane,
    TArea area,
    int density,
    bool useCS,
    TFPixelUnary pixelCallback,
    TFLine startLineCallback,
    TFLine endLineCallback,
    System.IntPtr pPrivate);
    /// <summary>
    /// The binary scan walks two images, each with its own plane; dX and dY are separate int
    /// arguments next to the shared area and density.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int ScanPlaneBinary(
    System.IntPtr image1,
    System.IntPtr image2,
    int plane1,
    int plane2,
    TArea area,
    int density,
    int dX,
    int dY,
    bool useCS,
    TFPixelBinary pixelBinaryCallback,
    TFLine startLineCallback,
    TFLine endLineCalback,
    System.IntPtr pPrivate);
    /// <summary>
    /// The image variants drop the plane argument that the ScanPlane variants take.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int ScanImageUnary(
    System.IntPtr image,
    TArea area,
    int density,
    bool useCS,
    TFPixelUnary pixelCallback,
    TFLine startLineCallback,
    TFLine endLineCallback,
    System.IntPtr pPrivate);
    [DllImport(IMGLIB)]
    public static extern int ScanImageBinary(
    System.IntPtr image1,
    System.IntPtr image2,
    TArea area,
    int density,
    int dX,
    int dY,
    bool useCS,
    TFPixelBinary pixelCallback,
    TFLine startLineCallback,
    TFLine endLineCallback,
    System.IntPtr pPrivate);
    /// <summary>
    /// Returns a pointer-sized value, matching the IntPtr capacity that ImageToMemory takes, so a
    /// size from here can be passed there without narrowing.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern System.IntPtr
    ImageToMemorySize(System.IntPtr image);
    /// <summary>
    /// memory is a raw pointer to a caller-owned buffer and capacity its size; the marshaler does
    /// not allocate or free that buffer.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool ImageToMemory(
    System.IntPtr image,
    System.IntPtr memory,
    System.IntPtr capacity);
    [DllImport(IMGLIB)]
    public static extern System.IntPtr
    ImageToMemoryRawSize(System.IntPtr image);
    /// <summary>
    /// Like ImageToMemory, but with an extra int layout argument, and its size comes from
    /// ImageToMemoryRawSize.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool ImageToMemoryRaw(
    System.IntPtr image,
    System.IntPtr memory,
    System.IntPtr capacity,
    int layout);
    /// <summary>
    /// Reads capacity bytes from memory and returns a new image handle through out, with success as
    /// a four-byte BOOL.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool MemoryToImage(
    System.IntPtr memory,
    System.IntPtr capacity,
    out System.IntPtr image);
    /*! \} */
    /*!
     *  \~english
     *  \defgroup ImgLib_FileIO     File I/O functions
     *  \ingroup ImgLib
     *  \{
     *  \~german
     *  \defgroup ImgLib_FileIO     Bildverarbeitung-Zugriff
     *  \ingroup ImgLib
     *  \{
     */
    [DllImport(IMGLIB, EntryPoint = "LoadImageFileW", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool LoadImageFile(string fileName, out System.IntPtr image);
    /// <summary>
    /// EntryPoint selects the wide-character export, and CharSet.Unicode passes fileName as UTF-16,
    /// so paths with non-ANSI characters reach the native side intact.
    /// </summary>
    [DllImport(IMGLIB, EntryPoint = "WriteImageFileW", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool WriteImageFile(System.IntPtr image, string fileName);
    /// <summary>
    /// Takes a window handle along with the image and returns a one-byte bool; PasteClipboardImage
    /// below returns a four-byte BOOL and a new image handle.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CopyImageClipboard(

      System.IntPtr image,
      System.IntPtr windowHandle);

    [DllImport(IMGLIB)]
    public static extern bool PasteClipboardImage(
      System.IntPtr windowHandle,
      out System.IntPtr image);

    /// <summary>
    /// Uses the wide-character export like the other file functions, but its result is a four-byte
    /// BOOL, whereas LoadImageFile and WriteImageFile read one byte.
    /// </summary>
    [DllImport(IMGLIB, EntryPoint = "WriteLossyImageFileW", CharSet = CharSet.Unicode)]
    public static extern bool WriteLossyImageFile(
      System.IntPtr image,
      double quality,
      string fileName);

    /// <summary>
    /// Draws into a device context: left and top place the output, the four source values select a
    /// rectangle, targetWidth and targetHeight size it, three plane indices feed red, green and
    /// blue, and gain and offset adjust values.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void ImageToDC(
      System.IntPtr image,
      System.IntPtr deviceContext,
      int left,
      int top,
      int sourceLeft,
      int sourceTop,
      int sourceRight,
      int sourceBottom,
      int targetWidth,
      int targetHeight,
      int redPlane,
      int greenPlane,
      int bluePlane,
      double gain,
      int offset);

    /// <summary>
    /// Same argument order as ImageToDC with one extra int mode at the end.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void ImageToDCEx(
      System.IntPtr image,
      System.IntPtr deviceContext,
      int left,
      int top,
      int sourceLeft,
      int sourceTop,
      int sourceRight,
      int sourceBottom,
      int targetWidth,
      int targetHeight,
      int redPlane,
      int greenPlane,
      int bluePlane,
      double gain,
      int offset,
      int mode);
    /*! \} */

    /*!
     *  \~english
     *  \defgroup ImgLib_Generation     Image Generation Functions
     *  \ingroup ImgLib
     *  \{
     *  \~german
     *  \defgroup ImgLib_Generation     Bildverarbeitung - Erstellen von Bildern
     *  \ingroup ImgLib
     *  \{
     */

    [DllImport(IMGLIB)]
    public static extern bool CreateAreaSubImage(
      System.IntPtr imageIn,
      TArea area,
      out System.IntPtr imageOut);

    /// <summary>
    /// This overload passes coefficients as a raw pointer to memory the caller manages; the
    /// double[] overload below binds to the same export and lets the marshaler pin a managed array
    /// instead.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateColorTransform(
    System.IntPtr sourceImage,
    int targetDimension,
    bool reflect,
    System.IntPtr coefficients,
    out System.IntPtr targetImage);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateColorTransform(
    System.IntPtr sourceImage,
    int targetDimension,
    bool reflect,
    [MarshalAs(UnmanagedType.LPArray)] double[] coefficients,
    out System.IntPtr targetImage);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateColorFeatureImage(
    System.IntPtr imgIn,
    out System.IntPtr imgOut);

    /// <summary>
    /// Takes the input image plus a new width and height, with forceOverlay marshaled as a
    /// four-byte BOOL.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateCompatibleImage(
    System.IntPtr inImage,
    int width,
    int height,
    bool forceOverlay,
    out System.IntPtr outImage);

    /// <summary>
    /// The marshaler passes only the array's address, so the element count travels separately in
    /// arrayLength and must match the array.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CreateConcatenatedImage(
      [MarshalAs(UnmanagedType.LPArray)] System.IntPtr[] images,
      System.IntPtr arrayLength,
      bool shareMemory,
      out System.IntPtr imgOut);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateDuplicateImage(
    System.IntPtr inImage,
    out System.IntPtr outImage);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateDuplicateImageEx(
    System.IntPtr inImage,
    out System.IntPtr outImage);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateGenericImage(
    int dimension,
    int width,
    int height,
    bool forceOverlay,
    out System.IntPtr image);

    /// <summary>
    /// Unlike CreateGenericImage, this takes an explicit int datatype and has no forceOverlay flag.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateGenericImageDT(
    int dimension,
    int width,
    int height,
    int datatype,
    out System.IntPtr image);

    /// <summary>
    /// plane and count are ints and share is a four-byte BOOL; the result image comes back through
    /// out.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateImageDeleteList(
    System.IntPtr inImage,
    int plane,
    int count,
    bool share,
    out System.IntPtr outImage);

    /// <summary>
    /// Returns int rather than a bool like the Create functions around it. Pitches and memSize are
    /// pointer-sized, planeOrder is an int array whose length the marshaler does not pass, and if
    /// the native side keeps releaseCallback beyond the call, the caller must keep that delegate
    /// referenced itself.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int CreateImageFromPointer(
      System.IntPtr pImageMem,
      System.IntPtr memSize,
      int width,
      int height,
      int numPlanes,
      int dataType,
      System.IntPtr pitchX,
      System.IntPtr pitchY,
      System.IntPtr pitchPlane,
      [MarshalAs(UnmanagedType.LPArray)] int[] planeOrder,
      PFFINALRELEASE releaseCallback,
      System.IntPtr pUserData,
      out System.IntPtr imageOut);

    /// <summary>
    /// Combines image1 and image2 at the given plane, controlled by the share and intersect flags.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateImageInsertList(
    System.IntPtr image1,
    System.IntPtr image2,
    int plane,
    bool share,
    bool intersect,
    out System.IntPtr img);

    /// <summary>
    /// The source rectangle is given as four ints and the destination size as width and height; the
    /// result comes back through out.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CreateImageMap(
      System.IntPtr sourceImage,
      int sourceLeft,
      int sourceTop,
      int sourceRight,
      int sourceBottom,
      int destinationWidth,
      int destinationHeight,
      out System.IntPtr destinationImage);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateImageSubList(
    System.IntPtr inImage,
    int plane,
    int count,
    bool share,
    out System.IntPtr outImg);

    /// <summary>
    /// Like CreateColorTransform, this comes as a raw-pointer overload and a double[] overload
    /// bound to the same export.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateLinearCombinationImage(
    System.IntPtr sourceImg,
    bool reflect,
    System.IntPtr coefficients,
    out System.IntPtr targetImg);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateLinearCombinationImage(
    System.IntPtr sourceImg,
    bool reflect,
    [MarshalAs(UnmanagedType.LPArray)] double[] coefficients,
    out System.IntPtr targetImg);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateMatrixTransformedImage(
    System.IntPtr image,
    TMatrix matrix,
    out System.IntPtr imageOut);

    /// <summary>
    /// The coordinate map is passed by ref, so the native side gets the caller's struct address
    /// instead of a copy as in the by-value calls.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateAffineTransformedImage(
      System.IntPtr image,
      ref TCoordinateMap matrix,
      out System.IntPtr imageOut);

    /// <summary>
    /// Both the map and the area are passed by ref, with the same by-address rule as
    /// CreateAffineTransformedImage.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateAreaAffineTransformedImage(
      System.IntPtr image,
      ref TCoordinateMap matrix,
      ref TArea area,
      out System.IntPtr imageOut);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateMatrixTransformedImageEx(
    System.IntPtr image,
    TMatrix matrix,
    out System.IntPtr imgOut);

    /// <summary>
    /// One call produces two new images, one through each out handle.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateMinMaxImage(
    System.IntPtr image,
    out System.IntPtr imageMin,
    out System.IntPtr imageMax);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateMeanVarianceImage(
    System.IntPtr img,
    out System.IntPtr imageMean,
    out System.IntPtr imageVariance);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateNormalizedImage(
    System.IntPtr inImage,
    int mode,
    double targetMeanMin,
    double targetVarianceMax,
    out System.IntPtr outImg);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateOverlayImage(
    System.IntPtr inImg,
    out System.IntPtr outImg);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateNonOverlayImage(
    System.IntPtr inImg,
    out System.IntPtr outImg);

    /// <summary>
    /// The Ex variant below adds alphaTotal between startAngle and minRadius, so positional
    /// arguments shift when switching between them.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreatePolarImage(
    System.IntPtr image,
    double x,
    double y,
    double startAngle,
    double minRadius,
    double maxRadius,
    out System.IntPtr imageOut);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreatePolarImageEx(
      System.IntPtr image,
      double x,
      double y,
      double startAngle,
      double alphaTotal,
      double minRadius,
      double maxRadius,
      out System.IntPtr imageOut);

    /// <summary>
    /// CreateInversePolarImage returns a new dst through out, whereas InversePolarTransform below
    /// writes into an existing dst handle and takes the centre explicitly as cx and cy.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateInversePolarImage(System.IntPtr src,
      double alpha0, double rMin, out System.IntPtr dst);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool InversePolarTransform(
      System.IntPtr src,
      double cx,
      double cy,
      double alpha0,
      double rMin,
      System.IntPtr dst);

    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateSubImage(
    System.IntPtr image,
    TArea area,
    out System.IntPtr imageOut);

    /// <summary>
    /// transformationCallback is marshaled as a function pointer for this call, and pPrivate is
    /// forwarded unchanged as caller context.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CreateTransformedImage(
    System.IntPtr inImage,
    int targetWidth,
    int targetHeight,
    TFNonlinear transformationCallback,
    System.IntPtr pPrivate,
    out System.IntPtr outImage);

    /// <summary>
    /// collectiveNormalization is a four-byte BOOL argument, while the result is read as a one-byte
    /// bool.
    /// </summary>
    [DllImport(IMGLIB)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool MapTo8Bit(
    System.IntPtr image,
    bool collectiveNormalization,
    out System.IntPtr imageOut);
    /*! \} */

    /*!
     *  \~english
     * \defgroup ImgLib_Point    Point Operations
     * \ingroup ImgLib
     * \{
     */
    [DllImport(IMGLIB)]
    public static extern bool ApplyWhiteBalance(
      System.IntPtr image,
      double gainRed,
      double gainGreen,
      double gainBlue);

    /// <summary>
    /// The three gains come back as out doubles of the same kind ApplyWhiteBalance takes, so its
    /// results can be passed straight in.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CalculateWhiteBalance(
      System.IntPtr image,
      TArea area,
      out double gainRed,
      out double gainGreen,
      out double gainBlue);
    /*! \} */

    [DllImport(IMGLIB)]
    public static extern bool CreatePanoramicImageMap(System.IntPtr imageA, System.IntPtr imageB, int panoMode, out System.IntPtr imgOut);
    /// <summary>
    /// The rotation is an int code with no managed validation; any value is forwarded as given.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CreateRotatedImageMap(System.IntPtr imgIn, int rotation, out System.IntPtr imgOut);

    /// <summary>
    /// Takes the input, flat and dark images plus a double gain, and returns a new handle through
    /// out.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CreateFlatfieldCorrectedImage(System.IntPtr imgIn, System.IntPtr imgFlat, System.IntPtr imgDark, double gain, out System.IntPtr imgOut);

    /*!
     *  \~english
     * \defgroup ImgLib_PixelLists    Pixel List Functions
     * \ingroup ImgLib_MapOp
     * \{
     *  \~german
     * \defgroup ImgLib_PixelLists    Pixel-Listen
     * \ingroup ImgLib_MapOp
     * \{
     */
    [DllImport(IMGLIB)]
    public static extern bool AddPixel(System.IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] data);
    /// <summary>
    /// ConcatenatePixelLists and CreatePixelList return the new list handle directly instead of
    /// using a bool plus out parameter.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern System.IntPtr ConcatenatePixelLists(System.IntPtr pixelListA, System.IntPtr pixelListB);
    [DllImport(IMGLIB)]
    public static extern bool CopyPixelList(System.IntPtr sourcePixelList, out System.IntPtr targetPixelList);
    [DllImport(IMGLIB)]
    public static extern bool CreateOverlayFromPixelList(System.IntPtr pixelList, System.IntPtr imageIn, out System.IntPtr imageOut);
    [DllImport(IMGLIB)]
    public static extern System.IntPtr CreatePixelList(int dimension);

    /// <summary>
    /// The rectangle arguments are plain ints; the last one is named Bottom with a capital letter,
    /// unlike its siblings.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool CreatePixelListFromOverlay(System.IntPtr imageIn, int dimension, int left, int top, int right, int Bottom, out System.IntPtr pixelList);
    /// <summary>
    /// Marked obsolete, so any call raises a warning pointing to FindMaximaEx, which takes the
    /// threshold as a double instead of an int.
    /// </summary>
    [DllImport(IMGLIB)]
    [System.Obsolete("Use FindMaximaEx instead.")]
    public static extern bool FindMaxima(System.IntPtr image, int plane, int left, int top, int right, int bottom, int locality, int threshold, out System.IntPtr maximaPixelList);
    [DllImport(IMGLIB)]
    public static extern bool FindMaximaEx(System.IntPtr image, int planeIndex, int left, int top, int right, int bottom, int locality, double threshold, out System.IntPtr maximaPixelList);


    /// <summary>
    /// Extends FindMaximaEx with a subPixelMode and a radius and returns the result list handle
    /// through out.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool FindSubPixelMaxima(System.IntPtr image, int planeIndex, int left, int top, int right, int bottom, int locality, double threshold, int subPixelMode, int radius, out System.IntPtr maxima);


    [DllImport(IMGLIB)]
    public static extern bool IsPixels(System.IntPtr handle);

    /// <summary>
    /// ListPixel reads up to three int coordinates per entry, while ListPixelEx below fills a
    /// caller-allocated double array.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool ListPixel(System.IntPtr pixelList, int index, out int x, out int y, out int z);
    /// <summary>
    /// The explicit Out attribute makes sure the values the native side writes into the array are
    /// visible after the call.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool ListPixelEx(System.IntPtr pixelList, int index, [MarshalAs(UnmanagedType.LPArray), Out] double[] data);
    /// <summary>
    /// The data array is passed in as given; the marshaler does not pass its length.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool ModifyListPixel(System.IntPtr list, int index, [MarshalAs(UnmanagedType.LPArray)] double[] data);

    [DllImport(IMGLIB)]
    public static extern int PixelListCount(System.IntPtr pixelList);

    [DllImport(IMGLIB)]
    public static extern int PixelListDimension(System.IntPtr pixelList);

    [DllImport(IMGLIB)]
    public static extern bool RemoveAllPixels(System.IntPtr pixelList);

    [DllImport(IMGLIB)]
    public static extern bool RemovePixel(System.IntPtr pixelList, int index);

    [DllImport(IMGLIB)]
    public static extern bool SortPixelsByValue(System.IntPtr pixelList);

    [DllImport(IMGLIB)]
    public static extern bool SortPixelsByPosition(System.IntPtr pixelList, int x, int y);
    /// <summary>
    /// The projection vector is passed as a double array, with no length sent by the marshaler.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool SortPixelsEx(System.IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] projectionVector);
    [DllImport(IMGLIB)]
    public static extern bool TransformPixelListCoordinates(System.IntPtr pixelList, TCoordinateMap coordinateSystem);
    /// <summary>
    /// Transforms the list's coordinates with a matrix plus a separate x and y offset;
    /// TransformPixelListCoordinates above uses a TCoordinateMap instead.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool TransformPixelListMatrix(System.IntPtr pixelList, TMatrix matrix, double offsetX, double offsetY);

    [DllImport(IMGLIB)]
    public static extern bool TruncatePixelList(System.IntPtr pixelList, int numberToKeep);
    /// <summary>
    /// Takes a quality projection array and a separation distance, both passed without any managed
    /// checks.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool SeparatePixels(System.IntPtr pixelList, [MarshalAs(UnmanagedType.LPArray)] double[] qualityProjection, double separation);

    /*! \} end of group */

    /*!
     *  \~english
     * \defgroup ImgLib_Error        Error Handling
     * \ingroup ImgLib
     *
     * \{
     *  \~german
     * \defgroup ImgLib_Error        Fehlerverwaltung
     * \ingroup ImgLib
     *
     * \{
     */

    [DllImport(IMGLIB)]
    public static extern void FlushCVBErrorCache();
    /// <summary>
    /// The error count is pointer-sized, so callers convert it with ToInt64 or similar instead of
    /// treating it as int.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern System.IntPtr GetCVBErrorCount();
    /// <summary>
    /// The return value is read as a string from a native pointer. The pointer stays owned by the
    /// native library and is not freed here.
    /// </summary>
    public static string GetCVBErrorStringPtr(int errorCode)
    {
      // PtrToStringAnsi reads up to the first terminating zero and returns null when the native
      // pointer is IntPtr.Zero, so callers must handle a null result.
      return Marshal.PtrToStringAnsi(GetCVBErrorStringPtrNative(errorCode));
    }
    /// <summary>
    /// EntryPoint keeps the native export name while the managed name differs, so the public
    /// wrapper above can take the export's own name.
    /// </summary>
    [DllImport(IMGLIB, EntryPoint = "GetCVBErrorStringPtr")]
    private static extern System.IntPtr GetCVBErrorStringPtrNative(int errorCode);
    /// <summary>
    /// This overload works with raw pointers: the caller allocates info and context buffers, and
    /// the lengths come back through out parameters.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern bool GetLastCVBError(
    out int errorCode,
    out System.IntPtr sequenceNumber,
    System.IntPtr infoPtr,
    out System.IntPtr infoLength,
    System.IntPtr contextPtr,
    out System.IntPtr contextLength);

    /// <summary>
    /// In this overload the builders are sized from their capacity and the lengths are ref, so each
    /// length passed in must not exceed its builder's capacity.
    /// </summary>
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern bool GetLastCVBError(
    out int errorCode,
    out System.IntPtr sequenceNumber,
    [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder szInfo,
    ref System.IntPtr szInfoMaxLen,
    [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder szContext,
    ref System.IntPtr szContextMaxLen);

    [DllImport(IMGLIB)]
    public static extern void PauseCVBErrorLogging();
    /// <summary>
    /// Unlike GetLastCVBError, the buffer lengths go in by value, so this variant cannot report
    /// lengths back to the caller.
    /// </summary>
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern bool PeekLastCVBError(
    out int errorCode,
    out System.IntPtr sequenceNumber,
    [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder szInfo,
    System.IntPtr szInfoMaxLen,
    [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder szContext,
    System.IntPtr szContextMaxLen);

    /// <summary>
    /// Takes a module handle, first id and count as pointer-sized values and an int offset added to
    /// error codes.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int RegisterCVBErrorStrings(System.IntPtr hModule, System.IntPtr firstID, System.IntPtr count, int errorCodeOffset);

    /// <summary>
    /// Both report functions convert their strings to ANSI and throw on characters the code page
    /// cannot represent, before the native call runs.
    /// </summary>
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern void ReportCVBError(int errorCode, string szContext);
    [DllImport(IMGLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    public static extern void ReportCVBErrorEx(int erroCode, string szCustomText, string szContext);

    /// <summary>
    /// ResetCVBErrorCount, ResumeCVBErrorLogging and RetractLastCVBError take no arguments, so they
    /// act on whatever error state the native library keeps.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern void ResetCVBErrorCount();
    [DllImport(IMGLIB)]
    public static extern void ResumeCVBErrorLogging();
    [DllImport(IMGLIB)]
    public static extern void RetractLastCVBError();

    /*! \} end of group */

    /*!
     *  \~english
     * \defgroup ImgLib_Drawing        Drawing Functions
     * \ingroup ImgLib
     *
     * \{
     *  \~german
     * \defgroup ImgLib_Drawing        Zeichenfunktionen
     * \ingroup ImgLib
     *
     * \{
     */
    [DllImport(IMGLIB)]
    public static extern int DrawLineInImage(System.IntPtr Image, int Index, int X0, int Y0, int X1, int Y1, double Intensity, int Thickness, int DrawMode, int AntiAliasMode);

    /// <summary>
    /// Each drawing call takes the plane as index, an intensity as double, and drawMode and
    /// antiAliasMode as ints. The result is returned as int.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int DrawCircleInImage(System.IntPtr image, int index, int centerX, int centerY, int radius, double intensity, int thickness, int drawMode, int antiAliasMode);

    /// <summary>
    /// The Fill variants drop the thickness argument that the matching Draw variants take.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int FillCircleInImage(System.IntPtr image, int index, int centerX, int centerY, int radius, double intensity, int drawMode, int antiAliasMode);

    /// <summary>
    /// Ellipses add two axis lengths and a double rotation after the centre.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int DrawEllipseInImage(System.IntPtr image, int index, int centerX, int centerY, int axisA, int axisB, double rotation, double intensity, int thickness, int drawMode, int antiAliasMode);
    [DllImport(IMGLIB)]
    public static extern int FillEllipseInImage(System.IntPtr image, int index, int centerX, int centerY, int axisA, int axisB, double rotation, double intensity, int drawMode, int antiAliasMode);

    /// <summary>
    /// FloodFillMono uses double intensity and maxDelta, while FloodFillBitwise below uses an int
    /// drawMode and an int val.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int FloodFillMono(System.IntPtr image, int index, int centerX, int centerY, double intensity, double maxDelta);
    [DllImport(IMGLIB)]
    public static extern int FloodFillBitwise(System.IntPtr image, int index, int centerX, int centerY, int drawMode, int val);

    /// <summary>
    /// Draws the outline of a TArea passed by value; FillAreaInImage below fills the same kind of
    /// area and has no thickness argument.
    /// </summary>
    [DllImport(IMGLIB)]
    public static extern int DrawAreaInImage(System.IntPtr image, int index, TArea area, double intensity, int thickness, int drawMode, int antiAliasMode);
    [DllImport(IMGLIB)]
    public static extern int FillAreaInImage(System.IntPtr image, int index, TArea area, double intensity, int drawMode, int antiAliasMode);
    /*! \} */
  }
}
