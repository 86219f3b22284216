/*
 * Declares the managed entry points into the native CVCDriver library through platform invoke; the
 * class holds no state beyond the library name, and all of its members are static extern
 * functions. Native objects pass through as opaque IntPtr handles. The main kinds are a discovery
 * list, a device object, per-image handles and stream handles, and each call takes one of them as
 * its first argument. Most functions return an Int32 status code. The Can* probes return a bool
 * marshalled as one byte. Several text functions come in ANSI and UTF-16 pairs, or as a
 * StringBuilder overload beside a raw-pointer overload.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// We use the P invoke feature of the .NET ( aka as dll import )
    /// here instead of the C++ interface file.
    /// A regular C# programmer will find it usually more natural to use P invoke.
    /// The advantage of C++ is the type library which is build behind the scene
    /// by .NET allowing more type-close access to the native functions. We go without
    /// that for the price of losing some typesafety in attribute access.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class DriverLib
    {
        /// <summary>
        /// Every DllImport below resolves its export from this one library name. The runtime's
        /// loader adds the platform file extension, so one change here redirects every binding.
        /// </summary>
        public const string DRIVERLIB = "CVCDriver";

        #region "Classic Cvb.Driver (017) overloads"

        /// <summary>
        /// Binds the managed name DOEntryGetInfo explicitly to the DOEntryGetInfoW export. The
        /// caller supplies a raw unmanaged buffer and receives the size through an out parameter,
        /// and must decode any UTF-16 text from that pointer itself. The overload at 55 keeps the
        /// same managed name, but the compiler picks between them by the StringBuilder versus
        /// IntPtr buffer and by ref versus out size.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "DOEntryGetInfoW", CharSet = CharSet.Unicode)]
        public static extern Int32 DOEntryGetInfo(IntPtr list, IntPtr index, Int32 infoCommand, IntPtr infoBuffer, out IntPtr infoSize);
        /// <summary>
        /// Takes delegate types from global::Cvb.Driver.ILineScan but binds to the same LSSnap
        /// export as the overload at 375. Each delegate is marshalled to a function pointer that
        /// stays valid only while the delegate is reachable from managed code, so the caller must
        /// hold a reference for as long as native code may call back.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSnap(IntPtr img, global::Cvb.Driver.ILineScan.LSBLOCKCALLBACK blockCallback, global::Cvb.Driver.ILineScan.LSIMAGECALLBACK imageCallback, global::Cvb.Driver.ILineScan.LSERRORCALLBACK errorCallback, IntPtr pPrivate);
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGrab(IntPtr img, global::Cvb.Driver.ILineScan.LSBLOCKCALLBACK blockCallback, global::Cvb.Driver.ILineScan.LSIMAGECALLBACK imageCallback, global::Cvb.Driver.ILineScan.LSERRORCALLBACK errorCallback, IntPtr pPrivate);
        /// <summary>
        /// Registers a property-change delegate of the global::Cvb.Driver type. The same lifetime
        /// rule applies: the delegate must stay referenced until it is unregistered.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 PCRegisterCallBack(IntPtr img, global::Cvb.Driver.IPropertyChange.CVBDRIVER_PROPERTYCHANGE_CB driverCallback, IntPtr pPrivate);
        /// <summary>
        /// Pass the same delegate instance that was registered. A new delegate wrapping the same
        /// method marshals to a different function pointer.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 PCUnRegisterCallBack(IntPtr img, global::Cvb.Driver.IPropertyChange.CVBDRIVER_PROPERTYCHANGE_CB driverCallback);
        /// <summary>
        /// Uses the global::Cvb.Driver.INotify delegate type and binds to the same NORegister
        /// export as the overload at 748. The cookie comes back through out as a pointer-sized
        /// value.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NORegister(IntPtr image, Int32 eventID, global::Cvb.Driver.INotify.NONOTIFYCALLBACK callback, IntPtr pPrivate, out IntPtr cookie);

        #endregion
        #region Discover
        /// <summary>
        /// The seed is marshalled as a null-terminated ANSI string, so characters outside the
        /// current code page may be replaced during conversion. The list handle arrives through
        /// out, and the timeout travels as a pointer-sized integer.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi)]
        public static extern Int32 DODiscover(
            string seed,		                // Discover seed
            Int64 flags,                        // Discover flags
            Int64 reserved,                     // Reserved for future use
            out IntPtr list,                    // Allocated list (USE DOFreeList)
            IntPtr timeout                      // Timeout in ms or DO_INFINITE_TIMEOUT (reserved for future use, pass 0)
);
        /// <summary>
        /// Same call as DODiscover, but the seed is marshalled as UTF-16, so no code-page
        /// conversion takes place.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Unicode)]
        public static extern Int32 DODiscoverW(
            string seed,		                // Discover seed
            Int64 flags,                        // Discover flags
            Int64 reserved,                     // Reserved for future use
            out IntPtr list,                    // Allocated list (USE DOFreeList)
            IntPtr timeout                      // Timeout in ms or DO_INFINITE_TIMEOUT (reserved for future use, pass 0)
);

        /// <summary>
        /// The marshaller sizes the buffer from the StringBuilder's capacity and copies the ANSI
        /// text back afterwards. infoSize is passed by reference, so the caller's value goes in and
        /// the native value comes back in the same variable.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi)]
        public static extern Int32 DOEntryGetInfo(
            IntPtr list,
            IntPtr index,
            Int32 infoCommand,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder infoBuffer,
            ref IntPtr infoSize
            );

        /// <summary>
        /// UTF-16 counterpart of the overload at 55, bound by its W name. Size the StringBuilder's
        /// capacity in characters before the call.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Unicode)]
        public static extern Int32 DOEntryGetInfoW(
            IntPtr list,
            IntPtr index,
            Int32 infoCommand,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder infoBuffer,
            ref IntPtr infoSize
            );

        /// <summary>
        /// numEntries is pointer-sized, matching the IntPtr index that the entry functions in this
        /// region take for the same list.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 DOGetNumEntries(
            IntPtr list,
            out IntPtr numEntries
            );

        /// <summary>
        /// Both name and value are converted to ANSI. The index selects which entry of the
        /// discovery list receives the parameter.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi)]
        public static extern Int32 DOSetParameter(
			IntPtr list,
			IntPtr index,			//Index of the list entry to configure.
			string name,		    //Name of the property to configure.
			string value            //The value to be used while configuring.
);
        /// <summary>
        /// UTF-16 version of DOSetParameter, with the same list, index, name and value layout.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Unicode)]
        public static extern Int32 DOSetParameterW(
            IntPtr list,
            IntPtr index,			//Index of the list entry to configure.
            string name,		    //Name of the property to configure.
            string value            //The value to be used while configuring.
);

        /// <summary>
        /// Differs from DOSetParameter by the extra nodeMapID string before the feature name. All
        /// three strings are marshalled as ANSI.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi)]
        public static extern Int32 DOSetFeature(
            IntPtr list,
            IntPtr index,			//Index of the list entry to configure.
            string nodeMapID,
            string name,		    //GenICam feature name
            string value            //The value to be used while configuring.
);
        /// <summary>
        /// UTF-16 version of DOSetFeature. All three strings cross as wide strings.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Unicode)]
        public static extern Int32 DOSetFeatureW(
            IntPtr list,
            IntPtr index,			//Index of the list entry to configure.
            string nodeMapID,
            string name,		    //GenICam feature name
            string value            //The value to be used while configuring.
);
        #endregion
        #region Device Object
        /// <summary>
        /// The access token is converted to ANSI and the device handle arrives through out. The int
        /// return type is the same 32-bit type as Int32 elsewhere in this class.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi)]
        public static extern int LoadDeviceObject(
            string accessToken,
            out IntPtr device
            );
        /// <summary>
        /// Same signature as LoadDeviceObject but marshals the token as UTF-16.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Unicode)]
        public static extern int LoadDeviceObjectW(
            string accessToken,
            out IntPtr device
            );

        /// <summary>
        /// Same shape as LoadDeviceObject: an ANSI token in, a device handle out.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi)]
        public static extern int CVDCreateOrGetDeviceObject(
            string accessToken,
            out IntPtr device
            );
        /// <summary>
        /// UTF-16 form of CVDCreateOrGetDeviceObject.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Unicode)]
        public static extern int CVDCreateOrGetDeviceObjectW(
            string accessToken,
            out IntPtr device
            );
        #endregion

        #region grabber
        /// <summary>
        /// Like every Can* probe here, the return value is marshalled as a single byte, so any
        /// nonzero byte becomes true.
        /// </summary>
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanGrabber(IntPtr image);

        /// <summary>
        /// Takes only the image handle; success or failure is reported solely through the Int32
        /// return.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 Grab(
            IntPtr image
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 Snap(
            IntPtr image
            );

        /// <summary>
        /// The timeout is unsigned, so values above Int32.MaxValue pass through unchanged and
        /// negative values cannot be expressed.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 SetTimeout(
            IntPtr image,
            UInt32 timeout
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 ShowDialog(
            IntPtr image
            );

        /// <summary>
        /// Writes three pointer-sized values through out; ppA, ppB and ppC are used here as they
        /// stand.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetModule(
            IntPtr image,
            out IntPtr ppA,
            out IntPtr ppB,
            out IntPtr ppC
            );

        /// <summary>
        /// The Guid crosses as a 16-byte blittable struct written by the native side.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetDriverID(
            IntPtr image,
            out Guid guid
            );

        /// <summary>
        /// No length is passed, so the StringBuilder's capacity is the only bound on the native
        /// write. Create it with enough room before the call.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 FindDriverName(
            Guid guid,
            [Out, MarshalAs(UnmanagedType.LPStr)]StringBuilder buffer
            );
        #endregion

        #region Camera Selection
        [DllImport(DRIVERLIB)]
        [return:MarshalAs(UnmanagedType.U1)]
        public static extern bool CanCameraSelect(IntPtr image);

        /// <summary>
        /// Port and imgToWait are plain 32-bit integers; this signature does not constrain their
        /// range.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 SetCamPort(
            IntPtr image,
            Int32 port,
            Int32 imgToWait
            );

        /// <summary>
        /// numPorts arrives through out and can be checked against the port passed to SetCamPort.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 GetNumPorts(
            IntPtr image,
            out Int32 numPorts
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 GetCamPort(
            IntPtr image,
            out Int32 port
            );
        #endregion

        #region Triggering
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanTrigger(IntPtr img);

        /// <summary>
        /// The trigger mode is a raw Int32 and no enumeration is declared in this class.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 SetTriggerMode(
            IntPtr img,
            Int32 triggerMode
            );

        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanPingPong(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 StartPingPong(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 UpdatePingPong(IntPtr img);

        /// <summary>
        /// The wait timeout is unsigned 32-bit, as in SetTimeout.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 WaitPingPong(
            IntPtr img,
            UInt32 timeOut
            );

        /// <summary>
        /// NextImage takes the same handle and unsigned timeout shape as WaitPingPong.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NextImage(
            IntPtr img,
            UInt32 timeOut
            );

        #endregion

        #region Board Selection
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanBoardSelect(IntPtr img);

        /// <summary>
        /// The board number is a raw Int32; GetBoard reads back the current value through out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 SetBoard(
            IntPtr img,
            Int32 board
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 GetBoard(
            IntPtr img,
            out Int32 board
            );
        #endregion

        #region Line Scan
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanLineScan(IntPtr img);

        /// <summary>
        /// Each range query writes min and max through out, and the matching getter and setter
        /// below use the same Int32 type.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetLineRateRange(
            IntPtr img,
            out Int32 min,
            out Int32 max
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetLineRate(
            IntPtr img,
            out Int32 lineRate
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetLineRate(
            IntPtr img,
            Int32 lineRate
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetExposureTimeRange(
            IntPtr img,
            out Int32 min,
            out Int32 max
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetExposureTime(
            IntPtr img,
            out Int32 exposureTime
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetExposureTime(
            IntPtr img,
            Int32 exposureTime
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetExSyncPol(
            IntPtr img,
            out Int32 polarity
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetExSyncPol(
            IntPtr img,
            Int32 polarity
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetPrinPol(
            IntPtr img,
            out Int32 polarity
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetPrinPol(
            IntPtr img,
            Int32 pol
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetImageWidthRange(
            IntPtr img,
            out Int32 min,
            out Int32 max
            );
        /// <summary>
        /// The getter returns start and width together, and LSSetImageWidth takes both in the same
        /// order.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetImageWidth(
            IntPtr img,
            out Int32 start,
            out Int32 width
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetImageWidth(
            IntPtr img,
            Int32 start,
            Int32 width
            );

        /// <summary>
        /// Like the other range queries, the bounds arrive through out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetBlocksPerFrameRange(
            IntPtr img,
            out Int32 min,
            out Int32 max
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetBlocksPerFrame(
            IntPtr img,
            out Int32 numBlocks
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetBlocksPerFrame(
            IntPtr img,
            Int32 numBlocks
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetImageHeight(
            IntPtr img,
            out Int32 lines
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetImageHeight(
            IntPtr img,
            Int32 lines
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGetLineTriggerMode(
            IntPtr img,
            out Int32 mode
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSetLineTriggerMode(
            IntPtr img,
            Int32 mode
            );
        /// <summary>
        /// This overload uses this assembly's delegate types. Any delegate passed must stay
        /// referenced until native code can no longer call it, or the marshalled function pointer
        /// may dangle after garbage collection.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSSnap(
            IntPtr img,
            LineScanBlockCallback blockCallback,                 //! = NULL no block callback called
            LineScanImageCallback imageCallback,                 //! = NULL no image callback called
            LineScanErrorCallback errorCallback,                 //! = NULL no error callback called
            IntPtr pPrivate                       		//! Will be passed to the callback as private
            );
        /// <summary>
        /// Same callback rules as LSSnap at 375: the three delegates share pPrivate and must
        /// outlive the acquisition.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSGrab(
            IntPtr img,
            LineScanBlockCallback blockCallback,                 //! = NULL no block callback called
            LineScanImageCallback imageCallback,                 //! = NULL no image callback called
            LineScanErrorCallback errorCallback,                 //! = NULL no error callback called
            IntPtr pPrivate                       		//! Will be passed to the callback as private
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSFreeze(
            IntPtr img
            );

        /// <summary>
        /// The status arrives as a raw Int32 through out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 LSStatus(
            IntPtr img,
            out Int32 status
            );
        #endregion

        #region BASIC DIO
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanBasicDIO(IntPtr img);

        /// <summary>
        /// The input and output counts arrive through out and give the number of bits the bit
        /// functions below address.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetNumInputs(
            IntPtr img,
            out Int32 num
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetNumOutputs(
            IntPtr img,
            out Int32 num
            );

        /// <summary>
        /// The bit value arrives as a full Int32 rather than a bool.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetInBit(
            IntPtr img,
            Int32 num,
            out Int32 bit
            );
        /// <summary>
        /// Dword reads use an unsigned 32-bit out value, so all 32 bits keep their pattern.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetInDword(
            IntPtr img,
            Int32 num,
            out UInt32 val
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetOutBit(
            IntPtr img,
            Int32 num,
            out Int32 bit
            );
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOGetOutDword(
            IntPtr img,
            Int32 num,
            out UInt32 val
            );

        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOSetOutBit(
            IntPtr img,
            Int32 num,
            Int32 val
            );

        /// <summary>
        /// Both val and mask are unsigned 32-bit, so bit 31 can be set without sign issues.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BDIOSetOutDword(
            IntPtr img,
            Int32 num,
            UInt32 val,
            UInt32 mask
            );
        #endregion

        #region Grab2
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanGrab2(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 G2Grab(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 G2Wait(IntPtr img);

        /// <summary>
        /// The kill parameter has no MarshalAs, so it crosses as a 4-byte Win32 BOOL: 1 for true
        /// and 0 for false.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 G2Freeze(IntPtr img, bool kill);

        /// <summary>
        /// The answer comes back as a double whatever the request selects.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 G2GetGrabStatus(IntPtr img, Int32 request, out double requestAnswer);

        #endregion

        #region Streams
        /// <summary>
        /// EntryPoint maps this managed name onto the CVD-prefixed export, as it does for every
        /// stream, engine and device function below. The count is an unsigned pointer-sized value.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamRegisterManagedFlowSetPool")]
        public static extern Int32 StreamRegisterManagedFlowSetPool(IntPtr stream, UIntPtr count);

        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamUnregisterFlowSetPool")]
        public static extern Int32 StreamUnregisterFlowSetPool(IntPtr stream);

        /// <summary>
        /// Both flow-set counts arrive through out as UIntPtr, matching the registration count
        /// type.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamGetFlowSetCount")]
        public static extern Int32 StreamGetFlowSetCount(IntPtr stream, out UIntPtr count);

        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamFlowSetInfoGetFlowSetMinCount")]
        public static extern Int32 StreamFlowSetInfoGetFlowSetMinCount(IntPtr stream, out UIntPtr count);

        #endregion

        #region Acquisition Engine
        /// <summary>
        /// The buffer count is a signed 64-bit value.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamAcquisitionEngineStart")]
        public static extern Int32 StreamAcquisitionEngineStart(IntPtr stream, Int64 bufferCountToAcquire);

        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamAcquisitionEngineStop")]
        public static extern Int32 StreamAcquisitionEngineStop(IntPtr stream, Int64 timeout);

        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamAcquisitionEngineAbort")]
        public static extern Int32 StreamAcquisitionEngineAbort(IntPtr stream);

        /// <summary>
        /// The cancellation token here is a native pointer, not a .NET CancellationToken. Both the
        /// wait status and the composite handle arrive through out.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamAcquisitionEngineWaitForNextComposite")]
        public static extern Int32 StreamAcquisitionEngineWaitForNextComposite(IntPtr stream, Int64 timeout, IntPtr cancellationToken, out Int32 waitStatus, out IntPtr composite);

        [DllImport(DRIVERLIB, EntryPoint = "CVDCanAcquisitionEngine")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanAcquisitionEngine(IntPtr stream);
        #endregion

        #region Stream Control
        /// <summary>
        /// Takes a signed 64-bit frame count, like the acquisition engine start.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamControlStart")]
        public static extern Int32 StreamControlStart(IntPtr stream, Int64 frameCountToAcquire);

        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamControlStop")]
        public static extern Int32 StreamControlStop(IntPtr stream);

        [DllImport(DRIVERLIB, EntryPoint = "CVDStreamControlAbort")]
        public static extern Int32 StreamControlAbort(IntPtr stream);

        [DllImport(DRIVERLIB, EntryPoint = "CVDCanStreamControl")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanStreamControl(IntPtr stream);
        #endregion

        #region Device 2
        /// <summary>
        /// The count is 64-bit, and DeviceGetStreamAt takes a 64-bit index in the same units.
        /// </summary>
        [DllImport(DRIVERLIB, EntryPoint = "CVDDeviceGetStreamCount")]
        public static extern Int32 DeviceGetStreamCount(IntPtr deviceObject, out Int64 count);

        [DllImport(DRIVERLIB, EntryPoint = "CVDDeviceGetStreamAt")]
        public static extern Int32 DeviceGetStreamAt(IntPtr deviceObject, Int64 index, out IntPtr stream);

        [DllImport(DRIVERLIB, EntryPoint = "CVDCanStreamEnum")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanStreamEnum(IntPtr deviceObject);

        #endregion

        #region Ring Buffering
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanRingBuffer(IntPtr img);

        /// <summary>
        /// num is passed by reference, so the native side can both read it and overwrite it. A
        /// handle may come back through imgNew.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RBNumBuffer(IntPtr img, Int32 action, ref Int32 num, out IntPtr imgNew);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBUnlock(IntPtr img, Int32 bufferIndex);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBLockMode(IntPtr img, Int32 lockModeCmd, ref Int32 mode);

        /// <summary>
        /// isLocked has no MarshalAs, so it is read back as a 4-byte BOOL, unlike the one-byte Can*
        /// results.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RBIsLocked(IntPtr img, Int32 bufferIndex, out bool isLocked);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBGetBufferImage(IntPtr img, Int32 bufferIndex, out IntPtr newImg);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RBBufferSeq(IntPtr img, Int32 sequenceIndex, out Int32 bufferIndex);

        /// <summary>
        /// Which information comes back is selected by requestedInformation, and the value always
        /// arrives as a double.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RBGetRingBufferInfo(
            IntPtr img,
            Int32 bufferIndex,
            Int32 requestedInformation,
            out double info);
        #endregion

        #region Property Change
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanPropertyChange(IntPtr img);

        /// <summary>
        /// Local PropertyChangeCallback overload. The delegate must stay referenced until
        /// PCUnRegisterCallBack runs, because native code keeps only the function pointer.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 PCRegisterCallBack(
            IntPtr img,
            PropertyChangeCallback driverCallback,
            IntPtr pPrivate);

        /// <summary>
        /// Pass the very delegate instance used at registration so the native side sees the same
        /// function pointer.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 PCUnRegisterCallBack(
            IntPtr img,
            PropertyChangeCallback driverCallback);
        #endregion

        #region Image Rect
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanImageRect(IntPtr img);

        /// <summary>
        /// Width and height are passed by reference in both directions, and a handle may arrive
        /// through imgNew.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 IRImageSize(IntPtr img, Int32 action, ref Int32 width, ref Int32 height, out IntPtr imgNew);

        /// <summary>
        /// The offsets are passed by reference like the sizes in IRImageSize, but no new handle is
        /// returned.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 IRImageOffset(IntPtr img, Int32 action, ref Int32 xOffset, ref Int32 yOffset);

        #endregion

        #region Software Trigger
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanSoftwareTrigger(IntPtr img);

        /// <summary>
        /// The trigger id is a raw Int32.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 STTrigger(IntPtr img, Int32 triggerID);

        #endregion

        #region Device Control

        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanDeviceControl(IntPtr img);

        /// <summary>
        /// ThrowOnUnmappableChar makes marshalling throw when inStr contains a character the ANSI
        /// code page cannot represent, instead of substituting it. The output buffer size comes
        /// from the StringBuilder's capacity, and outStrSize goes in and comes back by reference.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet=CharSet.Ansi, ThrowOnUnmappableChar=true)]
        public static extern Int32 DCStrCommand(
                IntPtr img, 
                Int32 cmd, 
                String inStr, 
                IntPtr inStrSize, //Using callers buffer
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr, 
                ref IntPtr outStrSize);

        /// <summary>
        /// Raw-pointer overload. The caller passes an unmanaged buffer or IntPtr.Zero as str and
        /// only reads outStrSize back.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 DCStrCommand(
                IntPtr img,
                Int32 cmd,
                String inStr,
                IntPtr inStrSize, //Using callers buffer
                IntPtr str,
                out IntPtr outStrSize);

        /// <summary>
        /// Both buffers are raw unmanaged pointers that the caller must allocate or pin for the
        /// duration of the call. outBufSize goes in and comes back by reference.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 DCBinaryCommand(
            IntPtr img,
            Int32 cmd,
            IntPtr inBuf,
            IntPtr inBufSize,
            IntPtr outBuf,
            ref IntPtr outBufSize
            );
        #endregion

        #region Multiple Board Selection
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanBoardSelect2(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BS2GetNumBoards(IntPtr img, out Int32 numBoards);

        [DllImport(DRIVERLIB)]
        public static extern Int32 BS2GetBoard(IntPtr img, out Int32 curBoard);

        /// <summary>
        /// Switching boards may hand back a handle through imgNew.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 BS2SetBoard(IntPtr img, Int32 newBoard, out IntPtr imgNew);
        #endregion

        #region Multiple Camera Selection
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanCameraSelect2(IntPtr img);

        [DllImport(DRIVERLIB)]
        public static extern Int32 CS2GetNumPorts(IntPtr img, out Int32 numPorts);

        [DllImport(DRIVERLIB)]
        public static extern Int32 CS2GetCamPort(IntPtr img, out Int32 curPort);

        /// <summary>
        /// Same arguments as SetCamPort, plus a handle that may come back through imgNew.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 CS2SetCamPort(IntPtr img, Int32 port, Int32 imgToWait, out IntPtr imgNew);

        #endregion

        #region Node Map Handle
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanNodeMapHandle(IntPtr img);

        /// <summary>
        /// The node map handle arrives through out as an opaque pointer.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMHGetNodeMap(IntPtr img, out IntPtr nodeMap);
        #endregion

        #region Node Map Handle Multi Handles
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanNodeMapHandle2(IntPtr img);

        /// <summary>
        /// The count is pointer-sized, matching the IntPtr index that NMH2GetID takes.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetNum(IntPtr img, out IntPtr numNodeMaps);

        /// <summary>
        /// Raw-pointer overload of NMH2GetID. It takes an unmanaged buffer or IntPtr.Zero, and the
        /// size is only read back.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetID(IntPtr img, IntPtr index, IntPtr buffer, out IntPtr bufferSize);

        /// <summary>
        /// StringBuilder overload. Capacity bounds the native write, and bufferSize goes in and
        /// comes back by reference.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 NMH2GetID(IntPtr img, IntPtr index,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr bufferSize);

        /// <summary>
        /// No CharSet is given, so the id string is marshalled with the default ANSI conversion.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetNodeMap(IntPtr img, string id, out IntPtr nodeMap);

        /// <summary>
        /// Raw-pointer description overload; the id is converted to ANSI by default.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NMH2GetDescription(IntPtr img, string id, IntPtr buffer, out IntPtr bufferSize);

        /// <summary>
        /// StringBuilder description overload, with unmappable characters in id throwing rather
        /// than being substituted.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 NMH2GetDescription(IntPtr img, string id,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr bufferSize);
        #endregion

        #region Register Port
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanRegPort(IntPtr img);

        /// <summary>
        /// Register addresses are 64-bit and register values unsigned 32-bit.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RPReadReg(IntPtr img, Int64 Address, out UInt32 Value);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RPWriteReg(IntPtr img, Int64 Address, UInt32 Value);

        /// <summary>
        /// The target buffer must be unmanaged or pinned memory of at least lBufferSize bytes. The
        /// size is pointer-sized.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RPReadMem(IntPtr img, Int64 Address, IntPtr TargetBuffer, IntPtr lBufferSize);

        /// <summary>
        /// Same buffer rules as RPReadMem, but the data flows from SourceBuffer to the device.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RPWriteMem(IntPtr img, Int64 Address, IntPtr SourceBuffer, IntPtr lBufferSize);

        /// <summary>
        /// Float and integer info share the infoCommand selector but write a double or an Int64
        /// respectively.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 RPGetInfoAsFloat(IntPtr img, Int32 infoCommand, out double Info);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RPGetInfoAsInteger(IntPtr img, Int32 infoCommand, out Int64 Info);

        /// <summary>
        /// StringBuilder overload with a size that goes in and comes back by reference. The
        /// overload at 739 takes a raw pointer and only reads the size back.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet=CharSet.Ansi, ThrowOnUnmappableChar=true)]
        public static extern Int32 RPGetInfoAsString(IntPtr img, Int32 infoCommand, [MarshalAs(UnmanagedType.LPStr)] StringBuilder info, ref IntPtr infoSize);

        [DllImport(DRIVERLIB)]
        public static extern Int32 RPGetInfoAsString(IntPtr img, Int32 infoCommand, IntPtr info, out IntPtr infoSize);
        #endregion

        #region Notify
        [DllImport(DRIVERLIB)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool CanNotify(IntPtr image);

        /// <summary>
        /// Local NotifyCallback overload. Keep the delegate referenced while the registration
        /// lives.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NORegister(IntPtr image, Int32 eventID, NotifyCallback callback, IntPtr pPrivate, out IntPtr cookie);

        /// <summary>
        /// NOUnregister takes a cookie of the same pointer-sized type that NORegister writes out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NOUnregister(IntPtr image, IntPtr cookie);

        [DllImport(DRIVERLIB)]
        public static extern Int32 NOGetNumSupported(IntPtr image, out IntPtr numEvents);

        /// <summary>
        /// Raw-pointer overload. The name buffer is unmanaged, while size and eventID both come
        /// back through out.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NOGetDescription(IntPtr image, IntPtr index, IntPtr descriptiveName, out IntPtr size, out Int32 eventID);


        /// <summary>
        /// StringBuilder overload. Capacity bounds the name, size goes in and comes back by
        /// reference, and eventID arrives through out.
        /// </summary>
        [DllImport(DRIVERLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern Int32 NOGetDescription(IntPtr image, IntPtr index, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder descriptiveName, ref IntPtr size, out Int32 eventID);

        /// <summary>
        /// The status is selected by eventID and StatusCmd and arrives as a 64-bit integer.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NOGetStatus(IntPtr image, Int32 eventID, Int32 StatusCmd, out Int64 info);

        /// <summary>
        /// isValid has no MarshalAs, so it is read as a 4-byte BOOL.
        /// </summary>
        [DllImport(DRIVERLIB)]
        public static extern Int32 NOIsCookieValid(IntPtr image, IntPtr cookie, out bool isValid);
        #endregion

    }
}
