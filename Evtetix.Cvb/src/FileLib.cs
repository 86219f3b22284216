/*
 * Declares the native entry points of the CVCFile library for reading images from files or memory,
 * writing them to files, lossy encoding into memory, and listing supported formats and extensions.
 * Images travel only as raw IntPtr handles, so the callers manage their lifetime and release.
 * Every string argument is marshalled as ANSI with ThrowOnUnmappableChar. A file name with
 * characters outside the ANSI code page therefore raises an exception instead of being silently
 * replaced. Every boolean result is read as a single byte.
 */
using System;
using System.Reflection.Emit;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Evtetix.Cvb;
using System.Security;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Skips the runtime's per-call stack walk for unmanaged code permission; on .NET Core the
    /// attribute has no effect.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class FileLib
    {
        /// <summary>
        /// Bare library name; the runtime's native loader adds the platform's file extension when
        /// it resolves it.
        /// </summary>
        public const string FILELIB = "CVCFile";

        /// <summary>
        /// Returns a native-width size for encoding img at the given quality. LossyImageToMemory
        /// takes its buffer capacity in the same IntPtr width by ref.
        /// </summary>
        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "LossyImageToMemorySize", ThrowOnUnmappableChar = true)]
        public static extern IntPtr LossyImageToMemorySize(string fileName, IntPtr img, double quality);

        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "LossyImageToMemory", ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LossyImageToMemory(string fileName, IntPtr img, double Quality, IntPtr memory, ref IntPtr capacity);

        /// <summary>
        /// The decoded image comes back only as a raw handle through imgOut.
        /// </summary>
        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "LossyMemoryToImage", ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool LossyMemoryToImage(string fileName, IntPtr memory, IntPtr capacity, out IntPtr imgOut);

        [DllImport(FILELIB, EntryPoint="GetCompleteFormatStringLength")]
        public static extern int GetCompleteFormatStringLength( );


        /// <summary>
        /// The marshaller hands native code a buffer sized to the builder's capacity and copies the
        /// ANSI text back. With CharSet.Ansi the separator char crosses as one byte.
        /// </summary>
        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "GetCompleteFormatString", ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetCompleteFormatString([MarshalAs(UnmanagedType.LPStr)] StringBuilder filterBuffer,  int bufferSize, char separator);
        

        [DllImport(FILELIB, EntryPoint="GetSaveFormatStringLength")]
        public static extern int GetSaveFormatStringLength( );


        /// <summary>
        /// Same buffer and separator contract as GetCompleteFormatString, applied to the save
        /// filter text.
        /// </summary>
        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "GetSaveFormatString", ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetSaveFormatString([MarshalAs(UnmanagedType.LPStr)] StringBuilder filterBuffer, int bufferSize, char separator);

        [DllImport(FILELIB, EntryPoint="GetNumFormatStrings")]
        public static extern int GetNumFormatStrings( );

        [DllImport(FILELIB, EntryPoint="CanUnload")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanUnload( );
        
        /// <summary>
        /// The default marshaller turns the returned ANSI char pointer into a managed string.
        /// </summary>
        [DllImport(FILELIB, CharSet=CharSet.Ansi, EntryPoint="GetFormatString")]
        public static extern string GetFormatString(int index);
        
        [DllImport(FILELIB, EntryPoint="GetNumSupportedExtensions")]
        public static extern int GetNumSupportedExtensions();
        
        /// <summary>
        /// Unlike the other string getters, it also takes a caller buffer and a length passed by
        /// ref, so native code can write a length back.
        /// </summary>
        [DllImport(FILELIB, CharSet=CharSet.Ansi, EntryPoint="GetSupportedExtension")]
        public static extern string GetSupportedExtension(int index, IntPtr szBuffer, ref IntPtr bufLen);
        
        [DllImport(FILELIB, EntryPoint="GetNumSupportedFormats")]
        public static extern int GetNumSupportedFormats();
        
        [DllImport(FILELIB, CharSet=CharSet.Ansi, EntryPoint="GetSupportedFormat")]
        public static extern string GetSupportedFormat(int index);

        [DllImport(FILELIB, EntryPoint="GetNumExtensionsForFormat")]
        public static extern int GetNumExtensionsForFormat(int formatIndex);
        
        /// <summary>
        /// Addressed by two indices: a format, and an extension within that format.
        /// </summary>
        [DllImport(FILELIB, CharSet=CharSet.Ansi, EntryPoint="GetExtensionForFormat")]
        public static extern string GetExtensionForFormat(int formatIndex, int extensionIndex);

        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "GetIsLossyFormatFileName", ThrowOnUnmappableChar = true)]        
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetIsLossyFormatFileName(string fileName);

        [DllImport(FILELIB, EntryPoint="GetImage")]
        public static extern IntPtr GetImage();

        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "GetImageFromFile", ThrowOnUnmappableChar = true)]
        public static extern IntPtr GetImageFromFile(string fileName);

        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "GetIsSupportedFormat", ThrowOnUnmappableChar = true)]        
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetIsSupportedFormat(string fileName);
        
        [DllImport(FILELIB, EntryPoint="SaveImage")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SaveImage(IntPtr image);

        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "SaveImageToFile", ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SaveImageToFile(IntPtr image, string fileName);
            
        [DllImport(FILELIB, CharSet = CharSet.Ansi, EntryPoint = "SaveLossyImageToFile", ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SaveLossyImageToFile(IntPtr image, string fileName, double Quality);
        
        /// <summary>
        /// pdata is passed as an untyped pointer, so no marshalling is applied to the field data.
        /// </summary>
        [DllImport(FILELIB, EntryPoint="SetCustomField")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetCustomField(int field, IntPtr pdata);
        
    }  
}
