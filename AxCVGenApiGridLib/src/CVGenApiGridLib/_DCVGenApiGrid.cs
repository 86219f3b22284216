/*
 * Declares the dispatch interface of the GenApi grid control, with each member bound by the DispId
 * on it. Node values are read and written by node name through one Get/Set pair per type: bool,
 * double, long and string. The GetInfoAs methods also take a Cvb.GenApi.TNodeInfo selector and
 * return in the same four types. Strings cross as BSTR in both directions, and the load and save
 * methods return the control's bool result.
 */
namespace CVGenApiGridLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Dispatch interface of the GenApi grid control, with the members AxCVGenApiGrid forwards to.
    /// Calls bind by DispId; the property ids are the ones the wrapper declares, Refresh has the
    /// standard DISPID_REFRESH (-550).
    /// </summary>
    [ComImport]
    [Guid("443CD17F-22BA-49C9-A704-A12A445FD9BA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _DCVGenApiGrid
    {
        /// <summary>
        /// Property ids run 1, 2, 4 to 12, and then 31 to 33 after the method ids. The numbers need
        /// not be contiguous, but each must equal the control's own id, or the call reaches another
        /// member or none.
        /// </summary>
        [DispId(1)]
        int NodeMap { get; set; }
        
        /// <summary>
        /// MaxVisibility crosses as the TMaxVisibility enum, Beginner 0 to Invisible 3. An int
        /// outside that range can still be cast to the enum and reaches the control unchanged.
        /// </summary>
        [DispId(2)]
        TMaxVisibility MaxVisibility { get; set; }
        
        [DispId(4)]
        bool ShowDescription { get; set; }
        
        [DispId(5)]
        string XMLVendor { get; set; }
        
        [DispId(6)]
        string XMLModel { get; set; }
        
        /// <summary>
        /// Version numbers are split into three int properties each for schema and device: Major,
        /// Minor and SubMinor.
        /// </summary>
        [DispId(7)]
        int XMLSchemaMajor { get; set; }
        
        [DispId(8)]
        int XMLSchemaMinor { get; set; }
        
        [DispId(9)]
        int XMLSchemaSubMinor { get; set; }
        
        [DispId(10)]
        int XMLDeviceMajor { get; set; }
        
        [DispId(11)]
        int XMLDeviceMinor { get; set; }
        
        [DispId(12)]
        int XMLDeviceSubMinor { get; set; }
        
        [DispId(31)]
        string SelectedNode { get; set; }
        
        [DispId(32)]
        string XMLNamespace { get; set; }
        
        [DispId(33)]
        bool EnablePolling { get; set; }
        
        /// <summary>
        /// Refresh uses the standard id, while Invalidate and Reload use the control's ids 13 and
        /// 30, so the three are separate calls.
        /// </summary>
        [DispId(-550)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Refresh();
        
        [DispId(13)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Invalidate();
        
        /// <summary>
        /// LoadSet and SaveSet take a file name; the ByDialog variants take no arguments and return
        /// the control's bool result in the same way.
        /// </summary>
        [DispId(14)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool LoadSet([MarshalAs(UnmanagedType.BStr)] string fileName);
        
        [DispId(15)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool LoadSetByDialog();
        
        [DispId(16)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool SaveSet([MarshalAs(UnmanagedType.BStr)] string fileName);
        
        [DispId(17)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool SaveSetByDialog();
        
        [DispId(18)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetAsBoolean([MarshalAs(UnmanagedType.BStr)] string nodeName);
        
        [DispId(19)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetAsFloat([MarshalAs(UnmanagedType.BStr)] string nodeName);
        
        /// <summary>
        /// GetAsInteger and SetAsInteger use long, which is 64-bit in C#, so values beyond the int
        /// range come through the call in both directions.
        /// </summary>
        [DispId(20)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        long GetAsInteger([MarshalAs(UnmanagedType.BStr)] string nodeName);
        
        /// <summary>
        /// The return is marked BSTR as well, so the marshaler copies the returned string into a
        /// .NET string and frees the native one.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetAsString([MarshalAs(UnmanagedType.BStr)] string nodeName);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetAsBoolean([MarshalAs(UnmanagedType.BStr)] string nodeName, bool value);
        
        [DispId(23)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetAsFloat([MarshalAs(UnmanagedType.BStr)] string nodeName, double value);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetAsInteger([MarshalAs(UnmanagedType.BStr)] string nodeName, long value);
        
        [DispId(25)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetAsString([MarshalAs(UnmanagedType.BStr)] string nodeName, [MarshalAs(UnmanagedType.BStr)] string value);
        
        /// <summary>
        /// Each GetInfoAs method takes a node name plus a TNodeInfo selector and returns the
        /// selected information in its own type; which selector suits which type is up to the
        /// control.
        /// </summary>
        [DispId(26)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetInfoAsBoolean([MarshalAs(UnmanagedType.BStr)] string nodeName, Cvb.GenApi.TNodeInfo info);
        
        [DispId(27)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetInfoAsFloat([MarshalAs(UnmanagedType.BStr)] string nodeName, Cvb.GenApi.TNodeInfo info);
        
        [DispId(28)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        long GetInfoAsInteger([MarshalAs(UnmanagedType.BStr)] string nodeName, Cvb.GenApi.TNodeInfo info);
        
        [DispId(29)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInfoAsString([MarshalAs(UnmanagedType.BStr)] string nodeName, Cvb.GenApi.TNodeInfo info);
        
        [DispId(30)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Reload();
    }
}
