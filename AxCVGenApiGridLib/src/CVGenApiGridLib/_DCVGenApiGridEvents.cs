namespace CVGenApiGridLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Source interface of the GenApi grid control; AxCVGenApiGridEventMulticaster implements it
    /// and is advised on the control's connection point.
    /// </summary>
    [ComImport]
    [Guid("9F1590F7-8C5A-45DF-8875-621345F42133")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DCVGenApiGridEvents
    {
        /// <summary>
        /// Continue is by ref, so the value a handler sets returns to the control.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CVCError(CVIMAGELib.ErrorCode ErrorNumber, [MarshalAs(UnmanagedType.BStr)] string ErrorString, ref bool Continue);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void VisibleNodeUpdated([MarshalAs(UnmanagedType.BStr)] string NodeName);
    }
}
