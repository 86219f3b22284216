namespace Cvb
{

using System;
using System.Text;
using System.Runtime.InteropServices;
using Evtetix.Cvb;

/// <summary>
/// Utilities API
/// </summary>
public static class Utilities
{

 /// <summary>
 /// Retrieves the internaly used XVPAT of an image plane and returns the pointer, the x-increment and the y-increment.
 /// </summary>
 /// <remarks>
 /// This functions retrieves the internaly used XVPAT of an image plane and returns the pointer,
 /// the x-increment and the y-increment. XVPAT is the mechanism to address PXP (pixelpointer)
 /// data from an x,y coordinate.<br/>
 /// In C/C++, the function GetLinearAccess() was defined like this:<br/>
 /// CVVIRTUALIMAGE GetLinearAccess(const void* img, int plane, void** pBaseAddress,
 /// CVVIRTUALIMAGE* xInc, CVVIRTUALIMAGE* yInc);<br/>
 /// For a, int x, y addresing then, the position [pos = pBaseAddress + y*yInc + x*xInc]
 /// is the pxp pointer. CogCall can not compute this position for you. The returned pointer in
 /// CogCall only equals the base address of the memory (top left). You need to compute the exact
 /// position in the picture accounting for a special value memory format and the coordinate values
 /// themselves.<br/>
 /// This function can be used to access the memory of source and destination images used within a
 /// operator call. This is a very speed critical technique. So use it carefully when dealing with
 /// image memory manually. The image address is volatile and may change after operator calls, therefore
 /// GetLinearAccess() must be used before each memory access.
 /// </remarks>
 /// <param name="img">the handle of the image</param>
 /// <param name="plane">index of a planar image (0 for packed images)</param>
 /// <param name="pBaseAddress">a pointer to the memory base address</param>
 /// <param name="xInc">the x-increment to the next pixel on the right (in bytes)</param>
 /// <param name="yInc">the y-increment to the next line below (in bytes)</param>
 /// <returns>true if the function x-increment and the y-increment are valid (image was valid)</returns>
 public static bool GetLinearAccess(Image.IMG img, int plane,
 out IntPtr pBaseAddress,
 out int xInc, out int yInc)
 {
  IntPtr lxInc, lyInc, lpBaseAddress;
  bool rt;
  //
  lxInc = IntPtr.Zero; lyInc = IntPtr.Zero; lpBaseAddress = IntPtr.Zero;
  // The native call writes pointer-sized values. Starting all three at zero means a failed call
  // that leaves them alone gives zero increments and a null base, not stale data. Check rt before
  // using any of them.
  rt = UtilitiesLib.GetLinearAccess(img, plane, ref lpBaseAddress, ref lxInc, ref lyInc);
  // Check before narrowing: widths above int.MaxValue throw OverflowException rather than being
  // cut off silently. The outputs stay unassigned when it throws. Negative increments, such as the
  // one a bottom-left origin gives for yInc, pass this check and keep their sign.
  if (lxInc.ToInt64() > int.MaxValue || lyInc.ToInt64() > int.MaxValue)
   throw new OverflowException();
  // Byte address of pixel (x, y) is pBaseAddress + y*yInc + x*xInc. For example, with xInc = 1,
  // yInc = 640, x = 10 and y = 2, the pixel sits 2*640 + 10 = 1290 bytes past the base.
  xInc = (int) lxInc;
  yInc = (int) lyInc;
  pBaseAddress = lpBaseAddress;
  //
  return rt;
 }

 /// <summary>
 /// Retrieves the internaly used XVPAT of an image plane and returns the pointer, the x-increment and the y-increment.
 /// </summary>
 /// <remarks>
 /// This functions retrieves the internaly used XVPAT of an image plane and returns the pointer,
 /// the x-increment and the y-increment. XVPAT is the mechanism to address PXP (pixelpointer)
 /// data from an x,y coordinate.<br/>
 /// In C/C++, the function GetLinearAccess() was defined like this:<br/>
 /// CVVIRTUALIMAGE GetLinearAccess(const void* img, int plane, void** pBaseAddress,
 /// CVVIRTUALIMAGE* xInc, CVVIRTUALIMAGE* yInc);<br/>
 /// For a, int x, y addresing then, the position [pos = pBaseAddress + y*yInc + x*xInc]
 /// is the pxp pointer. CogCall can not compute this position for you. The returned pointer in
 /// CogCall only equals the base address of the memory (top left). You need to compute the exact
 /// position in the picture accounting for a special value memory format and the coordinate values
 /// themselves.<br/>
 /// This function can be used to access the memory of source and destination images used within a
 /// operator call. This is a very speed critical technique. So use it carefully when dealing with
 /// image memory manually. The image address is volatile and may change after operator calls, therefore
 /// GetLinearAccess() must be used before each memory access.
 /// </remarks>
 /// <param name="img">the handle of the image</param>
 /// <param name="plane">index of a planar image (0 for packed images)</param>
 /// <param name="pBaseAddress">a pointer to the memory base address</param>
 /// <param name="xInc">the x-increment to the next pixel on the right (in bytes)</param>
 /// <param name="yInc">the y-increment to the next line below (in bytes)</param>
 /// <returns>true if the function x-increment and the y-increment are valid (image was valid)</returns>
 public static bool GetLinearAccess(Image.IMG img, int plane,
 out IntPtr pBaseAddress,
 out long xInc, out long yInc)
 {
  IntPtr lxInc, lyInc, lpBaseAddress;
  bool rt;
  //
  lxInc = IntPtr.Zero; lyInc = IntPtr.Zero; lpBaseAddress = IntPtr.Zero;
  // Same native call as the int overload. Because long holds any pointer-sized value, no overflow
  // check is needed here.
  rt = UtilitiesLib.GetLinearAccess(img, plane, ref lpBaseAddress, ref lxInc, ref lyInc);
  // The explicit IntPtr-to-long conversion keeps the sign, so a negative line increment stays
  // negative.
  xInc = (long) lxInc;
  yInc = (long) lyInc;
  pBaseAddress = lpBaseAddress;
  //
  return rt;
 }

 /// <summary>
 /// Xvpat analyzing result
 /// </summary>
 public enum TXVPAT
 {
  /// <summary>No image or image not allocated</summary>
  XVPAT_NO_IMAGE = -1,
  /// <summary>Invalid plane number</summary>
  XVPAT_INVALID_PLANE = -2,
  /// <summary>Indeterminate memory organization</summary>
  XVPAT_CONFUSE = 0,
  /// <summary>Linear memory organization with packed data type</summary>
  XVPAT_LINEAR_WITH_DATATYPE = 1,
  /// <summary>Fix XVPAT for camera images</summary>
  XVPAT_FIX_INCREMENT = 2
 }

 /// <summary>
 /// Analyse the used xvpat and return a increment. This increment has the same meaning as the second return value of GetLinearAccess().
 /// </summary>
 /// <remarks>
 /// Funktion AnalyseXVPAT(), analyse the xvpat and if possible, return this as a increment.
 /// This increment has the same meaning as the second return value of GetLinearAccess().
 /// If it return back any errors, then the increment value are meanless.<br/>
 /// In addition, there is also two another values:<br/>
 /// XVPAT_NO_IMAGE	 If the required image is indeterminate address, this value will be returned.
 ///                  This maybe happens if you try to get xvpat value of a output image yet which
 ///                  has not executing/operating the cycles of this tool of this specifed image.
 /// XVPAT_INVALID_PLANE Value could not be determined for this plane.                 
 /// </remarks>
 /// <param name="img">the handle of the image</param>
 /// <param name="plane">index of a planar image (0 for packed images)</param>
 /// <param name="increment">the increment to the next pixel on the right (in bytes)</param>
 /// <returns>analyse result</returns>
 public static TXVPAT AnalyseXVPAT(Image.IMG img, int plane, out int increment)
 {
  IntPtr lincrement;
  TXVPAT rt;

  lincrement = IntPtr.Zero;
  // The native int result is cast straight to TXVPAT. A code that no enum member names comes
  // through as a bare number and does not raise an error.
  rt = (TXVPAT) UtilitiesLib.AnalyseXVPAT(img, plane, ref lincrement);
  // The increment means something only when rt is positive. Even so, it is checked for overflow
  // before the result is looked at. A large junk value on an error result therefore still throws.
  if (lincrement.ToInt64() > int.MaxValue)
   throw new OverflowException();
  increment = (int) lincrement;

  return rt;
 }

 /// <summary>
 /// Analyse the used xvpat and return a increment. This increment has the same meaning as the second return value of GetLinearAccess().
 /// </summary>
 /// <remarks>
 /// Funktion AnalyseXVPAT(), analyse the xvpat and if possible, return this as a increment.
 /// This increment has the same meaning as the second return value of GetLinearAccess().
 /// If it return back any errors, then the increment value are meanless.<br/>
 /// In addition, there is also two another values:<br/>
 /// XVPAT_NO_IMAGE	 If the required image is indeterminate address, this value will be returned.
 ///                  This maybe happens if you try to get xvpat value of a output image yet which
 ///                  has not executing/operating the cycles of this tool of this specifed image.
 /// XVPAT_INVALID_PLANE Value could not be determined for this plane.
 /// </remarks>
 /// <param name="img">the handle of the image</param>
 /// <param name="plane">index of a planar image (0 for packed images)</param>
 /// <param name="increment">the increment to the next pixel on the right (in bytes)</param>
 /// <returns>analyse result</returns>
 public static TXVPAT AnalyseXVPAT(Image.IMG img, int plane, out long increment)
 {
  IntPtr lincrement;
  TXVPAT rt;

  lincrement = IntPtr.Zero;
  // There is no overflow check on this path. The increment is returned whatever rt is, so callers
  // must test rt first.
  rt = (TXVPAT) UtilitiesLib.AnalyseXVPAT(img, plane, ref lincrement);
  increment = (long) lincrement;

  return rt;
 }

 /// <summary>
 /// Xvpat analyzing result
 /// </summary>
 public enum TYVPAT
 {
  /// <summary>No image or image not allocated</summary>
  YVPAT_NO_IMAGE = -1,
  /// <summary>Invalid plane number</summary>
  YVPAT_INVALID_PLANE = -2,
  /// <summary>Indeterminate memory organization</summary>
  YVPAT_CONFUSE = 0,
  /// <summary>Linear memory organization with packed data type and same width</summary>
  YVPAT_LINEAR_WITH_DATATYPE_AND_WIDTH = 1,
  /// <summary>Fix YVPAT for camera images</summary>
  YVPAT_FIX_INCREMENT = 2,
  /// <summary>Image with a bottom-left origin. Such images are flipped around the horizontal axis (vertical reflection) compared to the top-left origin layout, thus the increment is negative.</summary>
  YVPAT_REVERSE = 3
 }

 /// <summary>
 /// Analyse the used yvpat and return a increment. This increment has the same meaning as the third return value of GetLinearAccess().
 /// </summary>
 /// <remarks>
 /// Funktion AnalyseYVPAT(), analyse the yvpat and if possible, return this as a increment.
 /// This increment has the same meaning as the third return value of GetLinearAccess().
 /// If it return back any errors, then the increment value are meanless.<br/>
 /// In addition, there are also similar two values definated in Tenum_YVPAT.<br/>
 /// YVPAT_NO_IMAGE    If the required image is indeterminate address, this value will be returned.
 ///                   This maybe happens if you try to get YVPAT value of a output image yet which
 ///                   has not executing/operating the cycles of this tool of this specifed image.
 /// YVPAT_INVALID_PLANE Value could not be determined for this plane.
 /// </remarks>
 /// <param name="img">the handle of the image</param>
 /// <param name="plane">index of a planar image (0 for packed images)</param>
 /// <param name="increment">the increment to the next pixel on the right (in bytes)</param>
 /// <returns>analyse result</returns>
 public static TYVPAT AnalyseYVPAT(Image.IMG img, int plane, out int increment)
 {
  IntPtr lincrement;
  TYVPAT rt;

  lincrement = IntPtr.Zero;
  // The cast to TYVPAT keeps unknown native codes as plain numbers. YVPAT_REVERSE (3) means the
  // returned increment is negative.
  rt = (TYVPAT) UtilitiesLib.AnalyseYVPAT(img, plane, ref lincrement);
  // Only the upper bound is checked. A negative line increment, as returned for YVPAT_REVERSE, is
  // passed through as a negative int.
  if (lincrement.ToInt64() > int.MaxValue)
   throw new OverflowException();
  increment = (int) lincrement;

  return rt;
 }

 /// <summary>
 /// Analyse the used yvpat and return a increment. This increment has the same meaning as the third return value of GetLinearAccess().
 /// </summary>
 /// <remarks>
 /// Funktion AnalyseYVPAT(), analyse the yvpat and if possible, return this as a increment.
 /// This increment has the same meaning as the third return value of GetLinearAccess().
 /// If it return back any errors, then the increment value are meanless.<br/>
 /// In addition, there are also similar two values definated in Tenum_YVPAT.<br/>
 /// YVPAT_NO_IMAGE    If the required image is indeterminate address, this value will be returned.
 ///                   This maybe happens if you try to get YVPAT value of a output image yet which
 ///                   has not executing/operating the cycles of this tool of this specifed image.
 /// YVPAT_INVALID_PLANE Value could not be determined for this plane.
 /// </remarks>
 /// <param name="img">the handle of the image</param>
 /// <param name="plane">index of a planar image (0 for packed images)</param>
 /// <param name="increment">the increment to the next pixel on the right (in bytes)</param>
 /// <returns>analyse result</returns>
 public static TYVPAT AnalyseYVPAT(Image.IMG img, int plane, out long increment)
 {
  IntPtr lincrement;
  TYVPAT rt;

  lincrement = IntPtr.Zero;
  // This is the long variant, so pointer-sized increments of either sign fit without a check.
  rt = (TYVPAT) UtilitiesLib.AnalyseYVPAT(img, plane, ref lincrement);
  increment = (long) lincrement;

  return rt;
 }

 /// <summary>
 /// time watch handle
 /// </summary>
 public struct TIMEWATCH
 {
  /// <summary>
  /// Raw native handle. The struct neither owns nor frees it: TWDestroy must be called explicitly.
  /// Copies of the struct all refer to the same native object, so after destroy every copy is
  /// stale.
  /// </summary>
  private IntPtr handle_;
  /// <summary>
  /// Constructor from IntPtr
  /// </summary>
  /// <param name="i">an IntPtr</param>
  internal TIMEWATCH(IntPtr i) { handle_= i; }
  /// <summary>
  /// implicit conversion from IntPtr
  /// </summary>
  /// <param name="i">an IntPtr</param>
  public static implicit operator TIMEWATCH(IntPtr i) { return new TIMEWATCH(i); }
  /// <summary>
  /// implicit conversion to IntPtr
  /// </summary>
  /// <param name="obj">the TIMEWATCH</param>
  public static implicit operator IntPtr(TIMEWATCH obj) { return obj.handle_; }
  /// <summary>
  /// Returns the underlying IntPtr object handle.
  /// </summary>
  /// <returns>An IntPtr object handle</returns>
  public IntPtr ToIntPtr()
  {
   return handle_;
  }
 };

 /// <summary>
 /// Create an new stop watch object.
 /// </summary>
 /// <param name="timeWatchHandle">Returned handle of this new timewatch object</param>
 /// <returns>TRUE: Timewatch object has been successfully created, FALSE: Failed</returns>
 public static bool TWCreate(out TIMEWATCH timeWatchHandle)
 {
  IntPtr handle;
  bool rt;

  handle = IntPtr.Zero;
  // On failure the native side may leave the handle at zero. The TIMEWATCH is built either way, so
  // callers must check rt before using the handle.
  rt = UtilitiesLib.TWCreate(out handle);
  timeWatchHandle = new TIMEWATCH(handle);

  return rt;
 }

 /// <summary>
 /// Destroy the existing stop watch object.
 /// </summary>
 /// <param name="timeWatchHandle">Handle of timewatch object that is to be destroyed.</param>
 /// <returns>TRUE: Timewatch object has been successfully destroyed, FALSE: Failed</returns>
 public static bool TWDestroy(TIMEWATCH timeWatchHandle)
 {
  // After this returns true, the handle and every copy of it must not be passed to any TW call
  // again.
  return UtilitiesLib.TWDestroy(timeWatchHandle);
 }

 /// <summary>
 /// Accuracy level
 /// </summary>
 public enum TTWACCURACY_LEVEL
 {
  /// <summary>Unknown level</summary>
  TW_ACCURACYLEVELUNKNOWN = 0,
  /// <summary>Normal level (all Win32 PCs)</summary>
  TW_ACCURACYLEVELNORMAL = 1,
  /// <summary>High level (Pentium or later using HW counter)</summary>
  TW_ACCURACYLEVELHIGH = 2
 }

 /// <summary>
 /// Return back accuracy level of current timewatch object.
 /// </summary>
 /// <remarks>
 /// This function gets the accuracy level of the timer object created by using
 /// TWCreate() or TWCreateEx().
 /// </remarks>
 /// <param name="timeWatchHandle">Handle of timewatch object</param>
 /// <param name="val">Current level of timewatch object: 	TW_ACCURACYLEVELUNKNOWN, TW_ACCURACYLEVELNORMAL, TW_ACCURACYLEVELHIGH</param>
 /// <returns>TRUE: Current timewatch accuracy level has been successfully returned, FALSE: failed</returns>
 public static bool TWGetAccuracyLevel(TIMEWATCH timeWatchHandle, out TTWACCURACY_LEVEL val)
 {
  int lval;
  bool rt;

  lval = 0;
  rt = UtilitiesLib.TWGetAccuracyLevel(timeWatchHandle, out lval);
  // The native level is cast without range checking. A value outside 0 to 2 stays a bare number in
  // the enum.
  val = (TTWACCURACY_LEVEL) lval;

  return rt;
 }

 /// <summary>
 /// Start or stop internal stop watch. This will also reset when starting.MAX 32 stop watches are available per time watch object.
 /// </summary>
 /// <returns>TRUE: stop watch has been successfully started or stopped, FALSE: Failed</returns>
 public static bool TWStartStopWatch(TIMEWATCH timeWatchHandle, short index)
 {
  // The index selects one of the per-object stop watches; the summary above states the maximum of
  // 32. The same call starts or stops the watch depending on its current state. Starting also
  // resets it.
  return UtilitiesLib.TWStartStopWatch(timeWatchHandle, index);
 }

 /// <summary>
 /// Returns back the elapsed time of the internal stop watch.
 /// </summary>
 /// <returns>TRUE: stop watch has been successfully readed, FALSE: Failed</returns>
 public static bool TWReadStopWatch(TIMEWATCH timeWatchHandle, short index, out double currentTime)
 {
  // The elapsed time is given in the unit currently set on the object, which TWGetUnit reports.
  return UtilitiesLib.TWReadStopWatch(timeWatchHandle, index, out currentTime);
 }

 /// <summary>
 /// Time unit
 /// </summary>
 public enum TTWUNIT
 {
  /// <summary>Set time unit micoseconds</summary>
  TW_MICROSECONDS = 0,
  /// <summary>Set time unit milliseconds</summary>
  TW_MILLISECONDS = 1,
  /// <summary>Set time unit seconds</summary>
  TW_SECONDS = 2
 }

 /// <summary>
 /// Return back current unit of specifed timewatch object.
 /// </summary>
 /// <remarks>
 /// This function gets the timing unit of the timer object created by using
 /// TWCreate() or TWCreateEx().
 /// The default setting for the computation of the operator runtimes is micro seconds.
 /// </remarks>
 /// <param name="timeWatchHandle">Handle of timewatch object</param>
 /// <param name="val">TW_MICROSECONDS, TW_MILLISECONDS, TW_SECONDS</param>
 /// <returns>TRUE: Current unit has been sucessfully returned, FALSE: Failed</returns>
 public static bool TWGetUnit(TIMEWATCH timeWatchHandle, out TTWUNIT val)
 {
  int lval;
  bool rt;

  lval = 0;
  rt = UtilitiesLib.TWGetUnit(timeWatchHandle, out lval);
  // The unit read back governs how TWReadStopWatch values are scaled. Changing it with TWSetUnit
  // affects later reads on the same handle.
  val = (TTWUNIT) lval;

  return rt;
 }

 /// <summary>
 /// Set new unit of current timewatch object.
 /// </summary>
 /// <returns>TRUE: New unit has been sucessfully set, FALSE: Failed</returns>
 public static bool TWSetUnit(TIMEWATCH timeWatchHandle, TTWUNIT newVal)
 {
  // The enum is passed as its underlying int, so the native side sees 0, 1 or 2 for microseconds,
  // milliseconds or seconds.
  return UtilitiesLib.TWSetUnit(timeWatchHandle, (int)newVal);
 }

 /// <summary>
 /// Get the current commonVisionBlox version
 /// </summary>
 /// <remarks>
 /// This function gets its version. The version is returned as string in the form "MM.mm.bb.nn",
 /// where MM is the major version, mm the minor version, bb the build number and nn an additional 
 /// number used in case of an internal patch.
 /// </remarks>
 /// <param name="version">the CVB version</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <returns>TRUE: CVB version has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetCVBVersion(out string version, int maxLen)
 {
  StringBuilder sbfr;
  bool rt;

  // maxLen becomes the builder's capacity and is also given to native code as the buffer limit.
  // The two must agree, or native code may write past the managed buffer. A version string longer
  // than maxLen comes back cut short or the call fails.
  sbfr = new StringBuilder(maxLen);
  // The length goes as IntPtr so its width matches a pointer-sized native length on both 32- and
  // 64-bit processes.
  rt = UtilitiesLib.GetCVBVersion(sbfr, (IntPtr)maxLen);
  // The string is read back even on failure. In that case it may be empty.
  version = sbfr.ToString();

  return rt;
 }

 /// <summary>
 /// Operating system commonVisionBlox .dll compiled for.
 /// </summary>
 public enum CVB_OS_INFO
 {
  /// <summary>No OS information available (should not happen)</summary>
  OSI_NONE    = -1,
  /// <summary>Win32</summary>
  OSI_WIN32 = 0,
  /// <summary>Windows-on-Windows 64-bit (32-bit app on 64-bit Windows)</summary>
  OSI_WOW64 = 1,
  /// <summary>Windows 64-bit x64</summary>
  OSI_X64 = 2
 }

 /// <summary>
 /// Get the current commonVisionBlox version including OS information
 /// </summary>
 /// <remarks>
 /// This function gets the current commonVisionBlox version and - starting with version 9.2 - the OS it was compiled for.
 /// </remarks>
 /// <param name="version">the CVB version</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <param name="OSInstalledFor">Operating system commonVisionBlox .dll compiled for</param>
 /// <param name="OSCurrent">Current operating system</param>
 /// <returns>TRUE: CVB version has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetCVBVersionEx(out string version, int maxLen, out CVB_OS_INFO OSInstalledFor, out CVB_OS_INFO OSCurrent)
 {
  int lOSInstalledFor, lOSCurrent;
  StringBuilder sbfr;
  bool rt;

  // Both OS fields start at -1 (OSI_NONE). If native code does not write them, callers see "no
  // information" rather than OSI_WIN32, which is 0.
  lOSInstalledFor = -1;
  lOSCurrent = -1;
  // As with GetCVBVersion, the capacity and the limit passed to native code are the same maxLen.
  sbfr = new StringBuilder(maxLen);
  rt = UtilitiesLib.GetCVBVersionEx(sbfr, (IntPtr)maxLen, out lOSInstalledFor, out lOSCurrent);
  version = sbfr.ToString();
  OSInstalledFor = (CVB_OS_INFO) lOSInstalledFor;
  OSCurrent = (CVB_OS_INFO) lOSCurrent;

  return rt;
 }

 /// <summary>
 /// Get the directory where the commonVisionBlox files are installed. (Not applicable anymore)
 /// </summary>
 /// <remarks>
 /// This function retrieves the path where the executable running is located.
 /// </remarks>
 /// <param name="directory">Directory of commonVisionBlox driver DLL</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <returns>TRUE: Directory name has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetCVBDirectory(out string directory, int maxLen)
 {
  StringBuilder sbfr;
  bool rt;

  // The W entry point is used, so maxLen counts UTF-16 characters, not bytes.
  sbfr = new StringBuilder(maxLen);
  // The native call bounds its write by maxLen; the builder's capacity is the same number.
  rt = UtilitiesLib.GetCVBDirectory(sbfr, (IntPtr)maxLen);
  directory = sbfr.ToString();

  return rt;
 }

 /// <summary>
 /// Get the data directory of where the commonVisionBlox files are installed.
 /// </summary>
 /// <remarks>
 /// This function can be used to receive the common data folder of the commonVisionBlox installation.
 /// </remarks>
 /// <param name="directory">Directory of commonVisionBlox programm files</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <returns>TRUE: Data directory name has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetCVBDataDirectory(out string directory, int maxLen)
 {
  StringBuilder sbfr;
  bool rt;

  // Same buffer rule as GetCVBDirectory: capacity and native limit are the same character count.
  sbfr = new StringBuilder(maxLen);
  rt = UtilitiesLib.GetCVBDataDirectory(sbfr, (IntPtr)maxLen);
  directory = sbfr.ToString();

  return rt;
 }

 /// <summary>
 /// Translates placeholders and known commonVisionBlox directory names in a string.
 /// </summary>
 /// <remarks>
 /// This function changes the given inputString replacing known commonVisionBlox related placeholders
 /// and directory names with symbolic Dos names (e.g. ACTUAL_DIR, CVB_ROOT_DIR, CVB_GENICAM_CACHE_DIR). 
 /// This way a placeholder can be used to address special commonVisionBlox directories for e.g. the local
 /// GenICam(TM) cache or the current application directory e.g. through file dialogues.<br/>
 /// A list of all existing placeholders and an explanation on how to use this functionally in
 /// configuration files can be found in the commonVisionBlox documentation.
 /// </remarks>
 /// <param name="inputString">The address containing the name of the file to be translated (this variable then changes to hold the translated address/file name).</param>
 /// <param name="translatedString">Points to a string for the translated file path.</param>
 /// <param name="maxLen">The length of the buffer holding the file name.</param>
 /// <returns>TRUE: Name has been sucessfully translated, FALSE: Failed</returns>
 public static bool TranslateFileName(string inputString, out string translatedString, int maxLen)
 {
  StringBuilder sbfr;
  bool rt;

  // The output buffer has to be large enough for the translated path. Expanding placeholders can
  // make it longer than inputString. maxLen therefore needs to allow for the expansion, not just
  // the input length.
  sbfr = new StringBuilder(maxLen);
  // inputString is marshalled in through the Unicode entry point. Only the StringBuilder receives
  // the result; the managed input string is not changed.
  rt = UtilitiesLib.TranslateFileName(inputString, sbfr, (IntPtr)maxLen);
  translatedString = sbfr.ToString();

  return rt;
 }

 /// <summary>
 /// Set the directory where the commonVisionBlox files are installed. After performing this call, GetToolList() will return all loaded tools of this directory and the DOS placeholders (e.g. CVB_ROOT_DIR) are changed to this directory as well. Therefore, this call should be made before any other call of the API. (Not applicable anymore)
 /// </summary>
 /// <remarks>
 /// This function sets the path where the commonVisionBlox runtime files are installed.
 /// The path is expected to be valid and contain the necessary sub dirs.
 /// </remarks>
 /// <param name="directory">commonVisionBlox root directory</param>
 /// <returns>TRUE: Directory name has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool SetCVBDirectory(string directory)
 {
  // This is an ANSI entry point with ThrowOnUnmappableChar. A directory name that has characters
  // outside the current ANSI code page raises an exception at marshalling, before native code
  // runs.
  return UtilitiesLib.SetCVBDirectory(directory);
 }

 /// <summary>
 /// Get the full qualified file name of the license file. (Not applicable anymore)
 /// </summary>
 /// <remarks>
 /// This function retrieves the full qualified file name of the license file.
 /// </remarks>
 /// <param name="licenseFile">the license file including the complete path</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <returns>TRUE: Complete license file with path has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetLicenseFile(out string licenseFile, int maxLen)
 {
  StringBuilder sbfr;
  bool rt;

  // The ANSI buffer is limited by maxLen as well.
  sbfr = new StringBuilder(maxLen);
  rt = UtilitiesLib.GetLicenseFile(sbfr, (IntPtr)maxLen);
  licenseFile = sbfr.ToString();

  return rt;
 }

 /// <summary>
 /// Set the file name of the license file. (Not applicable anymore)
 /// </summary>
 /// <remarks>
 /// This function sets the file name (including the required path) of the license file.
 /// </remarks>
 /// <param name="licenseFile">full qualified license file name</param>
 /// <returns>TRUE: Complete license file with path has been sucessfully set, FALSE: Failed</returns>
 public static bool SetLicenseFile(string licenseFile)
 {
  // Same ANSI marshalling rule as SetCVBDirectory: unmappable characters throw instead of being
  // replaced.
  return UtilitiesLib.SetLicenseFile(licenseFile);
 }

 /// <summary>
 /// Get the file name of the default image file. (Not applicable anymore)
 /// </summary>
 /// <remarks>
 /// The file name which is default image file used to create empty image instances in driver startup
 /// or after driver being initialized.<br/>
 /// If the driver can not find a defined image file name, it will try to find an default image <i>modell_defect.cvi</i> which is
 /// located in common files folder. If the required image file could not be found in whole systenm, an default
 /// monochrome image with size of 640 x 480 will be created.
 /// </remarks>
 /// <param name="defaultFile">the default file name which is default image file used to create empty image instances in driver startup</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <returns>TRUE: Default image file has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetDefaultImageFile(out string defaultFile, int maxLen)
 {
  StringBuilder sbfr;
  bool rt;

  sbfr = new StringBuilder(maxLen);
  // The ANSI entry point means non-ANSI characters in the stored name cannot come back intact.
  rt = UtilitiesLib.GetDefaultImageFile(sbfr, (IntPtr)maxLen);
  defaultFile = sbfr.ToString();

  return rt;
 }

 /// <summary>
 /// Set the file name of the default image file.
 /// </summary>
 /// <remarks>
 /// This function sets a full qualified file name used as default image file for creating image instances in driver startup or
 /// after driver has been initialized.
 /// </remarks>
 /// <param name="defaultFile">the default file name which is default image file used to create empty image instances in driver startup</param>
 /// <returns>TRUE: or FALSE: Failed</returns>
 public static bool SetDefaultImageFile(string defaultFile)
 {
  // This is an ANSI entry point, so a path with unmappable characters throws before the call is
  // made.
  return UtilitiesLib.SetDefaultImageFile(defaultFile);
 }

 /// <summary>
 /// Get the global default timeout value in milliseconds.
 /// </summary>
 /// <param name="val">Default timeout value</param>
 /// <returns>TRUE: Global default timeout value has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetDefaultTimeout(out int val)
 {
  // The timeout value is in milliseconds. It is global, so it affects every user of the native
  // library in the process.
  return UtilitiesLib.GetDefaultTimeout(out val);
 }

 /// <summary>
 /// Set the global default timeout value in milliseconds.
 /// </summary>
 /// <param name="val">Default timeout value</param>
 /// <returns>TRUE: Global default timeout value has been sucessfully set, FALSE: Failed</returns>
 public static bool SetDefaultTimeout(int val)
 {
  return UtilitiesLib.SetDefaultTimeout(val);
 }

 /// <summary>
 /// Get the global asynchronous acquisition.
 /// </summary>
 /// <remarks>
 /// Asynchronous acquisition is enabled by default. This method retrieves the current setting.
 /// </remarks>
 /// <param name="val">global Global ACQ flag</param>
 /// <returns>TRUE: global Global ACQ flag has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetGlobalAsyncACQEnabled(out bool val)
 {
  // The bool is marshalled with default P/Invoke rules, which means a 4-byte Win32 BOOL.
  return UtilitiesLib.GetGlobalAsyncACQEnabled(out val);
 }

 /// <summary>
 /// Set the global asynchronous acquisition.
 /// </summary>
 /// <remarks>
 /// Asynchronous acquisition is enabled by default. Only if Synchronous acquisition is needed or required,
 /// this function is has to be set FALSE. All calls caused by this driver will sent to the queue
 /// synchronously and the queue will be allocated synchronously, so that a queued materials will like
 /// call LocalInput() and always has its valid pointer to specifed materials in a queue.<br/>
 /// See AllocObject() for details.
 /// </remarks>
 /// <param name="val">global Global ACQ flag</param>
 /// <returns>TRUE: global Global ACQ flag has been sucessfully set, FALSE: Failed</returns>
 public static bool SetGlobalAsyncACQEnabled(bool val)
 {
  // This is a process-wide switch. Setting it changes acquisition for every driver object, not
  // just the caller's.
  return UtilitiesLib.SetGlobalAsyncACQEnabled(val);
 }

 /// <summary>
 /// Get the setting of the Snap On Load global setting.
 /// </summary>
 /// <param name="val">the Snap On Load flag</param>
 /// <returns>TRUE: Snap On Load flag has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetSnapOnLoadDriver(out bool val)
 {
  return UtilitiesLib.GetSnapOnLoadDriver(out val);
 }

 /// <summary>
 /// Set the Snap On Load global setting.
 /// </summary>
 /// <remarks>
 /// Global value for SnapObject. Could be true or false.
 /// </remarks>
 /// <param name="val">the Snap On Load flag</param>
 /// <returns>TRUE: Snap On Load flag has been sucessfully set, FALSE: Failed</returns>
 public static bool SetSnapOnLoadDriver(bool val)
 {
  // This global flag applies to SnapObject for all drivers.
  return UtilitiesLib.SetSnapOnLoadDriver(val);
 }

 /// <summary>
 /// Get the current setting for PingPong.
 /// </summary>
 /// <param name="val">the PingPong flag</param>
 /// <returns>TRUE: PingPong flag has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetGlobalPingPongEnabled(out bool val)
 {
  return UtilitiesLib.GetGlobalPingPongEnabled(out val);
 }

 /// <summary>
 /// Enable or disable PingPong. The user can control PingPong enabled or not with this switch.
 /// </summary>
 /// <remarks>
 /// This flag is not being applied to every operator. Please see the operator specifications.
 /// </remarks>
 /// <param name="val">the PingPong flag</param>
 /// <returns> TRUE: PingPong flag has been sucessfully set, FALSE: Failed</returns>
 public static bool SetGlobalPingPongEnabled(bool val)
 {
  // This is a global flag. Some operators ignore it, as the remarks above say.
  return UtilitiesLib.SetGlobalPingPongEnabled(val);
 }

 /// <summary>
 /// Get the current setting for direct drawing.
 /// </summary>
 /// <remarks>
 /// ICVUDisplayDDOvrExD() will always checked the setting for DirectDraw. If this setting
 /// enabled, it will automatically select the DirectDraw method for overlay drawing.
 /// </remarks>
 /// <param name="val">the direct drawing flag</param>
 /// <returns>TRUE: direct drawing flag has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetGlobalDirectDrawEnabled(out bool val)
 {
  return UtilitiesLib.GetGlobalDirectDrawEnabled(out val);
 }

 /// <summary>
 /// Enable or disable direct drawing. The user can controle DirectDraw enabled or not with this flag.
 /// </summary>
 /// <remarks>
 /// ICVUDisplayDDOvrExD() will always checked the setting for DirectDraw. If this setting
 /// enabled, it will automatically select the DirectDraw method for overlay drawing.
 /// </remarks>
 /// <param name="val">the direct drawing flag</param>
 /// <returns>TRUE: direct drawing flag has been sucessfully set, FALSE: Failed</returns>
 public static bool SetGlobalDirectDrawEnabled(bool val)
 {
  // This global flag is read by overlay display calls at the time they draw.
  return UtilitiesLib.SetGlobalDirectDrawEnabled(val);
 }

 /// <summary>
 /// Query whether the default image file is to be loaded.
 /// </summary>
 /// <remarks>
 /// Set the flags to TRUE if you want the driver to create the default images with the size and
 /// format specified in the file. The driver must be restarted to activate this request.
 /// </remarks>
 /// <param name="val">load Load default file flag</param>
 /// <returns>TRUE: Query whether the default image file is to be loaded has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetLoadDefaultImageFile(out bool val)
 {
  return UtilitiesLib.GetLoadDefaultImageFile(out val);
 }

 /// <summary>
 /// Set whether the default image file is to be loaded.
 /// </summary>
 /// <remarks>
 /// Set the flags to TRUE if you want the driver to create the default images with the size and
 /// format specified in the file. The driver must be restarted to activate this request.
 /// </remarks>
 /// <param name="val">load Load default file flag</param>
 /// <returns>TRUE: Query whether the default image file is to be loaded has been sucessfully set, FALSE: Failed</returns>
 public static bool SetLoadDefaultImageFile(bool val)
 {
  // The flag takes effect only after the driver restarts.
  return UtilitiesLib.SetLoadDefaultImageFile(val);
 }

 /// <summary>
 /// Retrieves the tools used (to support old file format).
 /// </summary>
 [Obsolete("This method is not implemented any more.", false)]
 public static IntPtr ReadToolListFromReg()
 {
  // Obsolete stub. It always returns a null list handle without calling native code.
  return IntPtr.Zero;
 }

 /// <summary>
 /// Retrieves the tools used (to support old file format).
 /// </summary>
 /// <param name="filename">name</param>
 /// <returns>Handle of the tool list</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static IntPtr ReadToolListFromFile(String filename)
 {
  // It always returns a null handle. filename is ignored.
  return IntPtr.Zero;
 }

 /// <summary>
 /// Save tools used (to support old file format).
 /// </summary>
 /// <param name="toolList">Handle of the tool list</param>
 /// <param name="filename">name</param>
 /// <returns>TRUE: all tools information has been written succesfully, FALSE: information could not be write</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static bool WriteToolListToFile(IntPtr toolList, String filename)
 {
  // It always reports failure, and nothing is written.
  return false;
 }

 /// <summary>
 /// Save tools used (to support old file format).
 /// </summary>
 /// <param name="toolList">Handle of the tool list</param>
 /// <returns>TRUE: all tools information has been written succesfully, FALSE: information could not be write</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static bool WriteToolListToReg(IntPtr toolList)
 {
  // It always reports failure.
  return false;
 }

 /// <summary>
 /// Returns list length (to support old file format). The return value 0 if toolList is NULL.
 /// </summary>
 /// <param name="toolList">Handle of the tool list</param>
 /// <returns>Number of all tools</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static int GetToolListLength(IntPtr toolList)
 {
  // It always returns 0, which matches the count documented for a null list.
  return 0;
 }

 /// <summary>
 /// Returns a tool name from a list of tools returned by GetToolList() (to support old file format and return only zero string).
 /// </summary>
 /// <param name="toolList">Handle of the tool list</param>
 /// <param name="dwIndex">Index number</param>
 /// <param name="name">tool name</param>
 /// <param name="version">full qualified version</param>
 /// <param name="magicNumber">tool's magic number</param>
 /// <returns>TRUE: all information has been succesfully returned, FALSE: information is not available</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static bool GetToolInfo(IntPtr toolList, int dwIndex,
  out string name,
  out string version,
  out string magicNumber)
 {
  // The outputs are set to empty strings, not null, so callers can use them without a null check.
  // The method still returns false.
  name = string.Empty;
  version = string.Empty;
  magicNumber = string.Empty;
  return false;
 }

 /// <summary>
 /// Returns a tool name from a list of tools returned by GetToolList() (to support old file format and return only zero string).
 /// </summary>
 /// <param name="toolList">Handle of the tool list</param>
 /// <param name="dwIndex">Index number</param>
 /// <param name="name">tool name</param>
 /// <param name="version">full qualified version</param>
 /// <param name="magicNumber">tool's magic number</param>
 /// <param name="IsFoundation">TRUE: tool is foundation (commonVisionBlox based assembly), FALSE: tool is no foundation (based on a CVC32 component)</param>
 /// <returns>TRUE: all information has been succesfully returned, FALSE: information is not available</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static bool GetToolInfoEx(IntPtr toolList, int dwIndex,
  out string name,
  out string version,
  out string magicNumber,
  out bool IsFoundation)
 {
  // Every output is set to a defined value, with false for IsFoundation, before the failure result
  // is returned.
  name = string.Empty;
  version = string.Empty;
  magicNumber = string.Empty;
  IsFoundation = false;
  return false;
 }

 /// <summary>
 /// Sets Magic Number for a specific Tool (to support old file format).
 /// </summary>
 /// <param name="toolList">Handle of the tool list</param>
 /// <param name="dwIndex">Index number</param>
 /// <param name="magicNumber">tool's magic number</param>
 /// <returns>TRUE: magic number has been successfully set, FALSE: failed</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static bool SetToolMagicNumber(IntPtr toolList, int dwIndex,
  string magicNumber)
 {
  // The arguments are ignored and the method always returns false.
  return false;
 }

 /// <summary>
 /// Deletes Magic Number for a specific Tool (to support old file format).
 /// </summary>
 /// <param name="toolList">Handle of the tool list</param>
 /// <returns>TRUE: all resources has been successfully deleted, FALSE: failed</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static bool DeleteToolList(IntPtr toolList)
 {
  // Nothing is freed and the method always returns false. Any handle passed in here did not come
  // from native code, because the read calls return only null handles.
  return false;
 }

 /// <summary>
 /// Appends list toolList2 to list toolList1 (to support old file format).
 /// </summary>
 /// <param name="toolList1">Handle of the tool list to wich the contents are appended.</param>
 /// <param name="toolList2">Handle of the tool list whose contents are appended.</param>
 /// <returns>TRUE: the items could be appended to list, FALSE: failed</returns>
 [Obsolete("This method is not implemented any more.", false)]
 public static bool AppendToolList(IntPtr toolList1, IntPtr toolList2)
 {
  // Neither list is changed; the method always returns false.
  return false;
 }

 /// <summary>
 /// Process Queue
 /// </summary>
 /// <remarks>
 /// This function puts the calling thread into a wait condition where it processes the queue.
 /// Under Windows 9x the exact thread which created the driver object has to call this function.
 /// Only one object can be associated with each window.
 /// </remarks>
 /// <param name="hWnd">Window handle. Only one object can be associated with each window.</param>
 public static void ProcessQueue(IntPtr hWnd)
 {
  // This call blocks the calling thread while it processes the queue. It must not be called on a
  // thread that has to keep responding.
  UtilitiesLib.ProcessQueue(hWnd);
 }

 /// <summary>
 /// Get the version and company information of a module or driver. (Not applicable anymore)
 /// </summary>
 /// <remarks>
 /// Examines the resource data of a given module or driver.
 /// </remarks>
 /// <param name="filename">the file name of a module file or driver</param>
 /// <param name="version">the version string contained in the resource data</param>
 /// <param name="company">the company information contained in the resource data</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <returns>TRUE: resource data has been sucessfully examined, FALSE: resource data could not be examined</returns>
 public static bool GetFileVersion(string filename,
  out string version,
  out string company,
  int maxLen)
 {
  StringBuilder sbfrVersion, sbfrCompany;
  bool rt;

  // Both buffers share one maxLen, and the single length passed to native code bounds each of
  // them. Each one therefore needs room for its own string.
  sbfrVersion = new StringBuilder(maxLen);
  sbfrCompany = new StringBuilder(maxLen);
  rt = UtilitiesLib.GetFileVersion(filename,
   sbfrVersion, sbfrCompany,
   (IntPtr)maxLen);
   // Both strings are read back whatever the result. On failure they may be empty.
   version = sbfrVersion.ToString();
  company = sbfrCompany.ToString();
  return rt;
 }

 /// <summary>
 /// Get the application directory.
 /// </summary>
 /// <remarks>
 /// This function can be used to receive the data folder of the current application line.
 /// </remarks>
 /// <param name="directory">Directory of current application's file</param>
 /// <param name="maxLen">the maximum length of the string to be copied</param>
 /// <returns>TRUE: Data directory name has been sucessfully retrieved, FALSE: Failed</returns>
 public static bool GetApplicationDirectory(out string directory, int maxLen)
 {
  StringBuilder sbfr;
  bool rt;

  sbfr = new StringBuilder(maxLen);
  // The Unicode entry point is used, so maxLen is a character count.
  rt = UtilitiesLib.GetApplicationDirectory(sbfr, (IntPtr)maxLen);
  directory = sbfr.ToString();

  return rt;
 }

 /// <summary>
 /// Can we CVB Direct Draw?
 /// </summary>
 public enum TDirectDraw_Status
 {
  /// <summary>Everything allright</summary>
  DDP_NOPROBLEM = 0,
  /// <summary>DirectDraw problem is unknown</summary>
  DDP_UNKNOWN = 1,
  /// <summary>DirectX not installed</summary>
  DDP_NOTINSTALLED = 2,
  /// <summary>DirectX version may not be the correct one</summary>
  DDP_WRONGVERSION = 3,
  DDP_INVALIDRES = 4,
  /// <summary>DirectX installed but no offscreenmemory available</summary>
  DDP_NOOFFSCREENMEM = 5,
  /// <summary>DirectX could interfere with another initialization</summary>
  DDP_INIT = 6
 }

 /// <summary>
 /// Detect if the system supports CVB Direct Draw.
 /// </summary>
 /// <remarks>
 /// Function detect if the system supports the CVB Direct Draw functions. If the support for certain
 /// features for direct drawing is limited, the corresponding function returns the appropriate return code.
 /// CVB errors may occur in the range from 6 to 24.
 /// </remarks>
 /// <returns>TDirectDraw_Status</returns>
 public static TDirectDraw_Status CanCVBDirectDraw(IntPtr hWnd)
 {
  // The native int is cast to TDirectDraw_Status. Codes outside the enum, which the remarks give
  // as 6 to 24, come through as bare numbers; 6 also equals DDP_INIT.
  return (TDirectDraw_Status) UtilitiesLib.CanCVBDirectDraw(hWnd);
 }

  /// <summary>
  /// Check if an MTS file was saved by a CVB version prior to 8.0.
  /// </summary>
  /// <param name="fileName">file name</param>
  /// <param name="isPre8">TRUE if this file was saved by a commonVisionBlox version earlier than 8.0</param>
  /// <returns>TRUE: no error occurred, else FALSE if an error occurred, see GetFileStatus</returns>
  public static int IsPre8MTS(string fileName, out bool isPre8)
  {
    // The result is an int status, not a bool. isPre8 is meaningful only when the call succeeds.
    return UtilitiesLib.IsPre8MTS(fileName, out isPre8);
  }
}

}
