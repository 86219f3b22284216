/*
 * Declares the entry points of one native driver library for platform invoke, so that other code
 * can call it with raw handles. The declarations are grouped by capability. In most groups a
 * bool-returning Can… function on an image handle comes first, and the rest of the group takes
 * that same handle. Apart from the Can… probes, every function returns an Int32 status and passes
 * its results back through out or ref parameters. Several entry points have two overloads: one
 * takes a raw IntPtr buffer, and the other takes a StringBuilder with a ref size argument.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Cvb.Driver;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Helper class containing the native driver library functions
    /// </summary>
    [SuppressUnmanagedCodeSecurityAttribute()]
    static class DriverLib
    {

        /// <summary>
        /// Every DllImport in the class names this constant, so it alone picks the library. The
        /// runtime maps it to a platform file name, for example by adding .dll on Windows. It loads
        /// the library on the first call into any of these methods, and that call throws
        /// DllNotFoundException if the library cannot be found.
        /// </summary>
        public const string DRIVERLIB = "CVCDriver";

        /*
         * General Driver Interface
         */

        [DllImport(DRIVERLIB, EntryPoint = "DODiscoverW", CharSet = CharSet.Unicode)]
        public static extern Int32 DODiscover([MarshalAs(UnmanagedType.LPWStr)]string seed, Int64 flags, Int64 reserved, out IntPtr list, IntPtr timeout);

        /// <summary>
        /// In this raw-buffer overload the caller supplies the memory for infoBuffer. infoSize is
        /// out, so a capacity cannot be passed in; the size only comes back. Index and size are
        /// IntPtr, so they follow the pointer width of the process.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "DOEntryGetInfoW", CharSet = CharSet.Unicode)]
        public static extern Int32 DOEntryGetInfo(IntPtr list, IntPtr index, Int32 infoCommand, IntPtr infoBuffer, out IntPtr infoSize);
        /// <summary>
        /// This overload calls the same entry point. infoBuffer is marshaled as UTF-16, and
        /// infoSize is ref, so a capacity goes in and a size comes back. The native buffer is sized
        /// from the StringBuilder's Capacity, so that capacity should cover the value passed in
        /// infoSize.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "DOEntryGetInfoW", CharSet = CharSet.Unicode)]
        public static extern Int32 DOEntryGetInfo(IntPtr list, IntPtr index, Int32 infoCommand, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder infoBuffer, ref IntPtr infoSize);

        /// <summary>
        /// Counts the entries of a list handle from DODiscover. DOEntryGetInfo, DOSetParameter and
        /// DOSetFeature address entries of that same list by index.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 DOGetNumEntries(IntPtr list, out IntPtr numEntries);

        /// <summary>
        /// Both strings are marshaled as UTF-16 to the W entry point. list and index select the
        /// discovered entry.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "DOSetParameterW", CharSet = CharSet.Unicode)]
        public static extern Int32 DOSetParameter(IntPtr list, IntPtr index, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// Uses the same list-and-index addressing as DOSetParameter, with an extra nodeMapID
        /// string before the name and value.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "DOSetFeatureW", CharSet = CharSet.Unicode)]
        public static extern Int32 DOSetFeature(IntPtr list, IntPtr index, [MarshalAs(UnmanagedType.LPWStr)] string nodeMapID, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value);

        /*
         * Device management
         */

        [DllImport(DRIVERLIB, EntryPoint = "LoadDeviceObjectW", CharSet = CharSet.Unicode)]
        public static extern Int32 LoadDeviceObject([MarshalAs(UnmanagedType.LPWStr)]string accessToken, out IntPtr device);

        /*
         * Base stuff
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanGrabber(IntPtr image);
        [DllImport(DRIVERLIB)]
        public static extern Int32 Grab(IntPtr image);
        [DllImport(DRIVERLIB)]
        public static extern Int32 Snap(IntPtr image);
        /// <summary>
        /// The timeout is a UInt32, so a negative value cannot be passed.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 SetTimeout(IntPtr image, UInt32 timeout);
        [DllImport(DRIVERLIB)]
        public static extern Int32 ShowDialog(IntPtr image);
        /// <summary>
        /// Returns three pointer-sized values through ppA, ppB and ppC. The declaration gives them
        /// no type, so the caller has to know what each one refers to.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetModule(IntPtr image, out IntPtr ppA, out IntPtr ppB, out IntPtr ppC);
        /// <summary>
        /// A Guid has the same 16-byte layout on the native side, so it marshals without conversion
        /// and can go straight to FindDriverName.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetDriverID(IntPtr image, out Guid guid);
        /// <summary>
        /// No length argument is passed, so native code only sees a buffer sized from the
        /// StringBuilder's Capacity, which must be large enough before the call. Because of [Out],
        /// text is copied back into the builder only after the call, and LPStr makes it ANSI.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 FindDriverName(Guid guid, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer);

        /*
         * ICameraSelect
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanCameraSelect(IntPtr image);
        /// <summary>
        /// Takes a port and imgToWait. CS2SetCamPort takes the same pair and also returns a new
        /// image handle, which this version does not.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 SetCamPort(IntPtr image, Int32 port, Int32 imgToWait);
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetNumPorts(IntPtr image, out Int32 numPorts);
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetCamPort( IntPtr image, out Int32 port);

        /*
         * ITriggerMode
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanTrigger(IntPtr img);
        /// <summary>
        /// Written with int where the rest of the class uses Int32; both are the same 32-bit type.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern int SetTriggerMode(IntPtr img, int triggerMode);

        /*
         * IPingPong
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanPingPong(IntPtr img);
        [DllImport(DRIVERLIB)]
        public static extern Int32 StartPingPong(IntPtr img);
        [DllImport(DRIVERLIB)]
        public static extern Int32 UpdatePingPong(IntPtr img);
        [DllImport(DRIVERLIB)]
        public static extern Int32 WaitPingPong(IntPtr img, UInt32 timeOut);
        [DllImport(DRIVERLIB)]
        public static extern Int32 NextImage(IntPtr img, UInt32 timeOut);

        /*
         * IBoardSelect 
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanBoardSelect(IntPtr img);
        [DllImport(DRIVERLIB)]
        public static extern Int32 SetBoard(IntPtr img, Int32 board);
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetBoard(IntPtr img, out Int32 board);

        /*
         * ILineScan
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanLineScan(IntPtr img);
        /// <summary>
        /// Each LSGet…Range function returns a minimum and a maximum through two out parameters.
        /// Those limits belong to the matching LSSet… value.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetLineRateRange(IntPtr img, out Int32 min, out Int32 max);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetLineRate(IntPtr img, out Int32 lineRate);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetLineRate(IntPtr img, Int32 lineRate);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetExposureTimeRange(IntPtr img, out Int32 min, out Int32 max);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetExposureTime(IntPtr img, out Int32 exposureTime);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetExposureTime(IntPtr img, Int32 exposureTime);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetExSyncPol(IntPtr img, out Int32 polarity);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetExSyncPol(IntPtr img, Int32 polarity);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetPrinPol(IntPtr img, out Int32 polarity);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetPrinPol(IntPtr img, Int32 pol);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetImageWidthRange(IntPtr img, out Int32 min, out Int32 max);
        /// <summary>
        /// Unlike the other getters in this group, this one returns a start and a width.
        /// LSSetImageWidth takes the same pair in the same order.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetImageWidth(IntPtr img, out Int32 start, out Int32 width);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetImageWidth(IntPtr img, Int32 start, Int32 width);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetBlocksPerFrameRange(IntPtr img, out Int32 min, out Int32 max);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetBlocksPerFrame(IntPtr img, out Int32 numBlocks);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetBlocksPerFrame(IntPtr img, Int32 numBlocks);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetImageHeight(IntPtr img, out Int32 lines);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetImageHeight(IntPtr img, Int32 lines);

        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetLineTriggerMode(IntPtr img, out Int32 mode);

        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetLineTriggerMode(IntPtr img, Int32 mode);

        /// <summary>
        /// For the call, the three delegates are turned into native function pointers, and the
        /// marshaler keeps the delegates alive only until the call returns. If native code invokes
        /// them later, the caller must keep these delegate instances referenced. Otherwise the
        /// garbage collector may collect them while native code still holds the pointers.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSnap(IntPtr img, ILineScan.LSBLOCKCALLBACK blockCallback, ILineScan.LSIMAGECALLBACK imageCallback, ILineScan.LSERRORCALLBACK errorCallback, IntPtr pPrivate);
        /// <summary>
        /// The same delegate-lifetime rule as for LSSnap applies here.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGrab(IntPtr img, ILineScan.LSBLOCKCALLBACK blockCallback, ILineScan.LSIMAGECALLBACK imageCallback, ILineScan.LSERRORCALLBACK errorCallback, IntPtr pPrivate);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSFreeze(IntPtr img);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSStatus(IntPtr img, out Int32 status);

        /*
         * IBasicDIO
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanBasicDIO(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetNumInputs(IntPtr img, out Int32 num);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetNumOutputs(IntPtr img, out Int32 num);

        /// <summary>
        /// Reads one input bit as an Int32, while BDIOGetInDword reads a UInt32 for the given num.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetInBit(IntPtr img, Int32 num, out Int32 bit);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetInDword(IntPtr img, Int32 num, out UInt32 val);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetOutBit(IntPtr img, Int32 num, out Int32 bit);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetOutDword(IntPtr img, Int32 num, out UInt32 val);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOSetOutBit(IntPtr img, Int32 num, Int32 val);

        /// <summary>
        /// Takes a UInt32 mask next to the value. Both are unsigned, so a pattern such as
        /// 0x80000000 passes unchanged.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOSetOutDword(IntPtr img, Int32 num, UInt32 val, UInt32 mask);

        /* 
         * IGrab2  
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanGrab2(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 G2Grab(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 G2Wait(IntPtr img);

        /// <summary>
        /// By default a bool parameter is marshaled as a 4-byte Win32 BOOL. The same holds for the
        /// Can… results and for the out bool of RBIsLocked and NOIsCookieValid, so the native side
        /// must use that width.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 G2Freeze(IntPtr img, bool kill);

        /// <summary>
        /// The request code chooses what is asked for, and the answer always comes back as a
        /// double. RBGetRingBufferInfo follows the same pattern.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 G2GetGrabStatus(IntPtr img, Int32 request, out double requestAnswer);

        /*
         * IRingBuffer
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanRingBuffer(IntPtr img);

        /// <summary>
        /// num is ref, so it carries a value in and a value out. imgNew returns an image handle, as
        /// IRImageSize, BS2SetBoard and CS2SetCamPort also do.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RBNumBuffer(IntPtr img, Int32 action, ref Int32 num, out IntPtr imgNew);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBUnlock(IntPtr img, Int32 bufferIndex);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBLockMode(IntPtr img, Int32 lockModeCmd, ref Int32 mode);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBIsLocked(IntPtr img, Int32 bufferIndex, out bool isLocked);

        /// <summary>
        /// Returns a separate image handle for one buffer index. RBBufferSeq maps a sequence index
        /// to such a buffer index.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RBGetBufferImage(IntPtr img, Int32 bufferIndex, out IntPtr newImg);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBBufferSeq(IntPtr img, Int32 sequenceIndex, out Int32 bufferIndex);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBGetRingBufferInfo(IntPtr img, Int32 bufferIndex, Int32 requestedInformation, out double info);

        /*
         * IPropertyChange 
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanPropertyChange(IntPtr img);

        /// <summary>
        /// Native code may invoke the delegate after this call returns, so the caller must keep it
        /// referenced until PCUnRegisterCallBack. The marshaler does not keep it alive beyond this
        /// call. pPrivate is passed as an opaque pointer-sized value.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 PCRegisterCallBack(IntPtr img, IPropertyChange.CVBDRIVER_PROPERTYCHANGE_CB driverCallback, IntPtr pPrivate);

        /// <summary>
        /// Pass the same delegate instance that was registered. One instance always marshals to the
        /// same function pointer, but a new delegate for the same method gets a different one.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 PCUnRegisterCallBack(IntPtr img, IPropertyChange.CVBDRIVER_PROPERTYCHANGE_CB driverCallback);

        /*
         * IImageRect 
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanImageRect(IntPtr img);

        /// <summary>
        /// width and height are ref, so values travel both in and out. imgNew returns a separate
        /// image handle.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 IRImageSize(IntPtr img, Int32 action, ref Int32 width, ref Int32 height, out IntPtr imgNew);

        [DllImport(DRIVERLIB)]
        public static extern Int32 IRImageOffset(IntPtr img, Int32 action, ref Int32 xOffset, ref Int32 yOffset);

        /*
         * ISoftwareTrigger
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanSoftwareTrigger(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 STTrigger(IntPtr img, Int32 triggerID);

        /*
         * IDeviceControl 
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanDeviceControl(IntPtr img);
        /// <summary>
        /// With CharSet.Ansi and ThrowOnUnmappableChar, inStr is converted to ANSI, and a character
        /// that cannot be mapped raises an exception instead of being replaced. The StringBuilder's
        /// capacity should cover the value passed in outStrSize.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 DCStrCommand(IntPtr img, Int32 cmd, string inStr, IntPtr inStrSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr, ref IntPtr outStrSize);
        /// <summary>
        /// This overload uses the same entry point with a caller-supplied raw pointer. The output
        /// size comes back only through out.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 DCStrCommand(IntPtr img, Int32 cmd, string inStr, IntPtr inStrSize, IntPtr str, out IntPtr outStrSize);
        /// <summary>
        /// Both buffers are owned by the caller and sized with pointer-sized values. outBufSize is
        /// ref, so it goes in and comes back.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 DCBinaryCommand(IntPtr img, Int32 cmd, IntPtr inBuf, IntPtr inBufSize, IntPtr outBuf, ref IntPtr outBufSize);

        /*
         * IBoardSelect2
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanBoardSelect2(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BS2GetNumBoards(IntPtr img, out Int32 numBoards);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BS2GetBoard(IntPtr img, out Int32 curBoard);

        /// <summary>
        /// Changing the board returns a new image handle through imgNew.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BS2SetBoard(IntPtr img, Int32 newBoard, out IntPtr imgNew);

        /*
         * ICameraSelect2
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanCameraSelect2(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 CS2GetNumPorts(IntPtr img, out Int32 numPorts);

        [DllImport(DRIVERLIB)]
        public static extern Int32 CS2GetCamPort(IntPtr img, out Int32 curPort);

        /// <summary>
        /// Like CS2SetCamPort's counterpart in ICameraSelect, it takes port and imgToWait, but it
        /// also hands back a new image handle.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 CS2SetCamPort(IntPtr img, Int32 port, Int32 imgToWait, out IntPtr imgNew);

        /*
         * INodeMapHandle
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanNodeMapHandle(IntPtr img);

        /// <summary>
        /// Returns a node map handle for the image through out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMHGetNodeMap(IntPtr img, out IntPtr nodeMap);

        /*
         * INodeMapHandle2
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanNodeMapHandle2(IntPtr img);

        /// <summary>
        /// The count is pointer-sized, and NMH2GetID takes an index of the same type.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetNum(IntPtr img, out IntPtr numNodeMaps);

        /// <summary>
        /// In the raw-buffer form the ID size comes back only through out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetID(IntPtr img, IntPtr index, IntPtr buffer, out IntPtr bufferSize);
        /// <summary>
        /// In the ANSI StringBuilder form bufferSize goes in as a capacity and comes back. The
        /// builder's capacity should cover it.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 NMH2GetID(IntPtr img, IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr bufferSize);

        /// <summary>
        /// No CharSet is given, so the DllImport default of ANSI applies to id. Without
        /// ThrowOnUnmappableChar, characters that cannot be mapped are replaced rather than raising
        /// an exception. The same holds for id in the raw overload below.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetNodeMap(IntPtr img, string id, out IntPtr nodeMap);

        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetDescription(IntPtr img, string id, IntPtr buffer, out IntPtr bufferSize);
        /// <summary>
        /// Here CharSet.Ansi with ThrowOnUnmappableChar also covers id, so unmappable characters in
        /// it throw, unlike the raw overload.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 NMH2GetDescription(IntPtr img, string id, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr bufferSize);

        /*
         * IRegisterPort
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanRegPort(IntPtr img);

        /// <summary>
        /// The address is 64-bit and the register value is an unsigned 32-bit value.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RPReadReg(IntPtr img, Int64 Address, out UInt32 Value);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RPWriteReg(IntPtr img, Int64 Address, UInt32 Value);

        /// <summary>
        /// The caller supplies TargetBuffer and must keep it valid for the whole call, with at
        /// least lBufferSize of room. RPWriteMem uses SourceBuffer the same way.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RPReadMem(IntPtr img, Int64 Address, IntPtr TargetBuffer, IntPtr lBufferSize);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RPWriteMem(IntPtr img, Int64 Address, IntPtr SourceBuffer, IntPtr lBufferSize);

        /*
         * IRegisterPortInfo
         */

        [DllImport(DRIVERLIB)]
        public static extern Int32 RPGetInfoAsFloat(IntPtr img, Int32 infoCommand, out double Info);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RPGetInfoAsInteger(IntPtr img, Int32 infoCommand, out Int64 Info);

        /// <summary>
        /// ANSI StringBuilder form; infoSize goes in as a capacity and comes back.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 RPGetInfoAsString(IntPtr img, Int32 infoCommand, [MarshalAs(UnmanagedType.LPStr)] StringBuilder info, ref IntPtr infoSize);

        /// <summary>
        /// Raw-pointer form of the same entry point; the size comes back only through out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RPGetInfoAsString(IntPtr img, Int32 infoCommand, IntPtr info, out IntPtr infoSize);

        /*
         * INotify
         */

        [DllImport(DRIVERLIB)]
        public static extern bool CanNotify(IntPtr image);

        /// <summary>
        /// The cookie returned here is what NOUnregister and NOIsCookieValid take. The callback
        /// delegate must stay referenced while it is registered.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NORegister(IntPtr image, Int32 eventID, INotify.NONOTIFYCALLBACK callback, IntPtr pPrivate, out IntPtr cookie);

        /// <summary>
        /// Only after this call may the delegate passed to NORegister be released.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NOUnregister(IntPtr image, IntPtr cookie);

        [DllImport(DRIVERLIB)]
        public static extern Int32 NOGetNumSupported(IntPtr image, out IntPtr numEvents);
        /// <summary>
        /// index ranges over the count from NOGetNumSupported. Each description also yields the
        /// eventID that NORegister and NOGetStatus take.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NOGetDescription(IntPtr image, IntPtr index, IntPtr descriptiveName, out IntPtr size, out Int32 eventID);
        /// <summary>
        /// With [Out], descriptiveName is only copied back from native code; size carries the
        /// capacity in and the size out.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 NOGetDescription(IntPtr image, IntPtr index, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder descriptiveName, ref IntPtr size, out Int32 eventID);

        [DllImport(DRIVERLIB)]
        public static extern Int32 NOGetStatus(IntPtr image, Int32 eventID, Int32 StatusCmd, out Int64 info);

        /// <summary>
        /// Reports through an out bool whether a cookie from NORegister is still valid for this
        /// image.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NOIsCookieValid(IntPtr image, IntPtr cookie, out bool isValid);
    }
}
