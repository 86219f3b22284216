/*
 * Declares the native entry points of the CVCore library and the CVPixFmtCnv pixel format
 * converter as static extern methods that the managed wrappers call directly. Each call passes
 * handles as IntPtr, returns an int result and hands back values through out or ref parameters, so
 * the caller reads those outputs only after the call returns. Several groups need calls in a set
 * order: a count query sizes an index or array before an element query, a converter is created
 * before it is executed, and a cancellation token pair is created before it is cancelled or
 * queried.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Evtetix.Cvb
{
  // declaration of CVCORELibrary as P/Invoke wrapper class
  [SuppressUnmanagedCodeSecurity]
  internal static class CVCoreLib
  {
    /// <summary>
    /// The name has no extension, so the runtime loader adds the platform's own library prefix and
    /// suffix while probing for it.
    /// </summary>
    public const string CVCORELIB = "CVCore";

    #region "Classic Cvb.Core (011) overloads"

    /// <summary>
    /// Maps to the same wide-character export as GetPFNCValueNameW but takes a raw pointer, so the
    /// caller allocates the unmanaged name buffer. The name length comes back through out rather
    /// than ref, and these parameter types keep the call apart from the StringBuilder overload.
    /// </summary>
    [DllImport (CVCORELIB, EntryPoint = "CVCGetPFNCValueNameW")]
    public static extern int GetPFNCValueName(UInt32 PixelFormat, IntPtr name, out IntPtr nameLength);

    #endregion

    #region Composite library functions

    //---------------------------------------------------------------------------
    // Composite functions
    //---------------------------------------------------------------------------

    // function declarations
    [DllImport(CVCORELIB, EntryPoint = "CVCCreateComposite")]
    public static extern System.IntPtr CreateComposite(int purpose);
    /// <summary>
    /// Without a MarshalAs attribute, the bool result is marshalled as a four-byte value, unlike
    /// IsPlaneEnum and IsTransformation, which declare a one-byte result.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCIsComposite")]
    public static extern bool IsComposite(IntPtr hComposite);
    [DllImport(CVCORELIB, EntryPoint = "CVCCompositeGetPurpose")]
    public static extern int CompositeGetPurpose(IntPtr hComposite, out int Purpose);
    [DllImport(CVCORELIB, EntryPoint = "CVCCompositeGetCount")]
    public static extern int CompositeGetCount(IntPtr hComposite, out int NumElements);
    [DllImport(CVCORELIB, EntryPoint = "CVCCompositeGetAt")]
    public static extern int CompositeGetAt(IntPtr hComposite, int Index, out IntPtr hObj);
    [DllImport(CVCORELIB, EntryPoint = "CVCCompositeInsertAt")]
    public static extern int CompositeInsertAt(IntPtr hComposite, int Index, IntPtr hObj);
    [DllImport(CVCORELIB, EntryPoint = "CVCCompositeRemoveAt")]
    public static extern int CompositeRemoveAt(IntPtr hComposite, int Index);

    #endregion

    #region Buffer library functions

    //---------------------------------------------------------------------------
    // Buffer Functions
    //---------------------------------------------------------------------------

    // function declarations
    [DllImport(CVCORELIB, EntryPoint = "CVCIsBuffer")]
    public static extern bool IsBuffer(IntPtr hBuffer);
    [DllImport(CVCORELIB, EntryPoint = "CVCIsPfncBuffer")]
    public static extern bool IsPfncBuffer(IntPtr hBuffer);
    [DllImport(CVCORELIB, EntryPoint = "CVCIsCompressedPfncBuffer")]
    public static extern bool IsCompressedPfncBuffer(IntPtr hBuffer);

    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetBasePtr")]
    public static extern int BufferGetBasePtr(IntPtr hBuffer, out IntPtr pBase);
    /// <summary>
    /// The size and the capacity below are pointer-sized unsigned values, so they are 32 bits wide
    /// in a 32-bit process and 64 bits wide in a 64-bit one.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetSize")]
    public static extern int BufferGetSize(IntPtr hBuffer, out UIntPtr Size);
    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetCapacity")]
    public static extern int BufferGetCapacity(IntPtr hBuffer, out UIntPtr Capacity);
    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetPFNCValue")]
    public static extern int BufferGetPFNCValue(IntPtr hBuffer, out uint PixelFormat);
    /// <summary>
    /// The StringBuilder is marshalled as a buffer of its current capacity, so the caller must set
    /// that capacity before the call. NameLength is passed by ref, so the native side can read the
    /// value the caller supplies and write a new one back.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCGetPFNCValueNameW", CharSet = CharSet.Unicode)]
    public static extern int GetPFNCValueNameW(uint PixelFormat, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder name, ref IntPtr NameLength);
    /// <summary>
    /// Same lookup as the Unicode variant, but the name is marshalled as single-byte ANSI
    /// characters.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCGetPFNCValueName", CharSet = CharSet.Ansi)]
    public static extern int GetPFNCValueName(uint PixelFormat, [MarshalAs(UnmanagedType.LPStr)]StringBuilder name, ref IntPtr NameLength);

    #region Multi dimensional functions

    // function declarations
    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetRank")]
    public static extern int BufferGetRank(IntPtr hBuffer, out int Rank);
    /// <summary>
    /// Dimension selects the axis, and its valid range follows from the rank returned by
    /// BufferGetRank.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetLength")]
    public static extern int BufferGetLength(IntPtr hBuffer, int Dimension, out long Length);
    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetIncrement")]
    public static extern int BufferGetIncrement(IntPtr hBuffer, int Dimension, out IntPtr Increment);
    [DllImport(CVCORELIB, EntryPoint = "CVCBufferGetCompressedType")]
    public static extern int BufferGetCompressedType(IntPtr hBuffer, out int CompressedType);

    #endregion

    #endregion

    #region Plane library functions

    //---------------------------------------------------------------------------
    // Plane Functions
    //---------------------------------------------------------------------------

    // function declarations
    [DllImport(CVCORELIB, EntryPoint = "CVCIsPlane")]
    public static extern bool IsPlane(IntPtr hPlane);
    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneGetRole")]
    public static extern int PlaneGetRole(IntPtr hPlane, out int Role);
    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneGetDataType")]
    public static extern int PlaneGetDataType(IntPtr hPlane, out int DataType);
    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneGetBasePtr")]
    public static extern int PlaneGetBasePtr(IntPtr hPlane, out IntPtr pBase);
    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneGetRank")]
    public static extern int PlaneGetRank(IntPtr hPlane, out int Rank);
    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneGetLength")]
    public static extern int PlaneGetLength(IntPtr hPlane, int Dimension, out long Length);
    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneGetIncrement")]
    public static extern int PlaneGetIncrement(IntPtr hPlane, int Dimension, out IntPtr Increment);

    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneGetPixelPointer")]
    public static extern int PlaneGetPixelPointer(IntPtr hObj, int PlaneIndex, out IntPtr pScan0, out IntPtr XInc, out IntPtr YInc);

    /// <summary>
    /// The lengths and increments pointers refer to unmanaged arrays. The onRelease delegate is
    /// marshalled as a function pointer, and the marshaller keeps it alive only for the duration of
    /// the call, so the caller must keep the delegate reachable for as long as native code may
    /// invoke it. pPrivate is passed on unchanged.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCCreatePlaneFromPointer")]
    public static extern int CreatePlaneFromPointer(int dataType, int role, IntPtr pBase, int dimension, IntPtr lengths, IntPtr increments, FinalReleaseCallback onRelease, IntPtr pPrivate, out IntPtr hPlane);
    //---------------------------------------------------------------------------
    // PlaneEnum Functions
    //---------------------------------------------------------------------------

    [DllImport(CVCORELIB, EntryPoint = "CVCIsPlaneEnum")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsPlaneEnum(IntPtr hPlaneEnum);

    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneEnumGetCount")]
    public static extern int PlaneEnumGetCount(IntPtr hPlaneEnum, out int NumElements);

    /// <summary>
    /// Valid indexes are bounded by the count from PlaneEnumGetCount.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCPlaneEnumGetAt")]
    public static extern int PlaneEnumGetAt(IntPtr hPlaneEnum, int Index, out IntPtr hPlane);

    #endregion

    #region Transformation library functions

    //---------------------------------------------------------------------------
    // Transformation functions
    //---------------------------------------------------------------------------

    [DllImport(CVCORELIB, EntryPoint = "CVCIsTransformation")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsTransformation(IntPtr hTransformation);

    [DllImport(CVCORELIB, EntryPoint = "CVCTGetKind")]
    public static extern int TransformationGetKind(IntPtr hTransformation, out int Kind);

    [DllImport(CVCORELIB, EntryPoint = "CVCTGetCoefficientCount")]
    public static extern int TransformationGetCoefficientCount(IntPtr hTransformation, out int Count);

    /// <summary>
    /// Only a pointer to the array reaches native code, so the caller must allocate at least the
    /// number of entries reported by TransformationGetCoefficientCount. Because double[] is
    /// blittable, it is pinned during the call and native writes land directly in the managed
    /// array.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCTGetCoefficients")]
    public static extern int TranformationGetCoefficients(IntPtr hTransformation, [MarshalAs(UnmanagedType.LPArray)] double[] Coefficients);

    /// <summary>
    /// The same sizing rule applies: the array must hold at least the coefficient count of the
    /// transformation.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCTSetCoefficients")]
    public static extern int TransformationSetCoefficients(IntPtr hTransformation, [MarshalAs(UnmanagedType.LPArray)] double[] Coefficients);

    #endregion

    #region Cancellation Token library functions

    /// <summary>
    /// Returns two linked handles: the source is what CancellationTokenSourceCancel acts on, and
    /// the token is what CancellationTokenIsCanceled queries.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCCreateCancellationToken")]
    public static extern int CreateCancellationToken(out IntPtr tokenSource, out IntPtr token);

    [DllImport(CVCORELIB, EntryPoint = "CVCCancellationTokenSourceCancel")]
    public static extern int CancellationTokenSourceCancel(IntPtr tokenSource);

    [DllImport(CVCORELIB, EntryPoint = "CVCCancellationTokenIsCanceled")]
    public static extern int CancellationTokenIsCanceled(IntPtr token, out bool state);

    #endregion

    #region Utility functions

    [DllImport(CVCORELIB, EntryPoint = "CVCGetLastErrorW")]
    public static extern int GetLastError(out int result, IntPtr message, out long messageSize);

    /// <summary>
    /// No CharSet is set here, but the explicit LPWStr marshalling still passes the buffer as wide
    /// characters. The first overload leaves the message buffer to the caller as a raw pointer with
    /// an out size, while this one takes a pre-sized StringBuilder with the size passed by ref.
    /// </summary>
    [DllImport(CVCORELIB, EntryPoint = "CVCGetLastErrorW")]
    public static extern int GetLastError(out int result, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder szInfo, ref long messageSize);

    #endregion
  }

  [SuppressUnmanagedCodeSecurity]
  internal static class CVPixFmtCnv
  {
    public const string CVPIXFMTCNVLIB = "CVPixFmtCnv";

    /// <summary>
    /// Creates an image from a pixel format value and a width and height, and returns its handle
    /// through image.
    /// </summary>
    [DllImport(CVPIXFMTCNVLIB, EntryPoint = "CVPFCreateImageFromPFNCValue")]
    public static extern int CreateImageFromPFNCValue(int format, int width, int height, out IntPtr image);

    /// <summary>
    /// A converter is bound to one source and destination format pair and must be created before
    /// ConverterExecute can run it.
    /// </summary>
    [DllImport(CVPIXFMTCNVLIB, EntryPoint = "CVPFCreateConverter")]
    public static extern int CreateConverter(int formatSrc, int formatDst, out IntPtr converter);

    /// <summary>
    /// Runs a converter created by CreateConverter from the source buffer into the destination
    /// buffer.
    /// </summary>
    [DllImport(CVPIXFMTCNVLIB, EntryPoint = "CVPFConverterExecute")]
    public static extern int ConverterExecute(IntPtr converter, IntPtr bufferSrc, IntPtr bufferDst);

  }
}
