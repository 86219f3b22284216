/*
 * Declares the native entry points of the CVCUtilities library that the public Utilities wrapper
 * calls to read image memory layout, run stop-watch timers, query versions and directories, and
 * get or set global driver flags. Strides and buffer lengths cross as IntPtr, so one signature
 * fits both 32- and 64-bit processes, and the wrapper then narrows or widens them. Text goes
 * through the plain entry points as ANSI or through the W entry points as UTF-16, chosen per
 * function.
 */
namespace Evtetix.Cvb
{

using System;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// native library import of the Utilities API
/// </summary>
[SuppressUnmanagedCodeSecurity]
internal static class UtilitiesLib
{
 /// <summary>
 /// Every import below loads this library name, so renaming the native binary only needs this
 /// constant changed.
 /// </summary>
 public const string UTILITIESLIB = "CVCUtilities";

 /// <summary>
 /// The increment is written pointer-sized. The wrapper's int overload throws OverflowException
 /// above int.MaxValue, for example a stride of 3,000,000,000 in a 64-bit process. The int result
 /// is cast to TXVPAT, where negative values mark errors.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "AnalyseXVPAT")]
 public static extern int AnalyseXVPAT(IntPtr /* HIMG */ img, int plane, ref IntPtr increment);

 /// <summary>
 /// Same shape as AnalyseXVPAT. The result maps to TYVPAT, where YVPAT_REVERSE comes with a
 /// negative increment, such as -640 for a 640-byte line. That value passes the wrapper's
 /// upper-bound check unchanged.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "AnalyseYVPAT")]
 public static extern int AnalyseYVPAT(IntPtr /* HIMG */ img, int plane, ref IntPtr increment);

 /// <summary>
 /// Unlike the two analysers above, the rotation comes back as a plain int rather than a
 /// pointer-sized value.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "AnalyzeVPATRotation")]
 public static extern int AnalyzeVPATRotation(IntPtr /* HIMG */ img, int plane, out int rotation);

 /// <summary>
 /// All three outputs are ref IntPtr, and the wrapper zeroes them before the call. A pixel's
 /// address is base + y*yInc + x*xInc: for x=10, y=2, xInc=1 and yInc=640 that is base+1290.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "GetLinearAccess")]
 public static extern bool GetLinearAccess(IntPtr /* HIMG */ img, int plane, ref IntPtr pBaseAddress, ref IntPtr xInc, ref IntPtr yInc);

 /// <summary>
 /// The handle comes back through out and is wrapped in TIMEWATCH by the caller. It must later be
 /// passed to TWDestroy.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "TWCreate")]
 public static extern bool TWCreate(out IntPtr timeWatchHandle);

 [DllImport(UTILITIESLIB, EntryPoint = "TWCreateEx")]
 public static extern bool TWCreateEx(out IntPtr timeWatchHandle);

 [DllImport(UTILITIESLIB, EntryPoint = "TWDestroy")]
 public static extern bool TWDestroy(IntPtr /* TIMEWATCH */ timeWatchHandle);

 [DllImport(UTILITIESLIB, EntryPoint = "TWGetAccuracyLevel")]
 public static extern bool TWGetAccuracyLevel(IntPtr /* TIMEWATCH */ timeWatchHandle, out int val);

 [DllImport(UTILITIESLIB, EntryPoint = "TWStartStopWatch")]
 public static extern bool TWStartStopWatch(IntPtr /* TIMEWATCH */ timeWatchHandle, short index);

 /// <summary>
 /// The index picks one of the stop watches held by the handle. currentTime is in the unit last set
 /// through TWSetUnit.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "TWReadStopWatch")]
 public static extern bool TWReadStopWatch(IntPtr /* TIMEWATCH */ timeWatchHandle, short index, out double currentTime);

 [DllImport(UTILITIESLIB, EntryPoint = "TWGetUnit")]
 public static extern bool TWGetUnit(IntPtr /* TIMEWATCH */ timeWatchHandle, out int val);

 [DllImport(UTILITIESLIB, EntryPoint = "TWSetUnit")]
 public static extern bool TWSetUnit(IntPtr /* TIMEWATCH */ timeWatchHandle, int newVal);

