using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace CVIMAGELib
{
    /// <summary>
    /// The COM control implements every member here, and each is bound by its DispId. Those values
    /// must keep matching the control's, or calls reach the wrong member. PreserveSig keeps a
    /// failing HRESULT from becoming an exception. Callers learn success only from the bool that
    /// most members return, so an ignored false goes unnoticed. GetGrab2Status returns every kind
    /// of info through one ref double, so a count or a timestamp alike arrives as a double.
    /// ComSourceInterfaces ties this class's events to the _DCVimageEvents source interface. The
    /// trailing nulls end its list of interface names.
    /// </summary>
    [
        ComImport,
        Guid("A9632CBF-48B9-11D3-990E-0060082C35E6"),
        ClassInterface(ClassInterfaceType.None),
        TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl),
        ComSourceInterfaces("CVIMAGELib._DCVimageEvents\0\0")
    ]
    public class CVimageClass : _DCVimage, CVimage, _DCVimageEvents_Event
    {
        [DispId(1)]
        public virtual extern int Image { get; set; }
        [DispId(2)]
        public virtual extern bool Grab { get; set; }
        public virtual extern event _DCVimageEvents_StartOfLineEventHandler StartOfLine;
        public virtual extern event _DCVimageEvents_EndOfLineEventHandler EndOfLine;
        public virtual extern event _DCVimageEvents_NextPixelEventHandler NextPixel;
        public virtual extern event _DCVimageEvents_CVCErrorEventHandler CVCError;
        public virtual extern event _DCVimageEvents_ImageSnapedEventHandler ImageSnaped;
        public virtual extern event _DCVimageEvents_ImageUpdatedEventHandler ImageUpdated;
        /// <summary>
        /// Saves the image.
        /// </summary>
        /// <param name="Filename">The filename.</param>
        /// <returns></returns>
        [DispId(28), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool SaveImage([In, MarshalAs(UnmanagedType.BStr)] string Filename);
        /// <summary>
        /// Copies the image to clipboard.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1d)]
        public virtual extern bool CopyImageToClipboard();
        /// <summary>
        /// Pastes the image from clipboard.
        /// </summary>
        /// <returns></returns>
        [DispId(30), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool PasteImageFromClipboard();
        /// <summary>
        /// Loads the image by dialog.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1f)]
        public virtual extern bool LoadImageByDialog();
        /// <summary>
        /// Saves the image by dialog.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x20)]
        public virtual extern bool SaveImageByDialog();
        /// <summary>
        /// Loads the image.
        /// </summary>
        /// <param name="Filename">The filename.</param>
        /// <returns></returns>
        [DispId(0x21), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool LoadImage([In, MarshalAs(UnmanagedType.BStr)] string Filename);
        /// <summary>
        /// Scans the plane.
        /// </summary>
        /// <param name="Plane">The plane.</param>
        /// <param name="Density">The density.</param>
        /// <param name="UseCS">if set to <c>true</c> [use CS].</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x22)]
        public virtual extern bool ScanPlane(int Plane, int Density, bool UseCS);
        /// <summary>
        /// Scans the image.
        /// </summary>
        /// <param name="Density">The density.</param>
        /// <param name="UseCS">if set to <c>true</c> [use CS].</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x23)]
        public virtual extern bool ScanImage(int Density, bool UseCS);
        /// <summary>
        /// Creates the empty image.
        /// </summary>
        /// <param name="Dimension">The dimension.</param>
        /// <param name="Width">The width.</param>
        /// <param name="Height">The height.</param>
        /// <param name="ForceOverlay">if set to <c>true</c> [force overlay].</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x24)]
        public virtual extern bool CreateEmptyImage(int Dimension, int Width, int Height, bool ForceOverlay);
        /// <summary>
        /// Loads the image by user dialog.
        /// </summary>
        /// <param name="DefaultPath">The default path.</param>
        /// <param name="Titel">The titel.</param>
        /// <param name="Filter">The filter.</param>
        /// <returns></returns>
        [DispId(0x25), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool LoadImageByUserDialog([In, MarshalAs(UnmanagedType.BStr)] string DefaultPath, [MarshalAs(UnmanagedType.BStr), In] string Titel, [MarshalAs(UnmanagedType.BStr), In] string Filter);
        /// <summary>
        /// Saves the image by user dialog.
        /// </summary>
        /// <param name="DefaultPath">The default path.</param>
        /// <param name="Titel">The titel.</param>
        /// <param name="Filter">The filter.</param>
        /// <returns></returns>
        [DispId(0x26), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool SaveImageByUserDialog([In, MarshalAs(UnmanagedType.BStr)] string DefaultPath, [MarshalAs(UnmanagedType.BStr), In] string Titel, [MarshalAs(UnmanagedType.BStr), In] string Filter);
        /// <summary>
        /// Locks this instance.
        /// </summary>
        [DispId(0x27), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Lock();
        /// <summary>
        /// Unlocks this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40)]
        public virtual extern void Unlock();
        /// <summary>
        /// Clears the specified plane.
        /// </summary>
        /// <param name="Plane">The plane.</param>
        /// <param name="Value">The value.</param>
        /// <returns></returns>
        [DispId(0x29), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool Clear(int Plane, double Value);
        /// <summary>
        /// Plane selects which plane's data type is returned. The result is a raw int code from the
        /// control with no success flag beside it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2a)]
        public virtual extern int DataType(int Plane);
        /// <summary>
        /// Snaps this instance.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2b)]
        public virtual extern bool Snap();
        /// <summary>
        /// Saves the lossy image.
        /// </summary>
        /// <param name="Filename">The filename.</param>
        /// <param name="Quality">The quality.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2c)]
        public virtual extern bool SaveLossyImage([MarshalAs(UnmanagedType.BStr), In] string Filename, double Quality);
        /// <summary>
        /// Gets the grab2 status.
        /// </summary>
        /// <param name="Grab2InfoType">Type of the grab2 info.</param>
        /// <param name="Grab2Info">The grab2 info.</param>
        /// <returns></returns>
        [DispId(0x2d), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool GetGrab2Status(Grab2InfoType Grab2InfoType, ref double Grab2Info);
        /// <summary>
        /// -552 is the standard ActiveX dispatch id for showing a control's About box, so a
        /// container calling that id reaches this member.
        /// </summary>
        [DispId(-552), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AboutBox();
    }
}
