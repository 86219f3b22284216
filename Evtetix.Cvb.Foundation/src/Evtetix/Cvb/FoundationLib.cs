using System;
using System.Runtime.InteropServices;
using System.Security;
using Evtetix.Cvb.Foundation;

namespace Evtetix.Cvb
{
  /// <summary>
  /// The CVFoundation interface as it is used directly by .NET framework code.
  /// This class is not public. Do not expect any of the methods in this class
  /// to stay unchanged between different versions of the API. It is designed
  /// to provide native access to everything in the CVFoundation and is
  /// therefore sometimes very complex to use.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  static class FoundationLib
  {
    /// <summary>
    /// Being a const, the library name can be used inside every DllImport attribute below. It has
    /// no path or extension, so the runtime's loader resolves it to the platform's library file on
    /// the first call into any stub. A library that cannot be found therefore shows up then as a
    /// DllNotFoundException, not when the class is first touched.
    /// </summary>
    public const string FOUNDATIONLIB = "CVFoundation";

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions to handle CVBImages 
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int AccessProxyLayer(IntPtr image, int layer, out IntPtr pBase, out IntPtr lineInc);

    /// <summary>
    /// The FinalReleaseCallback delegate crosses as a native function pointer, and that pointer
    /// does not keep the managed delegate alive. The caller must hold a reference to the delegate
    /// for as long as native code may still invoke it. pMem and lineInc are pointer-sized, so large
    /// buffers and line increments are not truncated in 64-bit processes. pPrivate is an opaque
    /// pointer to this layer and is handed over as given.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int BuildCVBShell(int imageType, IntPtr pMem, IntPtr lineInc, int width, int height, FinalReleaseCallback releaseCallback, IntPtr pPrivate, out IntPtr imageOut);

    /// <summary>
    /// The two out bool parameters carry no MarshalAs, so they use the default four-byte Win32
    /// BOOL. That differs from the one-byte I1 return values used by the Is* checks further down,
    /// and the native parameters must be int-sized for the written flags to land correctly.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetProxyParameters(IntPtr image, out int imageType, out int numLayers, out bool isAttached, out bool isBottomUp);

    /// <summary>
    /// creationFlags is a plain int with no enum in the signature, so whatever bit combination the
    /// caller builds reaches the native side unchecked by the compiler.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ProvideProxyAccess(IntPtr imageIn, int creationFlags, out IntPtr imageOut);

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions for nonlinear transformations
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyInverseNLTransform(IntPtr transformation, ref double x, ref double y);

    /// <summary>
    /// x and y are passed by address, so the native side can read the input point and write the
    /// mapped point back into the same two variables. ApplyInverseNLTransform above has the
    /// identical shape, so picking the wrong direction still compiles.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyNLTransform(IntPtr transformation, ref double x, ref double y);

    /// <summary>
    /// The pixel list is a raw handle, and there is no output parameter. Any transformed
    /// coordinates can therefore only come back inside that same list object, and the inverse
    /// variant below works the same way.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyNLTransformPixelList(IntPtr transformation, IntPtr list);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyInverseNLTransformPixelList(IntPtr transformation, IntPtr list);

    /// <summary>
    /// Target width, height and offsets describe the output canvas in pixels. The forward variant
    /// CreateNLTransformedImage takes exactly the same arguments, so only the entry point chooses
    /// the direction. The new image arrives through imageOut.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateInverseNLTransformedImage(IntPtr image, IntPtr transformation, int targetWidth, int targetHeight, int xTargetOffset, int yTargetOffset, out IntPtr imageOut);

    /// <summary>
    /// originalPixels and transformedPixels have the same names and types as the two out lists of
    /// GetCalibrationLists, so that function's results can be passed straight in here. The
    /// ProgressCallback delegate must stay referenced at least for the length of this call. The fit
    /// quality comes back as a double next to the transformation handle.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNLTransform(IntPtr originalPixels, IntPtr transformedPixels, int order, ProgressCallback callback, IntPtr pPrivate, out IntPtr transformation, out double quality);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNLTransformedImage(IntPtr image, IntPtr transformation, int targetWidth, int targetHeight, int xTargetOffset, int yTargetOffset, out IntPtr imageOut);

    /// <summary>
    /// The I1 return attribute makes the runtime read a single byte as the result. Without it, the
    /// default four-byte BOOL would be read, and stray higher bytes from the native return register
    /// could make a false result look true.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsNLTransform(IntPtr transformation);

    /// <summary>
    /// The coefficient count is the direct int return value rather than a status code, so this
    /// signature has no separate channel for reporting an error.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int NLTransformNumCoefficients(IntPtr transformation);

    [DllImport(FOUNDATIONLIB)]
    public extern static int NLTransformOrder(IntPtr Transformation);

    /// <summary>
    /// All four double arrays are pinned and passed as pointers to their first elements. No length
    /// travels with them, so each must already be allocated large enough for what the native side
    /// writes. [In, Out] keeps the written coefficients visible to the caller. The bool result is
    /// again a single byte.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool NLTransformCoefficients(IntPtr transformation, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsTransX, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsTransY, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsInvTransX, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsInvTransY);

    /// <summary>
    /// CharSet.Ansi converts the path into the process's ANSI code page before the call. Characters
    /// that code page cannot represent do not survive the conversion, whereas the W variant below
    /// passes the string unchanged as UTF-16.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool LoadNLTransformFile(String fileName, out IntPtr transformation);

    /// <summary>
    /// With CharSet.Unicode the path crosses as a null-terminated UTF-16 buffer, and the explicit W
    /// in the method name matches the export directly. The success flag is the one-byte return
    /// value, and the handle comes back separately through transformation.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool LoadNLTransformFileW(String fileName, out IntPtr transformation);

    /// <summary>
    /// The path goes through the same ANSI conversion as LoadNLTransformFile. The transformation
    /// handle is passed by value, so this call returns no new handle.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool WriteNLTransformFile(IntPtr transformation, String fileName);

    /// <summary>
    /// This is the UTF-16 counterpart of WriteNLTransformFile. Only the string marshaling and the
    /// export name differ, so paths with characters outside the ANSI code page should go through
    /// this entry.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool WriteNLTransformFileW(IntPtr transformation, String fileName);

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions for calibration of nonlinearities
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateCalibrationPattern(int width, int height, int numColumns, int numRows, int style, int contrast, out IntPtr imgOut);

    /// <summary>
    /// There is no width or height argument, so the page format is fixed by the entry point rather
    /// than supplied by the caller. Borders are doubles while dpi is an int. landscape has no
    /// MarshalAs and crosses as a four-byte BOOL.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateCalibrationPatternA4(int numColumns, int numRows, double borderH, double borderV, int dpi, bool landscape, int style, int contrast, out IntPtr imgOut);

    /// <summary>
    /// The signature is identical to CreateCalibrationPatternA4, so the choice between the two page
    /// formats is made only by which export is called.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateCalibrationPatternLetter(int numColumns, int numRows, double borderH, double borderV, int dpi, bool landscape, int style, int contrast, out IntPtr imgOut);

    /// <summary>
    /// style and contrast have the same names and int types as the parameters of the pattern
    /// creators above. gridSpacing, minContrast and maxRatio are tuning values passed as given. The
    /// two out pixel-list handles have the shape CreateNLTransform expects.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCalibrationLists(IntPtr img, int index, int style, int contrast, Area2D aoi, int gridSpacing, int minContrast, double maxRatio, out IntPtr originalPixels, out IntPtr transformedPixels);

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions for images
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo8BPPUnsigned(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// The Convert family shares one shape: one image handle in, a new image handle out, an int
    /// status returned. Only the entry point selects the target pixel format.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo16BPPUnsigned(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo16BPPSigned(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo32BPPSigned(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo32BPPFloat(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// The Scale family has the same handle-in, handle-out shape as the Convert family. It is a
    /// separate set of exports, so switching between a Convert and a Scale call changes which
    /// native routine runs, even though the arguments stay the same.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo8BPPUnsigned(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo16BPPUnsigned(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo16BPPSigned(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo32BPPSigned(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// This is the only Scale function whose out parameter sits before further inputs. Arguments
    /// are matched by position, so minVal and maxVal must follow imageOut exactly as declared here.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo32BPPFloat(IntPtr imageIn, out IntPtr imageOut, double minVal, double maxVal);

    /// <summary>
    /// The rectangle is given as four int edges. valuesIn carries no length, so it must hold at
    /// least as many entries as the native side reads. The image is modified through its handle,
    /// because there is no out image.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int InitializeImageRect(IntPtr imageIn, int left, int top, int right, int bottom, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] valuesIn);

    /// <summary>
    /// The order array is pinned and passed as a pointer to its first element. Its length is not
    /// passed, so the caller must size it for the channels being reordered.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int SwapRGBChannels(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] order, out IntPtr imageOut);

    /// <summary>
    /// The bounds are doubles and the seed is an int. AddGaussNoise below has the same layout, with
    /// mean and standard deviation in place of the bounds.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AddUniformNoise(IntPtr imageIn, double lowest, double highest, int seed, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddGaussNoise(IntPtr imageIn, double mean, double stdDev, int seed, out IntPtr imageOut);

    /// <summary>
    /// signed and asFloat have no MarshalAs, so each crosses as a four-byte BOOL. The ints for
    /// dimension and bitsPerPixel are passed unchecked.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFilterTestImage(int width, int height, int dimension, int bitsPerPixel, bool signed, bool asFloat, out IntPtr imageOut);

    /// <summary>
    /// The two axis flags and the sign and float flags all use the default four-byte bool
    /// marshaling. offset and slope are doubles that define the ramp's values.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateGreyRamp(int width, int height, int dimension, int bitsPerPixel, bool signed, bool isFloat, double offset, double slope, bool axisHorizontal, bool axisVertical, out IntPtr imageOut);

    /// <summary>
    /// scaleResults is a default-marshaled four-byte bool. MultiplyImages, SquareImage and
    /// SquareRootImage take the same flag in the same way.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AddImages(IntPtr imageIn1, IntPtr imageIn2, bool scaleResults, out IntPtr imageOut);

    /// <summary>
    /// The constants array is blittable, so it is pinned for the call and passed as a raw pointer.
    /// No count is passed, so it must have an entry for each value the native side reads.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AddConstant(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, bool scaleResults, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyImages(IntPtr imageIn1, IntPtr imageIn2, bool scaleResults, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyConstant(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, bool scaleResults, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractImages(IntPtr imageIn1, IntPtr imageIn2, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractConstant(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out IntPtr imageOut);

    /// <summary>
    /// Unlike the other two-image operations, division takes an int upShift instead of a scaling
    /// flag, so the two kinds of call cannot share argument lists.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int DivideImages(IntPtr imageIn1, IntPtr imageIn2, int upShift, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DivideConstant(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AbsoluteImage(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractImagesAbsolute(IntPtr imageIn1, IntPtr imageIn2, out IntPtr imageOut);

    /// <summary>
    /// This follows the same pattern as SubtractConstant: the array carries no length and is passed
    /// as a pointer to its first element.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractConstantAbsolute(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SquareImage(IntPtr imageIn, bool scaleResults, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SquareRootImage(IntPtr imageIn, bool scaleResults, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AndImages(IntPtr imageIn1, IntPtr imageIn2, out IntPtr imageOut);

    /// <summary>
    /// Values has no [In, Out] or MarshalAs attribute. An int[] is blittable, so it is still pinned
    /// and passed as a pointer to its first element, the same as the attributed arrays of
    /// OrConstant and XorConstant.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AndConstant(IntPtr imageIn, int[] Values, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int NegateImage(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OrImages(IntPtr imageIn1, IntPtr imageIn2, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OrConstant(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int XorImages(IntPtr imageIn1, IntPtr imageIn2, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int XorConstant(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out IntPtr imageOut);

    /// <summary>
    /// The shift amounts are passed as an int array without a length. DownShift below has the
    /// identical signature, so only the entry point decides the direction.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int UpShift(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DownShift(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out IntPtr imageOut);

    /// <summary>
    /// Every colour-space conversion in this group except ConvertRGBToLab takes one image handle
    /// and returns a new one. Forward and inverse exports are separate, so a round trip needs both
    /// calls.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToYUV(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertYUVToRGB(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToYCbCr(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertYCbCrToRGB(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToXYZ(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertXYZToRGB(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToLUV(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertLUVToRGB(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// UseLab16 is the only extra argument in the colour-space group. It crosses as a four-byte
    /// BOOL, while ConvertLabToRGB below takes no such flag.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToLab(IntPtr imageIn, bool UseLab16, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertLabToRGB(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToYCC(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertYCCToRGB(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToHLS(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertHLSToRGB(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToHSV(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertHSVToRGB(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToGrayScaleStandard(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// The three weights are passed as separate doubles in red, green, blue order. The standard
    /// variant above takes none, so its weights are fixed on the native side.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToGrayScale(IntPtr imageIn, double coeffRed, double coeffGreen, double coeffBlue, out IntPtr imageOut);

    /// <summary>
    /// Twelve doubles form a three-row, four-column matrix, passed row by row from a11 to a34.
    /// Because they are positional, swapping two arguments still compiles and silently produces a
    /// different matrix.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyColorTwistMatrix(IntPtr imageIn,
                                                   double a11, double a12, double a13, double a14,
                                                   double a21, double a22, double a23, double a24,
                                                   double a31, double a32, double a33, double a34,
                                                   out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyForwardGammaCorrection(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyInverseGammaCorrection(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// levels and values carry no length of their own. numLevels is the only count in the
    /// signature, so both arrays and numLevels must agree. index selects the image plane the table
    /// is applied to.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUTGeneric(IntPtr imageIn, int index, int numLevels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] levels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out IntPtr imageOut);

    /// <summary>
    /// The linear and cubic variants share ApplyLUTGeneric's signature exactly, so only the entry
    /// point decides how the table is evaluated.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUTLinear(IntPtr imageIn, int index, int numLevels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] levels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUTCubic(IntPtr imageIn, int index, int numLevels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] levels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out IntPtr imageOut);

    /// <summary>
    /// This table variant takes no count at all, so the int array must already be as long as the
    /// native side reads for an 8-bit table.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUT8Bit(IntPtr imageIn, int index, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] Values, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateDynamicThresholdImage(IntPtr imageIn, int windowSize, int threshold, out IntPtr imageOut);

    /// <summary>
    /// The extended threshold adds a norm selector and takes the threshold as a double, where
    /// CreateDynamicThresholdImage above takes an int.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateDynamicThresholdImageEx(IntPtr imageIn, int norm, int windowSize, double threshold, out IntPtr imageOut);

    /// <summary>
    /// comparison is a plain int in this threshold family. The image variant takes a second image
    /// as its threshold source, while the constant and transparent variants take arrays.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateImageThresholdImage(IntPtr imageIn, IntPtr imageThreshold, int comparison, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateConstantThresholdImage(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, int comparison, out IntPtr imageOut);

    /// <summary>
    /// thresholds and values are separate unsized arrays, and each must match what the native side
    /// reads for the given comparison.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateTransparentThresholdImage(IntPtr imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] thresholds, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, int comparison, out IntPtr imgOut);

    /// <summary>
    /// All seven morphology functions share this parameter list: mask type, mask size, mask offset
    /// and a raw customMask handle. A setting that works for one can be reused unchanged for the
    /// others.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ErodeImage(IntPtr imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, IntPtr customMask, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DilateImage(IntPtr imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, IntPtr customMask, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OpeningImage(IntPtr imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, IntPtr customMask, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ClosingImage(IntPtr imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, IntPtr customMask, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int TophatImage(IntPtr imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, IntPtr customMask, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int BlackhatImage(IntPtr imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, IntPtr customMask, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MorphologicalGradientImage(IntPtr imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, IntPtr customMask, out IntPtr imageOut);

    /// <summary>
    /// The box filters take a mask size and an anchor offset but no mask type. Mean, min, max and
    /// median differ only by entry point.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMean(IntPtr imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMin(IntPtr imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMax(IntPtr imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMedian(IntPtr imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out IntPtr imageOut);

    /// <summary>
    /// The median colour and cross variants take only a mask type and no size, unlike the box
    /// filters above.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterMedianColor(IntPtr imageIn, int maskType, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMedianCross(IntPtr imageIn, int maskType, out IntPtr imageOut);

    /// <summary>
    /// kernelValues carries no length. Its size has to match what the native side reads for the
    /// kernel described by kernelWidth and kernelHeight, and the offsets give the anchor inside
    /// that kernel.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterUserLinear(IntPtr imageIn, int kernelWidth, int kernelHeight, int kernelOffsetX, int kernelOffsetY, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] kernelValues, out IntPtr imageOut);

    /// <summary>
    /// This takes the same box mask parameters as the box filters, plus a double noise threshold.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterWiener(IntPtr imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, double noiseThreshold, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterPrewittHorizontal(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterPrewittVertical(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterScharrHorizontal(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterScharrVertical(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// The Sobel family adds an int maskSize to the handle-in, handle-out shape. The Prewitt,
    /// Scharr and Roberts filters have no size argument.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelHorizontal(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelVertical(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelHorizontal2ndOrder(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelVertical2ndOrder(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelCross(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterRobertsDown(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterRobertsUp(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// EntryPoint binds this managed name to the export FilterLaplace2. Renaming the managed method
    /// leaves that binding intact, and an export named FilterLaplace without the suffix is not the
    /// one called.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
      EntryPoint = "FilterLaplace2")]
    public extern static int FilterLaplace(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterGauss(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterHiPass(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterLoPass(IntPtr imageIn, int maskSize, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSharpening(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// index selects the plane. filtering and both thresholds are ints passed through as given.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterCanny(IntPtr imageIn, int index, int filtering, int thresholdLower, int thresholdUpper, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsImageMoments(IntPtr moments);

    /// <summary>
    /// The moments object is returned directly as a handle, with no status code, so the pointer
    /// itself is the only result to check.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateImageMoments(int calcMode);

    /// <summary>
    /// There is no out parameter here, so calculated moments can only land in the moments object
    /// passed last. The Get*ImageMoment functions then read from that same handle, which means this
    /// call has to come first.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateMoments(IntPtr imageIn, int index, int left, int top, int right, int bottom, IntPtr moments);

    /// <summary>
    /// The moment orders, the offsets and the normalized flag select one value. normalized has no
    /// MarshalAs and crosses as a four-byte BOOL.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetSpatialImageMoment(IntPtr moments, int xOrder, int yOrder, int offsetX, int offsetY, bool normalized, out double moment);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCentralImageMoment(IntPtr moments, int xOrder, int yOrder, bool normalized, out double moment);

    /// <summary>
    /// The seven Hu invariants come back as seven separate out doubles in positional order.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetHuImageMoments(IntPtr moments, out double m1, out double m2, out double m3, out double m4, out double m5, out double m6, out double m7);

    /// <summary>
    /// The three norm functions share one signature: a plane index, an int rectangle and a
    /// normalize flag, with the result as an out double.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ImageNormLInf(IntPtr imageIn, int index, int left, int top, int right, int bottom, bool normalize, out double value);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ImageNormL1(IntPtr imageIn, int index, int left, int top, int right, int bottom, bool normalize, out double value);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ImageNormL2(IntPtr imageIn, int index, int left, int top, int right, int bottom, bool normalize, out double value);

    /// <summary>
    /// Each image comes with its own plane index, so different planes of two images can be
    /// compared. The measure comes back as a double.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int WangImageQuality(IntPtr imageIn1, int index1, IntPtr imageIn2, int index2, out double value);

    /// <summary>
    /// The three correlation functions share one signature and return a new accumulator image
    /// handle. Only the entry point chooses the measure.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateSumOfSquareDistances(IntPtr imageIn, int indexIn, IntPtr template, int indexTemplate, int left, int top, int right, int bottom, out IntPtr accumulator);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateCrossCorrelations(IntPtr imageIn, int indexIn, IntPtr template, int indexTemplate, int left, int top, int right, int bottom, out IntPtr accumulator);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateCorrelationCoefficients(IntPtr imageIn, int indexIn, IntPtr template, int indexTemplate, int left, int top, int right, int bottom, out IntPtr accumulator);

    /// <summary>
    /// threshold, locality and the two sub-pixel settings are passed as given. Matches come back as
    /// one results handle rather than as an array.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FindCorrelationMatches(IntPtr img, int planeImg, IntPtr tpl, int planeTpl, int left, int top, int right, int bottom, double threshold, int locality, int subPixMode, int subPixRadius, out IntPtr results);

    /// <summary>
    /// Rotation, resizing and shearing each take an int interpolation selector. Mirroring below
    /// uses two four-byte bools instead.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int RotateImage(IntPtr imageIn, double angle, int interpolation, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ResizeImage(IntPtr imageIn, int targetWidth, int targetHeight, int interpolation, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MirrorImage(IntPtr imageIn, bool mirrorX, bool mirrorY, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ShearImage(IntPtr imageIn, double shearX, double shearY, int interpolation, out IntPtr imageOut);

    /// <summary>
    /// The nine coefficients c00 to c22 have the same names and order as the out values of
    /// CalcPerspectiveTransformation. That function's results can be forwarded argument for
    /// argument, together with the destination size and offset.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int PerspectiveTransformImage(IntPtr imageIn, int dstWidth, int dstHeight, int dstXOffset, int dstYOffset,
      double c00, double c01, double c02, double c10, double c11, double c12, double c20, double c21, double c22, int interpolation,
      out IntPtr imageOut);

    /// <summary>
    /// The destination rectangle is given as int edges and the source quadrilateral as four x, y
    /// pairs of doubles. The nine resulting coefficients arrive through out parameters in row
    /// order.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalcPerspectiveTransformation(int dstLeft, int dstTop, int dstRight, int dstBottom,
      double srcX0, double srcY0, double srcX1, double srcY1, double srcX2, double srcY2, double srcX3, double srcY3,
    out double c00, out double c01, out double c02, out double c10, out double c11, out double c12, out double c20, out double c21, out double c22);

    /// <summary>
    /// Apart from the destination edges, which are doubles here, the parameters are identical to
    /// CalcPerspectiveTransformation, so a rectangle with fractional bounds can be used.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalcPerspectiveTransformationEx(double dstLeft, double dstTop, double dstRight, double dstBottom,
      double srcX0, double srcY0, double srcX1, double srcY1, double srcX2, double srcY2, double srcX3, double srcY3,
    out double c00, out double c01, out double c02, out double c10, out double c11, out double c12, out double c20, out double c21, out double c22);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MatrixTransformImage(IntPtr imageIn, Matrix2D matrix, int interpolation, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AreaSubImage(IntPtr imageIn, Area2D Area, int interpolation, out IntPtr imageOut);

    /// <summary>
    /// The label count comes back as an out int alongside the labelled image handle. minLabel and
    /// maxLabel bound the label values passed to the native side.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int LabelMarker(IntPtr imageIn, int minLabel, int maxLabel, int norm, out int numLabels, out IntPtr imageLabelled);

    /// <summary>
    /// The marker image is passed in as a raw handle. Watershed adds a segmentation selector that
    /// SegmentGradient below does not take.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int SegmentWatershed(IntPtr imageIn, int norm, int segmentation, int border, IntPtr imgMarker, int threshold, out IntPtr imgOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SegmentGradient(IntPtr imageIn, int norm, int border, IntPtr imgMarker, int threshold, out IntPtr imgOut);

    /// <summary>
    /// Six separate image handles come back: two eigenvalue images and the x and y components of
    /// two eigenvectors, each through its own out parameter in the order declared.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int LocalEigenValuesAndVectors(IntPtr imageIn, int index, int derivatorSize, int blurSize, out IntPtr imageLambda1, out IntPtr imageLambda2, out IntPtr imageEV1X, out IntPtr imageEV1Y, out IntPtr imageEV2X, out IntPtr imageEV2Y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int LocalMinEigenValues(IntPtr imageIn, int index, int derivatorSize, int blurSize, out IntPtr imageLambdaMin);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DistanceTransformation(IntPtr imageIn, int index, int maskSize, int norm, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int EuclideanDistanceTransform(IntPtr imageIn, int index, out IntPtr imageOut);

    /// <summary>
    /// radius is a 32-bit float, unlike the doubles used elsewhere, so a double argument has to be
    /// narrowed explicitly by the caller.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FastMarchingDistanceTransform(IntPtr imageIn, int index, float radius, out IntPtr imageOut);

    /// <summary>
    /// EntryPoint repeats the method name, which pins the export binding even if the managed method
    /// is renamed. PyramidUpSample below is declared the same way.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
      EntryPoint = "PyramidDownSample")]
    public extern static int PyramidDownSample(IntPtr imageIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB,
      EntryPoint = "PyramidUpSample")]
    public extern static int PyramidUpSample(IntPtr imageIn, out IntPtr imageOut);

    /// <summary>
    /// lengthFilter is the only count given for the two filter arrays, so both arrays must hold
    /// that many coefficients. The four output images come back through separate out handles.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ForwardWaveletTransform(IntPtr imageIn, int filterType, int anchorLow, int anchorHigh, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] lowpassFilter, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] highpassFilter, int lengthFilter, out IntPtr imgApproximation, out IntPtr imgDetailX, out IntPtr imgDetailY, out IntPtr imgDetailXY);

    /// <summary>
    /// The inverse transform takes the same filter parameters and the four images in the order the
    /// forward transform emits them, so the forward call's arguments and outputs can be passed
    /// straight back.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int InverseWaveletTransform(int filterType, int anchorLow, int anchorHigh, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] lowpassFilter, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] highpassFilter, int lengthFilter, IntPtr imgApproximation, IntPtr imgDetailX, IntPtr imgDetailY, IntPtr imgDetailXY, out IntPtr imgOut);

    /// <summary>
    /// The curve buffers are raw pointers with explicit element counts. resampledCurve is an input
    /// pointer, so the caller must supply memory for resampledCurveLength elements before the call.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFResampleCurve2D")]
    public extern static int ResampleCurve2D(IntPtr curve, int curveLength, int resampledCurveLength, IntPtr resampledCurve);

    /// <summary>
    /// intersectionPoints is caller memory whose capacity is intersectionPointsLength. The number
    /// of points actually written comes back separately and may be smaller than that capacity.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFIntersectCurve2DWithLine")]
    public extern static int IntersectCurve2DWithLine(IntPtr curve, int curveLength, Point2Dd normal, double distanceToOrigin, int intersectionPointsLength, IntPtr intersectionPoints, out int intersectionPointsCalculatedLength);

    /// <summary>
    /// signedDifferences is an input pointer with no capacity of its own, so the caller must
    /// allocate it for as many values as the native side writes for the given points.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCalculateSignedDifferences")]
    public extern static int CalculateSignedDifferences(IntPtr curve, int curveLength, IntPtr points, int pointsLength, IntPtr signedDifferences);

    /// <summary>
    /// The alignment result comes back as an out value of Alignment2DResult next to the int status.
    /// Both curves are passed as raw buffers with their lengths.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFAlignCurves2D")]
    public extern static int AlignCurves2D(IntPtr curve, int curveLength, IntPtr curveToBeAligned, int curveToBeAlignedLength, AlignmentConfiguration config, out Alignment2DResult result);

    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCalculateEnclosedArea")]
    public extern static int CalculateEnclosedArea(IntPtr curve, int curveLength, out double enclosedArea);

    /// <summary>
    /// The output buffer belongs to the caller, and its capacity is curveOutAllocatedLength.
    /// curveOutLength reports how many points were produced. sort crosses as a four-byte BOOL.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFMerge2Curves")]
    public extern static int Merge2Curves(IntPtr curveLHS, int curveLengthLHS, IntPtr curveRHS, int curveLengthRHS, bool sort, int curveOutAllocatedLength, IntPtr curveOut, out int curveOutLength);

    /// <summary>
    /// differences follows the same caller-allocated convention as CalculateSignedDifferences: a
    /// pointer in, with no capacity argument.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCalculateQuadraticDifferencesToClosestPoint")]
    public extern static int CalculateQuadraticDifferencesToClosestPoint(IntPtr curve, int curveLength, IntPtr points, int pointsLength, IntPtr differences);

    /// <summary>
    /// The managed name and the export name differ, so only EntryPoint ties them together. The enum
    /// parameters cross as their underlying integer values, and the two points come back as out
    /// values.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFGet2PointsForCalibrationOfMovement")]
    public extern static int GetTwoPointsForCalibrationOfMovement(IntPtr image, int index, Area2D aoi, CalibrationPatternContrast contrast, int minContrast, double minPointSize, double maxPointSize, ScanDirection scanDirection, out Point2Dd firstPoint, out Point2Dd secondPoint);

    /// <summary>
    /// scanLineIndices and edgeIndices are input pointers, so their memory comes from the caller.
    /// The scan-line and edge counts come back through the two out ints, and these four values
    /// match the parameters CreateLineScanCalibration takes.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFDetectEdgesOfStripeTarget")]
    public extern static int DetectEdgesOfStripeTarget(IntPtr imageStripes, int left, int top, int right, int bottom, int numStripes, ScanDirection scanDirection, double threshold,
    IntPtr scanLineIndices, IntPtr edgeIndices, out int numScanLines, out int numEdgesPerScanLine);

    /// <summary>
    /// This takes the index buffers and counts produced by DetectEdgesOfStripeTarget, plus two
    /// calibration points with their reference distance and the stripe width. It returns a
    /// transformation handle and three doubles named pixel size, mean error and standard deviation.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCreateLineScanCalibration")]
    public extern static int CreateLineScanCalibration(Point2Dd calibrationPoint1, Point2Dd calibrationPoint2,
      double referenceDistanceCalibrationPoints, IntPtr scanLineIndices, IntPtr edgeIndices, int numScanLines, int numEdgesPerScanLine,
      double referenceWidthStripes, LineScanCalibrationConfigurationInternal lineScanCalibration, out IntPtr transformation, out double pixelSize, out double meanError, out double stdDev);

    ////////////////////////////////////////////////////////////////////////////
    // CVIB Foundation functions
    ////////////////////////////////////////////////////////////////////////////

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr FBlobCreate(IntPtr image, int index);

    /// <summary>
    /// This is a one-byte type check on a raw handle, matching the other Is* checks in this class.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsFBlob(IntPtr blob);

    /// <summary>
    /// Every FBlob function after FBlobCreate takes the blob handle first, so image, area and limit
    /// settings accumulate in that native object until the execute call uses them.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetImage(IntPtr blob, IntPtr image, int index);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetArea(IntPtr blob, int index, int left, int top, int right, int bottom);

    /// <summary>
    /// skip has no MarshalAs, so it crosses as a four-byte BOOL here, and the same size applies to
    /// the out bool of the getter below.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetSkipBinarization(IntPtr blob, bool skip);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetSkipBinarization(IntPtr blob, out bool skip);

    /// <summary>
    /// Each FBlob setter here has a getter with the same parameters as out values, so a pair can be
    /// used to save and restore a setting.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetObjectFeatureRange(IntPtr blob, int featureMin, int featureMax);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetObjectFeatureRange(IntPtr blob, out int featureMin, out int featureMax);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetObjectFeature(IntPtr blob, int threshold, int feature);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetLimitArea(IntPtr blob, int areaMin, int areaMax);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetLimitArea(IntPtr blob, out int areaMin, out int areaMax);

    /// <summary>
    /// The touch-border setting is a single int mask, so several borders can be combined as bits
    /// before the call.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetObjectTouchBorder(IntPtr blob, int mask);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetObjectTouchBorder(IntPtr blob, out int mask);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetLimitWidth(IntPtr blob, int min, int max);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetLimitWidth(IntPtr blob, out int min, out int max);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetLimitHeight(IntPtr blob, int min, int max);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetLimitHeight(IntPtr blob, out int min, out int max);

    /// <summary>
    /// RectD is passed by ref here, that is as a pointer, while DoLine2DClip takes it by value.
    /// The two signatures are not interchangeable.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobBinariseImage(IntPtr imageIn, ref RectD rect, int index, int low, int high, IntPtr imageOut);

    /// <summary>
    /// The call takes only the handle and has no out parameter, so its results are kept in the blob
    /// object and read afterwards by the getters that take a blobNum.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobExec(IntPtr blob);

    /// <summary>
    /// FBlobGetExecTime reports a double, while FBlobSetMaxExecTime below takes an int, so the two
    /// values cannot be passed between the calls without conversion.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetExecTime(IntPtr blob, out double timeS);

    /// <summary>
    /// The count reported here bounds the blobNum values the per-blob getters below accept.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetNumBlobs(IntPtr blob, out int count);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetSize(IntPtr blob, int blobNum, out int size);

    /// <summary>
    /// The Ex centre returns doubles, while FBlobGetCenter further down returns ints for the same
    /// blob number.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetCenterEx(IntPtr blob, int blobNum, out double centerX, out double centerY);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetBlobSize(IntPtr blob, int blobNum, out int size);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetMaxExecTime(IntPtr blob, int maxTimeMS);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMaxExecTime(IntPtr blob, out int maxTimeMS);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMoments(IntPtr blob, int blobNum, out double min, out double max, out double ratio, out double angle);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobReset(IntPtr blob);

    /// <summary>
    /// The sort mode call takes a lastEntry argument that FBlobSetSortParameter below does not.
    /// FBlobSort takes only the handle, so any sort settings have to be made before it runs.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetSortMode(IntPtr blob, int sortMode, int x, int y, int lastEntry, int direction);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetCenter(IntPtr blob, int blobNum, out int centerX, out int centerY);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetSortParameter(IntPtr blob, int sortMode, int x, int y, int direction);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSort(IntPtr blob);

    /// <summary>
    /// The two bounding-box functions have identical signatures, and so do the two min-moment-point
    /// functions below, so only the entry point distinguishes each pair.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetBoundingBox(IntPtr blob, int blobNum, out int x, out int y, out int width, out int height);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetBoundingBoxEx(IntPtr blob, int blobNum, out int x, out int y, out int width, out int height);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMinMomentPoints(IntPtr blob, int blobNum, out int x0, out int y0, out int x1, out int y1);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMinMomentPointsEx(IntPtr blob, int blobNum, out int x0, out int y0, out int x1, out int y1);

    /// <summary>
    /// The sum comes back as a new handle through angleSum. Vector addition below uses the same
    /// pattern, and AddVector2DToPixelList has no out at all.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AddAngles(IntPtr angle1, IntPtr angle2, out IntPtr angleSum);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddVector2DToPixelList(IntPtr vector, IntPtr pixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddVectors2D(IntPtr vector1, IntPtr vector2, out IntPtr vectorSum);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CompareAngles(IntPtr angle1, IntPtr angle2, out int result);

    /// <summary>
    /// The geometry creators return their handle directly, with no status, so a failed creation can
    /// show only in the pointer itself.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateAngle();

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateAngleRadians(double rad);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateAngleDegrees(double deg);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateAngleArgument(double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateCircle2D();

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateCircle2DByRegression(IntPtr regressionPixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateCircle2DParametric(double centerX, double centerY, double radius);

    /// <summary>
    /// aXPlusB has no MarshalAs and crosses as a four-byte BOOL. SetLine2DAnalytical below passes
    /// the same flag the same way.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateLine2DAnalytical(double a, double b, bool aXPlusB);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateLine2DByRegression(IntPtr regressionPixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateLine2DDistanceOrientation(double distance, IntPtr directionAngle);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateLine2DNormalDistance(IntPtr normal, double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateLine2DTwoPoints(IntPtr point1, IntPtr point2);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateLine2DVectorOrientation(IntPtr vector, IntPtr directionAngle);

    /// <summary>
    /// Unlike the direct creators, the normalized and normal vector functions return a status and
    /// hand the new vector out through an out handle.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNormalizedVector2D(IntPtr vectorIn, out IntPtr vectorOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNormalVector2D(IntPtr vectorIn, out IntPtr vectorOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreatePerpendicularLine2D(IntPtr line, IntPtr point);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateVector2D();

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateVector2DCartesian(double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateVector2DFromPOINT(int x, int y);

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr CreateVector2DRadial(IntPtr angle, double radius);

    /// <summary>
    /// The clipped segment comes back as two separate point handles, clip1 and clip2.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int DoLine2DClip(IntPtr line, RectD clippingRect, out IntPtr clip1, out IntPtr clip2);

    /// <summary>
    /// Each angle getter returns a status and one out double, so degrees, radians and the
    /// trigonometric values are each read with a separate call.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleDegrees(IntPtr angle, out double degrees);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleRadians(IntPtr angle, out double radians);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleCosine(IntPtr angle, out double cosine);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleSine(IntPtr angle, out double sine);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleTangent(IntPtr angle, out double tangent);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCircle2DCenter(IntPtr circle, out double centerX, out double centerY);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCircle2DRadius(IntPtr circle, out double radius);

    /// <summary>
    /// The two line-formula getters share one signature, so only the entry point chooses which axis
    /// the formula is solved for.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DAXBFormula(IntPtr line, out double a, out double b);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DAYBFormula(IntPtr line, out double a, out double b);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DInclination(IntPtr line, out IntPtr inclination);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DIntersectionAngle(IntPtr line1, IntPtr line2, out IntPtr intersectionAngle);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DIntersectionPoint(IntPtr line1, IntPtr line2, out IntPtr location);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DOriginDistance(IntPtr line, out double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DNormalVector(IntPtr line, out IntPtr normalVector);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DVectorOrientation(IntPtr line, out IntPtr vector, out IntPtr angle);

    /// <summary>
    /// arrayLength is an IntPtr, which is pointer-sized like size_t, so the count must be built as
    /// new IntPtr(lines.Length) rather than passed as an int. IntPtr is blittable, so the array of
    /// line handles is pinned and passed by its first element.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetManyLine2DIntersectionPoint([In, Out, MarshalAs(UnmanagedType.LPArray)] IntPtr[] lineArray, IntPtr arrayLength, double convergenceThreshold, int maxIterations, out IntPtr point);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetPointDistance2D(IntPtr point1, IntPtr point2, out double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetPointLine2DDistance(IntPtr line, IntPtr point, out double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetVector2DCartesian(IntPtr vectorIn, out double x, out double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetVector2DLength(IntPtr vectorIn, out double length);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetVector2DRadial(IntPtr vectorIn, out IntPtr angle, out double radius);

    [DllImport(FOUNDATIONLIB)]
    public extern static int InnerProduct2D(IntPtr vector1, IntPtr vector2, out double result);

    /// <summary>
    /// These type checks return one-byte I1 results. The comparison functions that follow instead
    /// return a status and report their answer through a four-byte out bool.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsAngle(IntPtr obj);

    /// <summary>
    /// result carries no MarshalAs and uses the default four-byte BOOL. The native out parameter
    /// must be int-sized, in contrast to the single-byte Is* returns.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int IsAntiParallelVector2D(IntPtr vector1, IntPtr vector2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsCircle2D(IntPtr obj);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsEqualCircle2D(IntPtr circle1, IntPtr circle2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsEqualLine2D(IntPtr line1, IntPtr line2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsEqualVector2D(IntPtr vector1, IntPtr vector2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsLine2D(IntPtr obj);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsLine2DParallel(IntPtr line1, IntPtr line2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsLine2DPerpendicular(IntPtr line1, IntPtr line2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsParallelVector2D(IntPtr vector1, IntPtr vector2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsPerpendicularVector2D(IntPtr vector1, IntPtr vector2, out bool result);

    /// <summary>
    /// The point is given as two doubles rather than a vector handle. The radius test below adds an
    /// epsilon tolerance.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int IsPointInCircle2D(IntPtr circle, double pointX, double pointY, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsPointOnCircle2DRadius(IntPtr circle, double pointX, double pointY, double epsilon, out bool result);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsVector2D(IntPtr obj);

    /// <summary>
    /// There is no out parameter, so the scaled angle can only be written back into the angle
    /// handle passed in. MultiplyVector2D below returns a new handle instead.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyAngle(IntPtr angle, double constant);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyVector2D(IntPtr vector, double scalar, out IntPtr result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetAngleArgument(IntPtr angle, double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetAngleDegrees(IntPtr angle, double degrees);

    /// <summary>
    /// There is neither a handle nor a return value, so this setting cannot be tied to one object
    /// and applies to library state shared by all callers in the process, with no status reported.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static void SetAngleLUTGranularityDeg(double granularity);

    /// <summary>
    /// This is the radian counterpart of the granularity setter above, with the same process-wide
    /// reach.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static void SetAngleLUTGranularityRad(double granularity);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetAngleRadians(IntPtr angle, double radians);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DAnalytical(IntPtr line, double a, double b, bool axplusB);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DByRegression(IntPtr line, IntPtr regressionPixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DDistanceOrientation(IntPtr line, double distance, IntPtr directionAngle);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DInclination(IntPtr line, IntPtr inclination);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DNormalVector(IntPtr line, IntPtr normalVector);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DOriginDistance(IntPtr line, double distance);

    /// <summary>
    /// The setters change the existing line handle in place and take the same inputs as the
    /// matching Create functions above.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DTwoPoints(IntPtr line, IntPtr point1, IntPtr point2);

    /// <summary>
    /// The vector setters write into the handle passed as input. Their parameter is named input
    /// even though it is the object being changed.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int SetVector2DCartesian(IntPtr input, double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetVector2DRadial(IntPtr input, IntPtr angle, double radius);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractAngles(IntPtr angle1, IntPtr angle2, out IntPtr diff);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractVectors2D(IntPtr vector1, IntPtr vector2, out IntPtr result);

    /// <summary>
    /// The regression result comes back as plain out doubles for centre and radius, whereas
    /// CreateCircle2DByRegression above returns a circle handle.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateCircleRegression(IntPtr pl, out double centerX, out double centerY, out double radius);

    /// <summary>
    /// The ellipse fit returns the centre, two radii and a rotation as five out doubles in the
    /// order declared.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateEllipseRegression(IntPtr pl, out double centerX, out double centerY, out double radiusA, out double radiusB, out double rotation);

    //////////////////////////////////////////////////////////////////////////////////
    // CVFDLL interface functions for Fourier Transformation
    //////////////////////////////////////////////////////////////////////////////////

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTFwd(IntPtr imageIn, int left, int top, int right, int bottom, int index, int normalization, int windowing, out IntPtr imageFFTOut);

    /// <summary>
    /// The inverse transform takes only the frequency image and a normalization selector, with no
    /// rectangle or plane index like the forward call.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTInv(IntPtr imageFFTIn, int normalization, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTImageToPhase(IntPtr imageFFTIn, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTImageToMagnitude(IntPtr imageFFTIn, out IntPtr imageOut);

    /// <summary>
    /// Both multiplications share one signature, so only the entry point decides whether the second
    /// operand is conjugated.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyFFTImages(IntPtr imageFFT1, IntPtr imageFFT2, out IntPtr imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyConjFFTImages(IntPtr imageFFT1, IntPtr imageFFT2, out IntPtr imageFFTOut);

    /// <summary>
    /// These two conversions move between the frequency-domain image and a regular image handle in
    /// either direction.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTImageToCVBImage(IntPtr imageFFT, out IntPtr imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CVBImageToFFTImage(IntPtr imageIn, out IntPtr imageFFTOut);

    /// <summary>
    /// center and width are 32-bit floats. Band-pass and band-stop take two centers, while low-pass
    /// and high-pass take one.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTLowPassFilter(IntPtr imageIn, float center, float width, out IntPtr imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTHighPassFilter(IntPtr imageIn, float center, float width, out IntPtr imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTBandPassFilter(IntPtr imageIn, float center1, float center2, float width, out IntPtr imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTBandStopFilter(IntPtr imageIn, float center1, float center2, float width, out IntPtr imageFFTOut);

    //////////////////////////////////////////////////////////////////////////
    // Optical Flow Lucas-Kanade functions
    //////////////////////////////////////////////////////////////////////////

    [DllImport(FOUNDATIONLIB)]
    public extern static IntPtr OptFlowLKCreate(int Width, int Height);

    /// <summary>
    /// The getters and setters act on the handle from OptFlowLKCreate. Thresholds are exchanged as
    /// floats and the other settings as ints.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetFeatureThreshold(IntPtr OpticalFlowHandle, out float Threshold);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetFeatureThreshold(IntPtr OpticalFlowHandle, float Threshold);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetFeatureSeparation(IntPtr OpticalFlowHandle, out int Separation);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetFeatureSeparation(IntPtr OpticalFlowHandle, int Separation);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetNumGaussPyramidLevels(IntPtr OpticalFlowHandle, out int PyrLevels);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetNumGaussPyramidLevels(IntPtr OpticalFlowHandle, int PyrLevels);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetWindowSize(IntPtr OpticalFlowHandle, out int WindowSize);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetWindowSize(IntPtr OpticalFlowHandle, int WindowSize);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetNumIterationsPerPyramidLevel(IntPtr OpticalFlowHandle, out int IterationsPerLevel);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetNumIterationsPerPyramidLevel(IntPtr OpticalFlowHandle, int IterationsPerLevel);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetDistanceThreshold(IntPtr OpticalFlowHandle, out float Threshold);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetDistanceThreshold(IntPtr OpticalFlowHandle, float Threshold);

    /// <summary>
    /// Each image is passed with its own plane index, and the flow result comes back through a new
    /// handle.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKCalculate(IntPtr OpticalFlowHandle, IntPtr Img1, int Img1Index, IntPtr Img2, int Img2Index, out IntPtr result);

    /// <summary>
    /// This receives only one image per call, so any earlier frame it is compared with can come
    /// only from state kept inside the optical-flow handle.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKCalculateSeq(IntPtr OpticalFlowHandle, IntPtr Img, int ImgIndex, out IntPtr result);

    /// <summary>
    /// This takes only the handle and has no output, so its effect stays inside the optical-flow
    /// object for later calculate calls.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKRecalculateFeaturePoints(IntPtr OpticalFlowHandle);
  }
}
