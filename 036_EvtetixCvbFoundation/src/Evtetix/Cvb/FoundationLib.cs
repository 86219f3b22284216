using System;
using System.Runtime.InteropServices;
using System.Security;
using Evtetix.Cvb.Foundation;
using iTPointer = System.IntPtr;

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
    /// Library name without an extension, so the runtime's platform-specific probing resolves it to
    /// the native CVFoundation module. Every import in this class depends on this one constant.
    /// </summary>
    public const string FOUNDATIONLIB = "CVFoundation";

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions to handle CVBImages 
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int AccessProxyLayer(iTPointer image, int layer, out iTPointer pBase, out iTPointer lineInc);

    /// <summary>
    /// The release callback is handed to native code that keeps it after this call returns. The
    /// delegate instance must stay reachable from managed code for as long as the native image can
    /// still invoke it, or the GC may collect it and the call will land on a stale thunk. pPrivate
    /// is passed back untouched as the caller's context.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int BuildCVBShell(int imageType, iTPointer pMem, iTPointer lineInc, int width, int height, FinalReleaseCallback releaseCallback, IntPtr pPrivate, out iTPointer imageOut);

    /// <summary>
    /// Plain bool out-parameters are not annotated, so they use the default four-byte Win32 BOOL
    /// marshalling. This contrasts with the one-byte returns elsewhere in this class. Changing
    /// either convention must match the native signature.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetProxyParameters(iTPointer image, out int imageType, out int numLayers, out bool isAttached, out bool isBottomUp);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ProvideProxyAccess(iTPointer imageIn, int creationFlags, out iTPointer imageOut);

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions for nonlinear transformations
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyInverseNLTransform(iTPointer transformation, ref double x, ref double y);

    /// <summary>
    /// Coordinates are passed by ref. The native side reads the input point from them and writes
    /// the transformed point back into the same two variables.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyNLTransform(iTPointer transformation, ref double x, ref double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyNLTransformPixelList(iTPointer transformation, iTPointer list);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyInverseNLTransformPixelList(iTPointer transformation, iTPointer list);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateInverseNLTransformedImage(iTPointer image, iTPointer transformation, int targetWidth, int targetHeight, int xTargetOffset, int yTargetOffset, out iTPointer imageOut);

    /// <summary>
    /// The progress delegate is invoked from native code, so it must not be collected while the
    /// native side may still call it. quality is only an output of the fit.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNLTransform(iTPointer originalPixels, iTPointer transformedPixels, int order, ProgressCallback callback, IntPtr pPrivate, out iTPointer transformation, out double quality);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNLTransformedImage(iTPointer image, iTPointer transformation, int targetWidth, int targetHeight, int xTargetOffset, int yTargetOffset, out iTPointer imageOut);

    /// <summary>
    /// The native function returns a one-byte bool. Without MarshalAs(I1) the default four-byte
    /// BOOL marshalling would also read three undefined upper bytes. Every bool return in this
    /// class uses the same attribute for the same reason.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsNLTransform(iTPointer transformation);

    [DllImport(FOUNDATIONLIB)]
    public extern static int NLTransformNumCoefficients(iTPointer transformation);

    [DllImport(FOUNDATIONLIB)]
    public extern static int NLTransformOrder(iTPointer Transformation);

    /// <summary>
    /// The arrays carry no length of their own, because LPArray passes only the address of the
    /// first element. The caller must size all four arrays for the coefficient count the native
    /// side writes. [In, Out] makes the values written natively visible in the managed arrays after
    /// the call.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool NLTransformCoefficients(iTPointer transformation, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsTransX, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsTransY, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsInvTransX, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] coeffsInvTransY);

    /// <summary>
    /// CharSet.Ansi sends the file name as an 8-bit string. Characters outside the current code
    /// page cannot pass through this overload, which is what the W variant below is for.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool LoadNLTransformFile(String fileName, out iTPointer transformation);

    /// <summary>
    /// Unicode variant of the loader. CharSet.Unicode marshals the name as UTF-16, matching the
    /// W-suffixed export.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool LoadNLTransformFileW(String fileName, out iTPointer transformation);

    /// <summary>
    /// ANSI writer. It pairs with LoadNLTransformFile and has the same code page limits on the file
    /// name.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool WriteNLTransformFile(iTPointer transformation, String fileName);

    /// <summary>
    /// UTF-16 writer. It pairs with LoadNLTransformFileW.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
    CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool WriteNLTransformFileW(iTPointer transformation, String fileName);

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions for calibration of nonlinearities
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateCalibrationPattern(int width, int height, int numColumns, int numRows, int style, int contrast, out iTPointer imgOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateCalibrationPatternA4(int numColumns, int numRows, double borderH, double borderV, int dpi, bool landscape, int style, int contrast, out iTPointer imgOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateCalibrationPatternLetter(int numColumns, int numRows, double borderH, double borderV, int dpi, bool landscape, int style, int contrast, out iTPointer imgOut);

    /// <summary>
    /// aoi is passed by value. Both point lists come back as native handles that are later fed to
    /// CreateNLTransform.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCalibrationLists(iTPointer img, int index, int style, int contrast, Area2D aoi, int gridSpacing, int minContrast, double maxRatio, out iTPointer originalPixels, out iTPointer transformedPixels);

    ////////////////////////////////////////////////////////////////////////////
    // CVFoundation international functions for images
    ////////////////////////////////////////////////////////////////////////////
    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo8BPPUnsigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo16BPPUnsigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo16BPPSigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo32BPPSigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertTo32BPPFloat(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo8BPPUnsigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo16BPPUnsigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo16BPPSigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo32BPPSigned(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ScaleTo32BPPFloat(iTPointer imageIn, out iTPointer imageOut, double minVal, double maxVal);

    /// <summary>
    /// The value array is passed without a length. The native side decides how many entries it
    /// reads, so the caller must supply at least as many as it expects.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int InitializeImageRect(iTPointer imageIn, int left, int top, int right, int bottom, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] valuesIn);

    /// <summary>
    /// order has no length parameter. The native side reads the channel mapping from it directly.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int SwapRGBChannels(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] order, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddUniformNoise(iTPointer imageIn, double lowest, double highest, int seed, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddGaussNoise(iTPointer imageIn, double mean, double stdDev, int seed, out iTPointer imagOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFilterTestImage(int width, int height, int dimension, int bitsPerPixel, bool signed, bool asFloat, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateGreyRamp(int width, int height, int dimension, int bitsPerPixel, bool signed, bool isFloat, double offset, double slope, bool axisHorizontal, bool axisVertical, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddImages(iTPointer imageIn1, iTPointer imageIn2, bool scaleResults, out iTPointer imageOut);

    /// <summary>
    /// values carries no length, so the caller must supply as many entries as the native side
    /// reads. [In, Out] copies back any native writes.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AddConstant(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, bool scaleResults, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyImages(iTPointer imageIn1, iTPointer imageIn2, bool scaleResults, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyConstant(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, bool scaleResults, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractImages(iTPointer imageIn1, iTPointer imageIn2, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractConstant(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DivideImages(iTPointer imageIn1, iTPointer imageIn2, int upShift, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DivideConstant(iTPointer imaegIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AbsoluteImage(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractImagesAbsolute(iTPointer imageIn1, iTPointer imageIn2, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractConstantAbsolute(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SquareImage(iTPointer imageIn, bool scaleResults, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SquareRootImage(iTPointer imageIn, bool scaleResults, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AndImages(iTPointer imageIn1, iTPointer imageIn2, out iTPointer imageOut);

    /// <summary>
    /// The array here has no MarshalAs or [In, Out], unlike OrConstant and XorConstant. A blittable
    /// int[] is pinned for the call, so the native side sees the caller's storage directly.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AndConstant(iTPointer imageIn, int[] Values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int NegateImage(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OrImages(iTPointer imageIn1, iTPointer imageIn2, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OrConstant(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int XorImages(iTPointer imageIn1, iTPointer imageIn2, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int XorConstant(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int UpShift(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DownShift(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToYUV(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertYUVToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToYCbCr(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertYCbCrToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToXYZ(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertXYZToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToLUV(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertLUVToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToLab(iTPointer imageIn, bool UseLab16, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertLabToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToYCC(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertYCCToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToHLS(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertHLSToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToHSV(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertHSVToRGB(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToGrayScaleStandard(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ConvertRGBToGrayScale(iTPointer imageIn, double coeffRed, double coeffGreen, double coeffBlue, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyColorTwistMatrix(iTPointer imageIn,
                                                   double a11, double a12, double a13, double a14,
                                                   double a21, double a22, double a23, double a24,
                                                   double a31, double a32, double a33, double a34,
                                                   out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyForwardGammaCorrection(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyInverseGammaCorrection(iTPointer imageIn, out iTPointer imageOut);

    /// <summary>
    /// numLevels tells the native side how many entries to read from levels and values. Both arrays
    /// must hold at least that many elements.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUTGeneric(iTPointer imageIn, int index, int numLevels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] levels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out iTPointer imageOut);

    /// <summary>
    /// Same contract as ApplyLUTGeneric: levels and values must each hold numLevels entries.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUTLinear(iTPointer imageIn, int index, int numLevels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] levels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out iTPointer imageOut);

    /// <summary>
    /// Same contract as ApplyLUTGeneric: levels and values must each hold numLevels entries.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUTCubic(iTPointer imageIn, int index, int numLevels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] levels, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, out iTPointer imageOut);

    /// <summary>
    /// Values has no length argument. The native side reads a fixed-size table from it.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ApplyLUT8Bit(iTPointer imageIn, int index, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] Values, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateDynamicThresholdImage(iTPointer imageIn, int windowSize, int threshold, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateDynamicThresholdImageEx(iTPointer imageIn, int norm, int windowSize, double threshold, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateImageThresholdImage(iTPointer imageIn, iTPointer imageThreshold, int comparison, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateConstantThresholdImage(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, int comparison, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateTransparentThresholdImage(iTPointer imageIn, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] thresholds, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] values, int comparison, out iTPointer imgOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ErodeImage(iTPointer imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, iTPointer customMask, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DilateImage(iTPointer imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, iTPointer customMask, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OpeningImage(iTPointer imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, iTPointer customMask, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ClosingImage(iTPointer imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, iTPointer customMask, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int TophatImage(iTPointer imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, iTPointer customMask, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int BlackhatImage(iTPointer imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, iTPointer customMask, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MorphologicalGradientImage(iTPointer imageIn, int maskType, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, iTPointer customMask, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMean(iTPointer imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMin(iTPointer imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMax(iTPointer imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMedian(iTPointer imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterMedianColor(iTPointer imageIn, int maskType, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterBoxMedianCross(iTPointer imageIn, int maskType, out iTPointer imageOut);

    /// <summary>
    /// kernelValues must hold kernelWidth * kernelHeight entries. For example, a 3 x 3 kernel needs
    /// 9 values.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterUserLinear(iTPointer imageIn, int kernelWidth, int kernelHeight, int kernelOffsetX, int kernelOffsetY, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] kernelValues, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterWiener(iTPointer imageIn, int maskWidth, int maskHeight, int maskOffsetX, int maskOffsetY, double noiseThreshold, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterPrewittHorizontal(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterPrewittVertical(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterScharrHorizontal(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterScharrVertical(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelHorizontal(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelVertical(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelHorizontal2ndOrder(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelVertical2ndOrder(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSobelCross(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterRobertsDown(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterRobertsUp(iTPointer imageIn, out iTPointer imageOut);

    /// <summary>
    /// The managed name differs from the native export. EntryPoint binds this method to
    /// "FilterLaplace2", so renaming the method does not change which function is called.
    /// </summary>
    [DllImport(FOUNDATIONLIB,
      EntryPoint = "FilterLaplace2")]
    public extern static int FilterLaplace(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterGauss(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterHiPass(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterLoPass(iTPointer imageIn, int maskSize, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterSharpening(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FilterCanny(iTPointer imageIn, int index, int filtering, int thresholdLower, int thresholdUpper, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsImageMoments(iTPointer moments);

    /// <summary>
    /// This returns the handle directly instead of a status code, unlike most imports here.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateImageMoments(int calcMode);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateMoments(iTPointer imageIn, int index, int left, int top, int right, int bottom, iTPointer moments);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetSpatialImageMoment(iTPointer moments, int xOrder, int yOrder, int offsetX, int offsetY, bool normalized, out double moment);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCentralImageMoment(iTPointer moments, int xOrder, int yOrder, bool normalized, out double moment);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetHuImageMoments(iTPointer moments, out double m1, out double m2, out double m3, out double m4, out double m5, out double m6, out double m7);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ImageNormLInf(iTPointer imageIn, int index, int left, int top, int right, int bottom, bool normalize, out double value);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ImageNormL1(iTPointer imageIn, int index, int left, int top, int right, int bottom, bool normalize, out double value);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ImageNormL2(iTPointer imageIn, int index, int left, int top, int right, int bottom, bool normalize, out double value);

    [DllImport(FOUNDATIONLIB)]
    public extern static int WangImageQuality(iTPointer imageIn1, int index1, iTPointer imageIn2, int index2, out double value);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateSumOfSquareDistances(iTPointer imageIn, int indexIn, iTPointer template, int indexTemplate, int left, int top, int right, int bottom, out iTPointer accumulator);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateCrossCorrelations(iTPointer imageIn, int indexIn, iTPointer template, int indexTemplate, int left, int top, int right, int bottom, out iTPointer accumulator);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateCorrelationCoefficients(iTPointer imageIn, int indexIn, iTPointer template, int indexTemplate, int left, int top, int right, int bottom, out iTPointer accumulator);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FindCorrelationMatches(iTPointer img, int planeImg, iTPointer tpl, int planeTpl, int left, int top, int right, int bottom, double threshold, int locality, int subPixMode, int subPixRadius, out iTPointer results);

    [DllImport(FOUNDATIONLIB)]
    public extern static int RotateImage(iTPointer imageIn, double angle, int interpolation, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ResizeImage(iTPointer imageIn, int targetWidth, int targetHeight, int interpolation, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MirrorImage(iTPointer imageIn, bool mirrorX, bool mirrorY, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int ShearImage(iTPointer imageIn, double shearX, double shearY, int interpolation, out iTPointer imageOut);

    /// <summary>
    /// The nine coefficients c00 to c22 are a 3 x 3 matrix in row-major order, the same order
    /// CalcPerspectiveTransformation returns them.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int PerspectiveTransformImage(iTPointer imageIn, int dstWidth, int dstHeight, int dstXOffset, int dstYOffset,
      double c00, double c01, double c02, double c10, double c11, double c12, double c20, double c21, double c22, int interpolation,
      out iTPointer imageOut);

    /// <summary>
    /// The destination rectangle is integral here. The Ex variant below takes it as doubles for
    /// sub-pixel bounds and otherwise has the same outputs.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalcPerspectiveTransformation(int dstLeft, int dstTop, int dstRight, int dstBottom,
      double srcX0, double srcY0, double srcX1, double srcY1, double srcX2, double srcY2, double srcX3, double srcY3,
    out double c00, out double c01, out double c02, out double c10, out double c11, out double c12, out double c20, out double c21, out double c22);

    /// <summary>
    /// Same as CalcPerspectiveTransformation, but with a double-valued destination rectangle.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CalcPerspectiveTransformationEx(double dstLeft, double dstTop, double dstRight, double dstBottom,
      double srcX0, double srcY0, double srcX1, double srcY1, double srcX2, double srcY2, double srcX3, double srcY3,
    out double c00, out double c01, out double c02, out double c10, out double c11, out double c12, out double c20, out double c21, out double c22);

    /// <summary>
    /// Matrix2D is passed by value, so its managed layout must match the native struct exactly.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int MatrixTransformImage(iTPointer imageIn, Matrix2D matrix, int interpolation, out iTPointer imageOut);

    /// <summary>
    /// Area2D is passed by value, so its managed layout must match the native struct exactly.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int AreaSubImage(iTPointer imageIn, Area2D Area, int interpolation, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int LabelMarker(iTPointer imageIn, int minLabel, int maxLabel, int norm, out int numLabels, out iTPointer imageLabelled);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SegmentWatershed(iTPointer imageIn, int norm, int segmentation, int border, iTPointer imgMarker, int threshold, out iTPointer imgOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SegmentGradient(iTPointer imageIn, int norm, int border, iTPointer imgMarker, int threshold, out iTPointer imgOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int LocalEigenValuesAndVectors(iTPointer imageIn, int index, int derivatorSize, int blurSize, out iTPointer imageLambda1, out iTPointer imageLambda2, out iTPointer imageEV1X, out iTPointer imageEV1Y, out iTPointer imageEV2X, out iTPointer imageEV2Y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int LocalMinEigenValues(iTPointer imageIn, int index, int derivatorSize, int blurSize, out iTPointer imageLambdaMin);

    [DllImport(FOUNDATIONLIB)]
    public extern static int DistanceTransformation(iTPointer imageIn, int index, int maskSize, int norm, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int EuclideanDistanceTransform(iTPointer imageIn, int index, out iTPointer imageOut);

    /// <summary>
    /// radius is a four-byte float to match the native parameter.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FastMarchingDistanceTransform(iTPointer imageIn, int index, float radius, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB,
      EntryPoint = "PyramidDownSample")]
    public extern static int PyramidDownSample(iTPointer imageIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB,
      EntryPoint = "PyramidUpSample")]
    public extern static int PyramidUpSample(iTPointer imageIn, out iTPointer imageOut);

    /// <summary>
    /// lengthFilter gives the element count the native side reads from each of the two filter
    /// arrays.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int ForwardWaveletTransform(iTPointer imageIn, int fitlerType, int anchorLow, int anchorHigh, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] lowpassFilter, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] highpassFilter, int lengthFilter, out iTPointer imgApproximation, out iTPointer imgDetailX, out iTPointer imgDetailY, out iTPointer imgDetailXY);

    /// <summary>
    /// The filter arrays and lengthFilter must describe the same filters used for the forward
    /// transform so that the four sub-images recombine.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int InverseWaveletTransform(int filterType, int anchorLow, int anchorHigh, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] lowpassFilter, [In, Out, MarshalAs(UnmanagedType.LPArray)] double[] highpassFilter, int lengthFilter, iTPointer imgApproximation, iTPointer imgDetailX, iTPointer imgDetailY, iTPointer imgDetailXY, out iTPointer imgOut);

    /// <summary>
    /// The native exports of the curve functions carry a "CVF" prefix, so each import names its
    /// EntryPoint explicitly.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFResampleCurve2D")]
    public extern static int ResampleCurve2D(iTPointer curve, int curveLength, int resampledCurveLength, iTPointer resampledCurve);

    /// <summary>
    /// intersectionPointsLength is the capacity of the caller's output buffer.
    /// intersectionPointsCalculatedLength is how many points the native side reports.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFIntersectCurve2DWithLine")]
    public extern static int IntersectCurve2DWithLine(iTPointer curve, int curveLength, Point2Dd normal, double distanceToOrigin, int intersectionPointsLength, iTPointer intersectionPoints, out int intersectionPointsCalculatedLength);

    /// <summary>
    /// signedDifferences is written natively, one value per input point, so it must have room for
    /// pointsLength entries.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCalculateSignedDifferences")]
    public extern static int CalculateSignedDifferences(iTPointer curve, int curveLength, iTPointer points, int pointsLength, iTPointer signedDifferences);

    /// <summary>
    /// config is passed by value and result is returned by value. Both struct layouts must match
    /// the native definitions field for field.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFAlignCurves2D")]
    public extern static int AlignCurves2D(iTPointer curve, int curveLength, iTPointer curveToBeAligned, int curveToBeAlignedLength, AlignmentConfiguration config, out Alignment2DResult result);

    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCalculateEnclosedArea")]
    public extern static int CalculateEnclosedArea(iTPointer curve, int curveLength, out double enclosedArea);

    /// <summary>
    /// curveOutAllocatedLength is the capacity of curveOut in elements. curveOutLength returns the
    /// count actually produced, which the caller must use instead of the capacity when reading
    /// results.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFMerge2Curves")]
    public extern static int Merge2Curves(iTPointer curveLHS, int curveLengthLHS, iTPointer curveRHS, int curveLengthRHS, bool sort, int curveOutAllocatedLength, iTPointer curveOut, out int curveOutLength);

    /// <summary>
    /// differences must have room for pointsLength entries, one per input point.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCalculateQuadraticDifferencesToClosestPoint")]
    public extern static int CalculateQuadraticDifferencesToClosestPoint(iTPointer curve, int curveLength, iTPointer points, int pointsLength, iTPointer differences);

    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFGet2PointsForCalibrationOfMovement")]
    public extern static int GetTwoPointsForCalibrationOfMovement(iTPointer image, int index, Area2D aoi, CalibrationPatternContrast contrast, int minContrast, double minPointSize, double maxPointSize, ScanDirection scanDirection, out Point2Dd firstPoint, out Point2Dd secondPoint);

    /// <summary>
    /// scanLineIndices and edgeIndices are caller-supplied buffers filled natively. numScanLines
    /// and numEdgesPerScanLine report how much of them was written.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFDetectEdgesOfStripeTarget")]
    public extern static int DetectEdgesOfStripeTarget(iTPointer imageStripes, int left, int top, int right, int bottom, int numStripes, ScanDirection scanDirection, double threshold,
    iTPointer scanLineIndices, iTPointer edgeIndices, out int numScanLines, out int numEdgesPerScanLine);

    /// <summary>
    /// The same index buffers and counts from DetectEdgesOfStripeTarget feed this call. The
    /// configuration struct is passed by value, so its layout must match the native one.
    /// </summary>
    [DllImport(FOUNDATIONLIB, EntryPoint = "CVFCreateLineScanCalibration")]
    public extern static int CreateLineScanCalibration(Point2Dd calibrationPoint1, Point2Dd calibrationPoint2,
      double referenceDistanceCalibrationPoints, iTPointer scanLineIndices, iTPointer edgeIndices, int numScanLines, int numEdgesPerScanLine,
      double referenceWidthStripes, LineScanCalibrationConfigurationInternal lineScanCalibration, out iTPointer transformation, out double pixelSize, out double meanError, out double stdDev);

    ////////////////////////////////////////////////////////////////////////////
    // CVIB Foundation functions
    ////////////////////////////////////////////////////////////////////////////

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer FBlobCreate(iTPointer image, int index);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsFBlob(iTPointer blob);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetImage(iTPointer blob, iTPointer image, int index);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetArea(iTPointer blob, int index, int left, int top, int right, int bottom);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetSkipBinarization(iTPointer blob, bool skip);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetSkipBinarization(iTPointer blob, out bool skip);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetObjectFeatureRange(iTPointer blob, int featureMin, int featureMax);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetObjectFeatureRange(iTPointer blob, out int featureMin, out int featureMax);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetObjectFeature(iTPointer blob, int threshold, int feature);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetLimitArea(iTPointer blob, int areaMin, int areaMax);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetLimitArea(iTPointer blob, out int areaMin, out int areaMax);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetObjectTouchBorder(iTPointer blob, int mask);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetObjectTouchBorder(iTPointer blob, out int mask);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetLimitWidth(iTPointer blob, int min, int max);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetLimitWidth(iTPointer blob, out int min, out int max);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetLimitHeight(iTPointer blob, int min, int max);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetLimitHeight(iTPointer blob, out int min, out int max);

    /// <summary>
    /// RectD is passed by ref here, that is as a pointer, while DoLine2DClip takes it by value.
    /// The two signatures are not interchangeable.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobBinariseImage(iTPointer imageIn, ref RectD rect, int index, int low, int high, iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobExec(iTPointer blob);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetExecTime(iTPointer blob, out double timeS);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetNumBlobs(iTPointer blob, out int count);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetSize(iTPointer blob, int blobNum, out int size);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetCenterEx(iTPointer blob, int blobNum, out double centerX, out double centerY);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetBlobSize(iTPointer blob, int blobNum, out int size);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetMaxExecTime(iTPointer blob, int maxTimeMS);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMaxExecTime(iTPointer blob, out int maxTimeMS);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMoments(iTPointer blob, int blobNum, out double min, out double max, out double ratio, out double angle);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobReset(iTPointer blob);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetSortMode(iTPointer blob, int sortMode, int x, int y, int lastEntry, int direction);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetCenter(iTPointer blob, int blobNum, out int centerX, out int centerY);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSetSortParameter(iTPointer blob, int sortMode, int x, int y, int direction);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobSort(iTPointer blob);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetBoundingBox(iTPointer blob, int blobNum, out int x, out int y, out int width, out int height);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetBoundingBoxEx(iTPointer blob, int blobNum, out int x, out int y, out int width, out int height);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMinMomentPoints(iTPointer blob, int blobNum, out int x0, out int y0, out int x1, out int y1);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FBlobGetMinMomentPointsEx(iTPointer blob, int blobNum, out int x0, out int y0, out int x1, out int y1);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddAngles(iTPointer angle1, iTPointer angle2, out iTPointer angleSum);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddVector2DToPixelList(iTPointer vector, iTPointer pixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static int AddVectors2D(iTPointer vector1, iTPointer vector2, out iTPointer vectorSum);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CompareAngles(iTPointer angle1, iTPointer angle2, out int result);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateAngle();

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateAngleRadians(double rad);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateAngleDegrees(double deg);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateAngleArgument(double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateCircle2D();

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateCircle2DByRegression(iTPointer regressionPixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateCircle2DParametric(double centerX, double centerY, double radius);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateLine2DAnalytical(double a, double b, bool aXPlusB);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateLine2DByRegression(iTPointer regressionPixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateLine2DDistanceOrientation(double distance, iTPointer directionAngle);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateLine2DNormalDistance(iTPointer normal, double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateLine2DTwoPoints(iTPointer point1, iTPointer point2);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateLine2DVectorOrientation(iTPointer vector, iTPointer directionAngle);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNormalizedVector2D(iTPointer vectorIn, out iTPointer vectorOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateNormalVector2D(iTPointer vectorIn, out iTPointer vectorOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreatePerpendicularLine2D(iTPointer line, iTPointer point);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateVector2D();

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateVector2DCartesian(double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateVector2DFromPOINT(int x, int y);

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer CreateVector2DRadial(iTPointer angle, double radius);

    /// <summary>
    /// The clipping rectangle is passed by value. Compare FBlobBinariseImage, which takes it by
    /// ref.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int DoLine2DClip(iTPointer line, RectD clippingRect, out iTPointer clip1, out iTPointer clip2);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleDegrees(iTPointer angle, out double degrees);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleRadians(iTPointer angle, out double radians);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleCosine(iTPointer angle, out double cosine);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleSine(iTPointer angle, out double sine);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetAngleTangent(iTPointer angle, out double tangent);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCircle2DCenter(iTPointer circle, out double centerX, out double centerY);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetCircle2DRadius(iTPointer circle, out double radius);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DAXBFormula(iTPointer line, out double a, out double b);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DAYBFormula(iTPointer line, out double a, out double b);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DInclination(iTPointer line, out iTPointer inclination);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DIntersectionAngle(iTPointer line1, iTPointer line2, out iTPointer intersectionAngle);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DIntersectionPoint(iTPointer line1, iTPointer line2, out iTPointer location);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DOriginDistance(iTPointer line, out double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DNormalVector(iTPointer line, out iTPointer normalVector);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetLine2DVectorOrientation(iTPointer line, out iTPointer vector, out iTPointer angle);

    /// <summary>
    /// The array length is pointer-sized (IntPtr) rather than int. This matches a native size-typed
    /// count and must not be narrowed to int without changing the native signature.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int GetManyLine2DIntersectionPoint([In, Out, MarshalAs(UnmanagedType.LPArray)] iTPointer[] lineArray, iTPointer arrayLength, double convergenceThreshold, int maxIterations, out iTPointer point);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetPointDistance2D(iTPointer point1, iTPointer point2, out double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetPointLine2DDistance(iTPointer line, iTPointer point, out double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetVector2DCartesian(iTPointer vectorIn, out double x, out double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetVector2DLength(iTPointer vectorIn, out double length);

    [DllImport(FOUNDATIONLIB)]
    public extern static int GetVector2DRadial(iTPointer vectorIn, out iTPointer angle, out double radius);

    [DllImport(FOUNDATIONLIB)]
    public extern static int InnerProduct2D(iTPointer vector1, iTPointer vector2, out double result);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsAngle(iTPointer obj);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsAntiParallelVector2D(iTPointer vector1, iTPointer vector2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsCircle2D(iTPointer obj);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsEqualCircle2D(iTPointer circle1, iTPointer circle2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsEqualLine2D(iTPointer line1, iTPointer line2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsEqualVector2D(iTPointer vector1, iTPointer vector2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsLine2D(iTPointer obj);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsLine2DParallel(iTPointer line1, iTPointer line2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsLine2DPerpendicular(iTPointer line1, iTPointer line2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsParallelVector2D(iTPointer vector1, iTPointer vector2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsPerpendicularVector2D(iTPointer vector1, iTPointer vector2, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsPointInCircle2D(iTPointer circle, double pointX, double pointY, out bool result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int IsPointOnCircle2DRadius(iTPointer circle, double pointX, double pointY, double epsilon, out bool result);

    [DllImport(FOUNDATIONLIB)]
    [return: MarshalAs(UnmanagedType.I1)]
    public extern static bool IsVector2D(iTPointer obj);

    /// <summary>
    /// This modifies the angle in place rather than returning a new handle, unlike AddAngles and
    /// SubtractAngles.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyAngle(iTPointer angle, double constant);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyVector2D(iTPointer vector, double scalar, out iTPointer result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetAngleArgument(iTPointer angle, double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetAngleDegrees(iTPointer angle, double degrees);

    /// <summary>
    /// This takes no handle, so the granularity is a process-wide setting rather than a per-angle
    /// one.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static void SetAngleLUTGranularityDeg(double granularity);

    /// <summary>
    /// Radian counterpart of SetAngleLUTGranularityDeg. It is also process-wide.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static void SetAngleLUTGranularityRad(double granularity);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetAngleRadians(iTPointer angle, double radians);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DAnalytical(iTPointer line, double a, double b, bool axplusB);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DByRegression(iTPointer line, iTPointer regressionPixelList);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DDistanceOrientation(iTPointer line, double distance, iTPointer directionAngle);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DInclination(iTPointer line, iTPointer inclination);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DNormalVector(iTPointer line, iTPointer normalVector);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DOriginDistance(iTPointer line, double distance);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetLine2DTwoPoints(iTPointer line, iTPointer point1, iTPointer point2);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetVector2DCartesian(iTPointer input, double x, double y);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SetVector2DRadial(iTPointer input, iTPointer angle, double radius);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractAngles(iTPointer angle1, iTPointer angle2, out iTPointer diff);

    [DllImport(FOUNDATIONLIB)]
    public extern static int SubtractVectors2D(iTPointer vector1, iTPointer vector2, out iTPointer result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateCircleRegression(iTPointer pl, out double centerX, out double centerY, out double radius);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CalculateEllipseRegression(iTPointer pl, out double centerX, out double centerY, out double radiusA, out double radiusB, out double rotation);

    //////////////////////////////////////////////////////////////////////////////////
    // CVFDLL interface functions for Fourier Transformation
    //////////////////////////////////////////////////////////////////////////////////

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTFwd(iTPointer imageIn, int left, int top, int right, int bottom, int index, int normalization, int windowing, out iTPointer imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTInv(iTPointer imageFFTIn, int normalization, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTImageToPhase(iTPointer imageFFTIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTImageToMagnitude(iTPointer imageFFTIn, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyFFTImages(iTPointer imageFFT1, iTPointer imageFFT2, out iTPointer imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int MultiplyConjFFTImages(iTPointer imageFFT1, iTPointer imageFFT2, out iTPointer imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int FFTImageToCVBImage(iTPointer imageFFT, out iTPointer imageOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CVBImageToFFTImage(iTPointer imageIn, out iTPointer imageFFTOut);

    /// <summary>
    /// center and width are float, not double. The four-byte native parameters require float here,
    /// and widening them would misalign the call.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTLowPassFilter(iTPointer imageIn, float center, float width, out iTPointer imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTHighPassFilter(iTPointer imageIn, float center, float width, out iTPointer imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTBandPassFilter(iTPointer imageIn, float center1, float center2, float width, out iTPointer imageFFTOut);

    [DllImport(FOUNDATIONLIB)]
    public extern static int CreateFFTBandStopFilter(iTPointer imageIn, float center1, float center2, float width, out iTPointer imageFFTOut);

    //////////////////////////////////////////////////////////////////////////
    // Optical Flow Lucas-Kanade functions
    //////////////////////////////////////////////////////////////////////////

    [DllImport(FOUNDATIONLIB)]
    public extern static iTPointer OptFlowLKCreate(int Width, int Height);

    /// <summary>
    /// The threshold is a float on both the getter and the setter, matching the native type.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetFeatureThreshold(iTPointer OpticalFlowHandle, out float Threshold);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetFeatureThreshold(iTPointer OpticalFlowHandle, float Threshold);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetFeatureSeparation(iTPointer OpticalFlowHandle, out int Separation);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetFeatureSeparation(iTPointer OpticalFlowHandle, int Separation);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetNumGaussPyramidLevels(iTPointer OpticalFlowHandle, out int PyrLevels);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetNumGaussPyramidLevels(iTPointer OpticalFlowHandle, int PyrLevels);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetWindowSize(iTPointer OpticalFlowHandle, out int WindowSize);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetWindowSize(iTPointer OpticalFlowHandle, int WindowSize);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetNumIterationsPerPyramidLevel(iTPointer OpticalFlowHandle, out int IterationsPerLevel);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetNumIterationsPerPyramidLevel(iTPointer OpticalFlowHandle, int IterationsPerLevel);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKGetDistanceThreshold(iTPointer OpticalFlowHandle, out float Threshold);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKSetDistanceThreshold(iTPointer OpticalFlowHandle, float Threshold);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKCalculate(iTPointer OpticalFlowHandle, iTPointer Img1, int Img1Index, iTPointer Img2, int Img2Index, out iTPointer result);

    /// <summary>
    /// Only one image is passed per call. The handle carries state between calls in a sequence,
    /// unlike OptFlowLKCalculate, which takes both frames at once.
    /// </summary>
    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKCalculateSeq(iTPointer OpticalFlowHandle, iTPointer Img, int ImgIndex, out iTPointer result);

    [DllImport(FOUNDATIONLIB)]
    public extern static int OptFlowLKRecalculateFeaturePoints(iTPointer OpticalFlowHandle);
  }
}
