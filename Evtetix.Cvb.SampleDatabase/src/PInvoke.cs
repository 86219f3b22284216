/*
 * Declares the P/Invoke surface for two native libraries: "Sil" for most operations, and "CVCImg"
 * for ReleaseObject. It also declares the struct, enums and callback delegates that those
 * signatures need. Handles move as IntPtr, either returned directly or written through out
 * parameters, and the class keeps no state of its own. Most text-taking functions come in pairs: a
 * W entry point marshaled as UTF-16 and an unsuffixed one marshaled as ANSI, so callers choose by
 * encoding. Sizes and dimensions use UIntPtr so they match pointer-sized native integers in both
 * 32- and 64-bit processes.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Evtetix.Cvb
{
    #region Library Declarations

    /// <summary>
    /// Under .NET Framework code access security, this removes the per-call stack walk for
    /// unmanaged code permission on every method in the class; runtimes without code access
    /// security ignore the attribute.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class SilLib
    {
        /// <summary>
        /// Names are given without extension; the runtime probes the platform's library naming, so
        /// on Windows this resolves to Sil.dll.
        /// </summary>
        public const string SILLIB = "Sil";
        public const string IMGLIB = "CVCImg";

        /// <summary>
        /// This is bound to the image library rather than SILLIB. The handle is passed by reference
        /// so native code can write it back, and U1 reads the return as a one-byte bool instead of
        /// the four-byte Win32 BOOL used by the other bool-returning declarations here.
        /// </summary>
        [DllImport(IMGLIB, EntryPoint = "ReleaseObject")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReleaseObject(ref IntPtr handle);

        [DllImport(SILLIB, EntryPoint = "SilCreate")]
        public static extern IntPtr SilCreate(IntPtr LabelType, IntPtr DataType);

        [DllImport(SILLIB, EntryPoint = "SilCreateLabelTypeFloatVector")]
        public static extern IntPtr SilCreateLabelTypeFloatVector(int nDimension);
        
        [DllImport(SILLIB, EntryPoint = "SilCreateLabelTypeString")]
        public static extern IntPtr SilCreateLabelTypeString();

        [DllImport(SILLIB, EntryPoint = "SilCreateDataTypeFloatVector")]
        public static extern IntPtr SilCreateDataTypeFloatVector(int nDimension);

        /// <summary>
        /// The six parameters after nDataType follow the same order (left, top, width, height,
        /// origin X, origin Y) as SilGetFeatureWindow and SilSetFeatureWindow below.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilCreateDataTypeImage")]
        public static extern IntPtr SilCreateDataTypeImage(
            int nWidth, int nHeight, int nDimension, int nDataType,
            int nFWLeft, int nFWTop, int nFWWidth, int nFWHeight, int nFWOrgX, int nFWOrgY);

        /// <summary>
        /// pData must point to unmanaged memory, such as a pinned array or a Marshal.AllocHGlobal
        /// buffer, that stays valid for the whole call; the marshaler does not copy managed arrays
        /// for an IntPtr parameter.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilCreateVectorLabel")]
        public static extern IntPtr SilCreateVectorLabel(IntPtr pData, UIntPtr nDimension);
        
        /// <summary>
        /// CharSet.Unicode passes the string as a null-terminated UTF-16 buffer. The ANSI twin
        /// below converts through the system code page, so characters outside that code page are
        /// replaced before native code sees them.
        /// </summary>
        [DllImport(SILLIB, EntryPoint="SilCreateStringLabelW", CharSet = CharSet.Unicode)]
        public static extern IntPtr SilCreateStringLabelW(string szString);

        [DllImport(SILLIB, EntryPoint="SilCreateStringLabel", CharSet = CharSet.Ansi)]
        public static extern IntPtr SilCreateStringLabel(string szString);

        [DllImport(SILLIB, EntryPoint="SilChangeVectorLabel")]
        public static extern int SilChangeVectorLabel(IntPtr Sil, int LabelIndex, IntPtr pData, UIntPtr nDimension);

        [DllImport(SILLIB, EntryPoint = "SilChangeStringLabelW", CharSet = CharSet.Unicode)]
        public static extern int SilChangeStringLabelW(IntPtr Sil, int LabelIndex, string szString);

        [DllImport(SILLIB, EntryPoint="SilChangeStringLabel", CharSet = CharSet.Ansi)]
        public static extern int SilChangeStringLabel(IntPtr Sil, int LabelIndex, string szString);

        [DllImport(SILLIB, EntryPoint = "SilCreateVectorData")]
        public static extern IntPtr SilCreateVectorData(IntPtr pData, UIntPtr nDimension);

        [DllImport(SILLIB, EntryPoint = "SilCreateImageData")]
        public static extern IntPtr SilCreateImageData(IntPtr SourceImage, int nPosX, int nPosY, int nWidth,
            int nHeight);

        /// <summary>
        /// TargetSize is passed by reference, so native code can read the capacity of pTarget and
        /// can update the value; pTarget has to be allocated to at least the size passed in.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetFloatVectorLabel")]
        public static extern int SilGetFloatVectorLabel(IntPtr Handle, IntPtr pTarget, ref UIntPtr TargetSize);

        /// <summary>
        /// The dimension is written through the out parameter and is kept separate from the int
        /// return value.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetFloatVectorLabelDim")]
        public static extern int SilGetFloatVectorLabelDim(IntPtr LabelType, out UIntPtr nDimension);

        /// <summary>
        /// For a StringBuilder the marshaler hands native code a buffer of the builder's Capacity
        /// and copies the text back after the call, so Capacity must be set first and TargetSize
        /// must not exceed it.
        /// </summary>
        [DllImport(SILLIB, EntryPoint="SilGetStringLabelW", CharSet = CharSet.Unicode)]
        public static extern int SilGetStringLabelW(IntPtr Handle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder szTarget, ref UIntPtr TargetSize);

        /// <summary>
        /// Same buffer rule as the W variant, except the text is converted from ANSI through the
        /// system code page when copied back.
        /// </summary>
        [DllImport(SILLIB, EntryPoint="SilGetStringLabel", CharSet = CharSet.Ansi)]
        public static extern int SilGetStringLabel(IntPtr Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szTarget, ref UIntPtr TargetSize);

        [DllImport(SILLIB, EntryPoint="SilGetFloatVectorData")]
        public static extern int SilGetFloatVectorData(IntPtr Handle, IntPtr pTarget, ref UIntPtr TargetSize);

        [DllImport(SILLIB, EntryPoint="SilGetFloatVectorDataDim")]
        public static extern int SilGetFloatVectorDataDim(IntPtr DataType, out UIntPtr nDimension);

        /// <summary>
        /// The image handle comes back through the out parameter, separate from the int return.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetImageData")]
        public static extern int SilGetImageData(IntPtr Handle, out IntPtr Image);
        
        /// <summary>
        /// All four geometry values are returned through out parameters, in the same order as the
        /// first four parameters of SilCreateDataTypeImage.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetImageDataGeometry")]
        public static extern int SilGetImageDataGeometry(IntPtr DataType, out int nWidth, out int nHeight, out int nDimension, out int nDataType);
        
        [DllImport(SILLIB, EntryPoint = "SilGetDataIndex")]
        public static extern int SilGetDataIndex(IntPtr Sil, IntPtr Data);
        
        [DllImport(SILLIB, EntryPoint = "SilGetLabelIndex")]
        public static extern int SilGetLabelIndex(IntPtr Sil, IntPtr Label);
        
        [DllImport(SILLIB, EntryPoint = "SilDeleteData")]
        public static extern int SilDeleteData(IntPtr Sil, int Index);

        [DllImport(SILLIB, EntryPoint = "SilDeleteDataByLabel")]
        public static extern int SilDeleteDataByLabel(IntPtr Sil, int LabelIndex, int DataIndex);

        [DllImport(SILLIB, EntryPoint = "SilDeleteLabel")]
        public static extern int SilDeleteLabel(IntPtr Sil, int Index);
        
        [DllImport(SILLIB, EntryPoint = "SilGetNumDataEntries")]
        public static extern int SilGetNumDataEntries(IntPtr Sil);

        [DllImport(SILLIB, EntryPoint = "SilGetNumLabelEntries")]
        public static extern int SilGetNumLabelEntries(IntPtr Sil);
        
        [DllImport(SILLIB, EntryPoint = "SilGetDataType")]
        public static extern IntPtr SilGetDataType(IntPtr Sil);

        [DllImport(SILLIB, EntryPoint = "SilGetLabelType")]
        public static extern IntPtr SilGetLabelType(IntPtr Sil);
        
        [DllImport(SILLIB, EntryPoint = "SilGetDataTypeEnum")]
        public static extern int SilGetDataTypeEnum(IntPtr Sil);

        [DllImport(SILLIB, EntryPoint = "SilGetLabelTypeEnum")]
        public static extern int SilGetLabelTypeEnum(IntPtr Sil);
        
        [DllImport(SILLIB, EntryPoint = "SilGetData")]
        public static extern IntPtr SilGetData(IntPtr Sil, int Index);

        [DllImport(SILLIB, EntryPoint = "SilGetDataByLabel")]
        public static extern IntPtr SilGetDataByLabel(IntPtr Sil, int LabelIndex, int DataIndex);

        [DllImport(SILLIB, EntryPoint = "SilGetLabel")]
        public static extern IntPtr SilGetLabel(IntPtr Sil, int Index);

        [DllImport(SILLIB, EntryPoint = "SilGetNumDataReferences")]
        public static extern int SilGetNumDataReferences(IntPtr Label);

        [DllImport(SILLIB, EntryPoint = "SilGetNumDataReferencesByLabel")]
        public static extern int SilGetNumDataReferencesByLabel(IntPtr Sil, int LabelIndex);

        [DllImport(SILLIB, EntryPoint = "SilGetNumLabelReferences")]
        public static extern int SilGetNumLabelReferences(IntPtr Data);

        [DllImport(SILLIB, EntryPoint = "SilGetDataReference")]
        public static extern IntPtr SilGetDataReference(IntPtr Label, int Index);

        [DllImport(SILLIB, EntryPoint = "SilGetLabelReference")]
        public static extern IntPtr SilGetLabelReference(IntPtr Data, int Index);
        
        /// <summary>
        /// The comment buffer follows the StringBuilder capacity rule described at
        /// SilGetStringLabelW.
        /// </summary>
        [DllImport(SILLIB, EntryPoint="SilGetCommentW", CharSet = CharSet.Unicode)]
        public static extern int SilGetCommentW(IntPtr Sil, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder szComment, ref UIntPtr CommentSize);

        [DllImport(SILLIB, EntryPoint="SilGetComment", CharSet = CharSet.Ansi)]
        public static extern int SilGetComment(IntPtr Sil, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szComment, ref UIntPtr CommentSize);

        [DllImport(SILLIB, EntryPoint="SilSetCommentW", CharSet = CharSet.Unicode)]
        public static extern int SilSetCommentW(IntPtr Sil, string szComment);

        [DllImport(SILLIB, EntryPoint="SilSetComment", CharSet = CharSet.Ansi)]
        public static extern int SilSetComment(IntPtr Sil, string szComment);
                
        /// <summary>
        /// Native code fills a SystemTime through the out pointer, so that struct's field order and
        /// sizes must stay as declared.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetCreationDate")]
        public static extern int SilGetCreationDate(IntPtr Sil, out SystemTime Date);
        
        [DllImport(SILLIB, EntryPoint = "SilGetModificationDate")]
        public static extern int SilGetModificationDate(IntPtr Sil, out SystemTime Date);

        [DllImport(SILLIB, EntryPoint = "SilGetMaskData")]
        public static extern IntPtr SilGetMaskData(IntPtr Sil);

        [DllImport(SILLIB, EntryPoint = "SilSetMaskData")]
        public static extern int SilSetMaskData(IntPtr Sil, IntPtr MaskData);

        /// <summary>
        /// A bool without MarshalAs marshals as a four-byte Win32 BOOL, so any nonzero native value
        /// reads as true.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetExcludedFlag")]
        public static extern int SilGetExcludedFlag(IntPtr Label, out bool Excluded);

        [DllImport(SILLIB, EntryPoint = "SilSetExcludedFlag")]
        public static extern int SilSetExcludedFlag(IntPtr Label, bool Exclude);

        /// <summary>
        /// Three counts come back as pointer-sized unsigned integers and the average as a double,
        /// all through out parameters.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetStatistics")]
        public static extern int SilGetStatistics(IntPtr Sil, out UIntPtr NumClasses, out UIntPtr MinSampleCount, out UIntPtr MaxSampleCount, out double AverageSampleCount);
        
        [DllImport(SILLIB, EntryPoint = "SilGetFeatureWindow")]
        public static extern int SilGetFeatureWindow(IntPtr DataType, out int Left, out int Top, out int Width, out int Height, 
            out int OriginX, out int OriginY);

        [DllImport(SILLIB, EntryPoint = "SilSetFeatureWindow")]
        public static extern int SilSetFeatureWindow(IntPtr DataType, int Left, int Top, int Width, int Height,
            int OriginX, int OriginY);

        /// <summary>
        /// This reports four edges (Right and Bottom instead of Width and Height), unlike the
        /// six-value feature window.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilGetFringes")]
        public static extern int SilGetFringes(IntPtr DataType, out int Left, out int Top, out int Right, out int Bottom);

        /// <summary>
        /// The plain bool return of these type checks uses the four-byte BOOL default, unlike
        /// ReleaseObject.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "IsSilDataType")]
        public static extern bool IsSilDataType(IntPtr Handle);

        [DllImport(SILLIB, EntryPoint = "IsSilLabelType")]
        public static extern bool IsSilLabelType(IntPtr Handle);

        [DllImport(SILLIB, EntryPoint = "IsSilData")]
        public static extern bool IsSilData(IntPtr Handle);

        [DllImport(SILLIB, EntryPoint = "IsSilLabel")]
        public static extern bool IsSilLabel(IntPtr Handle);

        [DllImport(SILLIB, EntryPoint = "IsSil")]
        public static extern bool IsSil(IntPtr Handle);

        [DllImport(SILLIB, EntryPoint = "SilCompareData")]
        public static extern int SilCompareData(IntPtr DataA, IntPtr DataB);

        [DllImport(SILLIB, EntryPoint = "SilCompareDataTypes")]
        public static extern int SilCompareDataTypes(IntPtr TypeA, IntPtr TypeB);
        
        [DllImport(SILLIB, EntryPoint = "SilCompareLabels")]
        public static extern int SilCompareLabels(IntPtr LabelA, IntPtr LabelB);

        [DllImport(SILLIB, EntryPoint = "SilCompareLabelTypes")]
        public static extern int SilCompareLabelTypes(IntPtr TypeA, IntPtr TypeB);

        /// <summary>
        /// The bool result uses the four-byte BOOL default marshaling.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilVerifyDataCompatibility")]
        public static extern bool SilVerifyDataCompatibility(IntPtr Data, IntPtr DataType);

        [DllImport(SILLIB, EntryPoint = "SilVerifyLabelCompatibility")]
        public static extern bool SilVerifyLabelCompatibility(IntPtr Label, IntPtr LabelType);
        
        [DllImport(SILLIB, EntryPoint="SilAddItem")]
        public static extern int SilAddItem(IntPtr Sil, IntPtr Data, IntPtr Label);

        /// <summary>
        /// The managed name lacks the W suffix, but EntryPoint binds the Unicode export, so szName
        /// always goes as UTF-16; unlike most string functions here, this one and
        /// SilAddNamedVectorItem have no ANSI twin.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilAddNamedImageItemW", CharSet = CharSet.Unicode)]
        public static extern int SilAddNamedImageItem(IntPtr Sil, string szName, IntPtr srcImage, int nPosX, int nPosY);

        [DllImport(SILLIB, EntryPoint = "SilAddNamedVectorItemW", CharSet = CharSet.Unicode)]
        public static extern int SilAddNamedVectorItem(IntPtr Sil, string szName, IntPtr pData, UIntPtr numEntries);

        /// <summary>
        /// pLabel is a raw unmanaged buffer described by labelSize, so the same pinning or
        /// allocation rule as the vector-label functions applies to it.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilAddRegressionImageItem")]
        public static extern int SilAddRegressionImageItem(IntPtr Sil, IntPtr pLabel, UIntPtr labelSize, IntPtr srcImage,
            int nPosX, int nPosY);

        /// <summary>
        /// Both pLabel and pData are unmanaged buffers, each paired with its own pointer-sized
        /// length.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilAddRegressionVectorItem")]
        public static extern int SilAddRegressionVectorItem(IntPtr Sil, IntPtr pLabel, UIntPtr labelSize, IntPtr pData, UIntPtr numEntries);

        /// <summary>
        /// The handle comes back through the out parameter, separate from the int return value.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilLoadW", CharSet = CharSet.Unicode)]
        public static extern int SilLoadW(string szFile, out IntPtr Sil);

        [DllImport(SILLIB, EntryPoint = "SilLoad", CharSet = CharSet.Ansi)]
        public static extern int SilLoad(string szFile, out IntPtr Sil);

        [DllImport(SILLIB, EntryPoint = "SilStoreW", CharSet = CharSet.Unicode)]
        public static extern int SilStoreW(IntPtr Sil, string szFile);

        [DllImport(SILLIB, EntryPoint = "SilStore", CharSet = CharSet.Ansi)]
        public static extern int SilStore(IntPtr Sil, string szFile);
        
        /// <summary>
        /// The marshaler keeps the delegate alive only for the duration of this call, so native
        /// code must not hold onto the function pointer after returning unless the caller keeps the
        /// delegate referenced.
        /// </summary>
        [DllImport(SILLIB, EntryPoint = "SilTransformLabelList")]
        public static extern int SilTransformLabelList(IntPtr SilIn, pfTransformSilLabel Callback, IntPtr pPrivate, out IntPtr SilOut);
        
        [DllImport(SILLIB, EntryPoint = "SilTransformDataList")]
        public static extern int SilTransformDataList(IntPtr SilIn, pfTransformSilData Callback, IntPtr pPrivate, out IntPtr SilOut);

        [DllImport(SILLIB, EntryPoint = "SilImportFromMantoW", CharSet = CharSet.Unicode)]
        public static extern int SilImportFromMantoW(string szSil, out IntPtr sil);

        [DllImport(SILLIB, EntryPoint = "SilImportFromManto", CharSet = CharSet.Ansi)]
        public static extern int SilImportFromManto(string szSil, out IntPtr sil);
    }

    #endregion

    #region Generic type declarations

    /// <summary>
    /// Eight 16-bit fields, 16 bytes in all, in the order of the Win32 SYSTEMTIME structure. C#
    /// structs default to sequential layout, so native code fills them in exactly this order.
    /// </summary>
    internal struct SystemTime
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }

    /// <summary>
    /// Explicit values let an int from the native layer be cast straight to this enum; -1 lies
    /// outside the 0 to 1 range of the defined types.
    /// </summary>
    internal enum TSilDataType
    {
        SDT_Undefined = -1,
        SDT_ImageData = 0,
        SDT_FloatData = 1
    }

    /// <summary>
    /// Numbered like TSilDataType, with -1 outside the 0 to 1 range of the defined types.
    /// </summary>
    internal enum TSilLabelType
    {
        SLT_Undefined = -1,
        SLT_String = 0,
        SLT_Float = 1
    }

    /// <summary>
    /// Default delegate marshaling yields a function pointer using the platform's default calling
    /// convention. The bool return is a four-byte BOOL, and DataOut is written through a pointer
    /// supplied by native code.
    /// </summary>
    internal delegate bool pfTransformSilData(IntPtr pPrivate, IntPtr DataIn, out IntPtr DataOut);

    internal delegate bool pfTransformSilLabel(IntPtr pPrivate, IntPtr LabelIn, out IntPtr LabelOut);

    #endregion
    
}
