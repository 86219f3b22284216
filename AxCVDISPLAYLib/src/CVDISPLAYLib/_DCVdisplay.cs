using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CVDISPLAYLib
{
    /// <summary>
    /// Dispatch interface of the display control, with the members AxCVdisplay forwards to. The
    /// properties take the DispIds AxCVdisplay gives, Refresh the standard DISPID_REFRESH (-550);
    /// the other methods have none and bind by name.
    /// </summary>
    [ComImport]
    [Guid("123EAE29-6E1C-492B-A9DE-5332A335DA21")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _DCVdisplay
    {
        /// <summary>
        /// Handle of the image shown, as an int.
        /// </summary>
        [DispId(1)]
        int Image { get; set; }

        /// <summary>
        /// Text the control shows in its status line.
        /// </summary>
        [DispId(2)]
        string StatusUserText { get; set; }

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool SaveImageByDialog();

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool CopyImageToClipboard();

        [DispId(-550)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Refresh();
    }
}