 /// <summary>
 /// ANSI marshalling with ThrowOnUnmappableChar. The StringBuilder capacity and lMaxLen both come
 /// from the same maxLen, which bounds what the native side may write.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "GetCVBVersion", ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
 public static extern bool GetCVBVersion([MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrVersion, IntPtr lMaxLen);

 [DllImport(UTILITIESLIB, EntryPoint = "GetCVBVersionEx", ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
 public static extern bool GetCVBVersionEx([MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrVersion, IntPtr lMaxLen, out int OSInstalledFor, out int OSCurrent);

 /// <summary>
 /// The W entry point with CharSet.Unicode lets directory paths keep characters that an ANSI code
 /// page cannot represent.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "GetCVBDirectoryW", CharSet = CharSet.Unicode)]
 public static extern bool GetCVBDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrDirectory, IntPtr lMaxLen);

 [DllImport(UTILITIESLIB, EntryPoint = "GetCVBDataDirectoryW", CharSet = CharSet.Unicode)]
 public static extern bool GetCVBDataDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrDirectory, IntPtr lMaxLen);

 [DllImport(UTILITIESLIB, EntryPoint = "TranslateFileNameW", CharSet = CharSet.Unicode)]
 public static extern bool TranslateFileName(string inputString, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder translatedString, IntPtr lMaxLen);

 /// <summary>
 /// The input string is converted to ANSI. With ThrowOnUnmappableChar, a character outside the
 /// current code page raises an exception instead of being replaced.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "SetCVBDirectory", ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
 public static extern bool SetCVBDirectory(string directory);

 [DllImport(UTILITIESLIB, EntryPoint = "GetLicenseFile", ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
 public static extern bool GetLicenseFile([MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrLicenseFile, IntPtr lMaxLen);

 [DllImport(UTILITIESLIB, EntryPoint = "SetLicenseFile", ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
 public static extern bool SetLicenseFile(string licenseFile);

 [DllImport(UTILITIESLIB, EntryPoint = "GetDefaultImageFile", ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
 public static extern bool GetDefaultImageFile([MarshalAs(UnmanagedType.LPStr)] StringBuilder DefaultFile, IntPtr lMaxLen);

 [DllImport(UTILITIESLIB, EntryPoint = "SetDefaultImageFile", ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
 public static extern bool SetDefaultImageFile(string defaultFile);

 [DllImport(UTILITIESLIB, EntryPoint = "GetDefaultTimeout")]
 public static extern bool GetDefaultTimeout(out int val);

 [DllImport(UTILITIESLIB, EntryPoint = "SetDefaultTimeout")]
 public static extern bool SetDefaultTimeout(int val);

 /// <summary>
 /// A bool marshals by default as a 4-byte Win32 BOOL, both for the out value and for the return.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "GetGlobalAsyncACQEnabled")]
 public static extern bool GetGlobalAsyncACQEnabled(out bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "SetGlobalAsyncACQEnabled")]
 public static extern bool SetGlobalAsyncACQEnabled(bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "GetSnapOnLoadDriver")]
 public static extern bool GetSnapOnLoadDriver(out bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "SetSnapOnLoadDriver")]
 public static extern bool SetSnapOnLoadDriver(bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "GetGlobalPingPongEnabled")]
 public static extern bool GetGlobalPingPongEnabled(out bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "SetGlobalPingPongEnabled")]
 public static extern bool SetGlobalPingPongEnabled(bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "GetGlobalDirectDrawEnabled")]
 public static extern bool GetGlobalDirectDrawEnabled(out bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "SetGlobalDirectDrawEnabled")]
 public static extern bool SetGlobalDirectDrawEnabled(bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "GetLoadDefaultImageFile")]
 public static extern bool GetLoadDefaultImageFile(out bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "SetLoadDefaultImageFile")]
 public static extern bool SetLoadDefaultImageFile(bool val);

 [DllImport(UTILITIESLIB, EntryPoint = "GetFileVersionW", CharSet = CharSet.Unicode)]
 public static extern bool GetFileVersion(string lpstrFilename, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrVersion, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrCompany, IntPtr lMaxLen);

 /// <summary>
 /// Returns an int status rather than a bool. The opened key handle is written to phkResult.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "OpenCommonVisionBloxKeyW", CharSet = CharSet.Unicode)]
 public static extern int OpenCommonVisionBloxKey(string subKey, int samDesired, out IntPtr/* HANDLE */ phkResult);

 [DllImport(UTILITIESLIB, EntryPoint = "ShowPropertyFrameW", CharSet = CharSet.Unicode)]
 public static extern bool ShowPropertyFrame(IntPtr hwndParent, IntPtr/* IUnknown */ unk, [MarshalAs(UnmanagedType.LPWStr)] string txt);

 [DllImport(UTILITIESLIB, EntryPoint = "ProcessQueue")]
 public static extern void ProcessQueue(IntPtr hWnd);

 [DllImport(UTILITIESLIB, EntryPoint = "GetApplicationDirectoryW", CharSet = CharSet.Unicode)]
 public static extern bool GetApplicationDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrDirectory, IntPtr lMaxLen);

 /// <summary>
 /// The wrapper casts this int to TDirectDraw_Status, where 0 is DDP_NOPROBLEM.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "CanCVBDirectDraw")]
 public static extern int CanCVBDirectDraw(IntPtr hWnd);

 /// <summary>
 /// Unlike its bool-returning neighbours, this returns an int that the wrapper passes through
 /// unchanged, while isPre8 carries the actual answer.
 /// </summary>
 [DllImport(UTILITIESLIB, EntryPoint = "IsPre8MTSW", CharSet = CharSet.Unicode)]
 public static extern int IsPre8MTS(string fileName, out bool isPre8);
}

}
