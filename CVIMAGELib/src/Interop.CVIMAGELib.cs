/*
 * Declares the managed view of a COM image control so .NET code can call it through IDispatch.
 * _DCVimage holds the properties and methods a caller invokes, each routed by its DispId rather
 * than by vtable position, so those numbers must match the control's type library. _DCVimageEvents
 * is the outgoing interface the control calls back on. The six delegates repeat each event's
 * parameters and marshaling so managed handlers can take the same shape. Values passed by ref
 * travel both ways, which lets a handler send a flag or pixel value back to the control.
 */
namespace CVIMAGELib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid must equal the interface identifier the registered control exposes, and ComImport
    /// tells the runtime that the implementation lives in the COM object. The hidden flag keeps the
    /// interface out of type browsers while still allowing dispatch calls.
    /// </summary>
    [ComImport, Guid("A9632CBD-48B9-11D3-990E-0060082C35E6"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _DCVimage
    {
        /// <summary>
        /// Dispatch ids 1 and 2 are property ids; the getter and setter of each share one id and
        /// differ only in the invoke kind.
        /// </summary>
        [DispId(1)]
        int Image { get; set; }
        [DispId(2)]
        bool Grab { get; set; }
        /// <summary>
        /// The file name crosses as a BSTR, so the runtime allocates a COM string for the call and
        /// the bool result comes straight from the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1c)]
        bool SaveImage([In, MarshalAs(UnmanagedType.BStr)] string Filename);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1d)]
        bool CopyImageToClipboard();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30)]
        bool PasteImageFromClipboard();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1f)]
        bool LoadImageByDialog();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x20)]
        bool SaveImageByDialog();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x21)]
        bool LoadImage([In, MarshalAs(UnmanagedType.BStr)] string Filename);
        [DispId(0x22), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool ScanPlane(int Plane, int Density, bool UseCS);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x23)]
        bool ScanImage(int Density, bool UseCS);
        [DispId(0x24), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool CreateEmptyImage(int Dimension, int Width, int Height, bool ForceOverlay);
        /// <summary>
        /// The three BSTR arguments go in the order default path, title, filter; the parameter
        /// spelled Titel is only a name, since the arguments are matched by position.
        /// </summary>
        [DispId(0x25), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool LoadImageByUserDialog([MarshalAs(UnmanagedType.BStr), In] string DefaultPath, [In, MarshalAs(UnmanagedType.BStr)] string Titel, [In, MarshalAs(UnmanagedType.BStr)] string Filter);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x26)]
        bool SaveImageByUserDialog([MarshalAs(UnmanagedType.BStr), In] string DefaultPath, [MarshalAs(UnmanagedType.BStr), In] string Titel, [MarshalAs(UnmanagedType.BStr), In] string Filter);
        [DispId(0x27), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Lock();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40)]
        void Unlock();
        [DispId(0x29), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool Clear(int Plane, double Value);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2a)]
        int DataType(int Plane);
        [DispId(0x2b), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool Snap();
        [DispId(0x2c), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool SaveLossyImage([MarshalAs(UnmanagedType.BStr), In] string Filename, double Quality);
        /// <summary>
        /// Grab2Info is marshaled in and out, so the value placed in it before the call is sent to
        /// the control, and the control's value is read back after it returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2d)]
        bool GetGrab2Status([In] Grab2InfoType Grab2InfoType, [In, Out] ref double Grab2Info);
        /// <summary>
        /// DispId -552 is the standard ActiveX id for showing a control's About box.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-552)]
        void AboutBox();
    }

    /// <summary>
    /// Unlike _DCVimage, this interface is not hidden. It lists the callbacks the control raises,
    /// and an event sink must answer the same DispIds 1 to 6.
    /// </summary>
    [ComImport, Guid("A9632CBE-48B9-11D3-990E-0060082C35E6"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DCVimageEvents
    {
        /// <summary>
        /// Cancel is passed by reference, so a value the handler assigns is returned to the control
        /// when the callback finishes.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StartOfLine(int LinesToDo, [In, Out] ref bool Cancel);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void EndOfLine(int LinesToDo, [In, Out] ref bool Cancel);
        /// <summary>
        /// Value is also by reference: the handler receives the value for the given plane and
        /// coordinates, and any value it assigns goes back to the control.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void NextPixel(int Plane, int x, int y, [In, Out] ref int Value, [In, Out] ref bool Cancel);
        /// <summary>
        /// Continue is in/out like Cancel in the other events, and ErrorString arrives as a BSTR
        /// that the runtime turns into a managed string.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CVCError(ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr), In] string ErrorString, [In, Out] ref bool Continue);
        [DispId(5), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ImageSnaped();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void ImageUpdated();
    }

    /// <summary>
    /// ComVisible(false) keeps these delegates out of what is exported to COM. Each one copies the
    /// parameter list and marshaling attributes of the event with the same name, so a handler can
    /// be bound to that event.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DCVimageEvents_CVCErrorEventHandler(ErrorCode ErrorCode, [In, MarshalAs(UnmanagedType.BStr)] string ErrorString, [In, Out] ref bool Continue);

    [ComVisible(false)]
    public delegate void _DCVimageEvents_EndOfLineEventHandler(int LinesToDo, [In, Out] ref bool Cancel);

    [ComVisible(false)]
    public delegate void _DCVimageEvents_ImageSnapedEventHandler();

    [ComVisible(false)]
    public delegate void _DCVimageEvents_ImageUpdatedEventHandler();

    /// <summary>
    /// The five parameters follow NextPixel's order; Value and Cancel must stay ref, or the
    /// handler's write-back is lost.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DCVimageEvents_NextPixelEventHandler(int Plane, int x, int y, [In, Out] ref int Value, [In, Out] ref bool Cancel);

    [ComVisible(false)]
    public delegate void _DCVimageEvents_StartOfLineEventHandler(int LinesToDo, [In, Out] ref bool Cancel);
}
