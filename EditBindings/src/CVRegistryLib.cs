using System;
using System.Text;
using System.Runtime.InteropServices;

namespace EditBindings {
  /// <summary>
  /// Provides low-level access to CVRegistry native functionality.
  /// </summary>
  /// <remarks>
  /// Depends on CVRegistry.dll.<br/>
  /// Must be linked against CVRegistry.lib.
  /// </remarks>
  internal class CVRegistryLib {
    /// <summary>
    /// The name of the CVRegistry library.
    /// </summary>
    private const string LIBRARYNAME = "CVRegistry";

    /// <summary>
    /// Creates a reference to the XML registry database.
    /// </summary>
    /// <returns>
    /// Registry object reference on success, otherwise IntPrt.Zero. 
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVROpenDatabase")]
    public static extern IntPtr CVROpenDatabase();

    /// <summary>
    /// Returns the number of links of the registry.
    /// </summary>
    /// <param name="hDB">
    /// The registry ID.
    /// </param>
    /// <returns>
    /// The number of links on success; otherwise less than zero.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRLinkCount")]
    public static extern int CVRLinkCount(IntPtr hDB);

    /// <summary>
    /// Returns the number of bindings of the registry.
    /// </summary>
    /// <param name="hDB">
    /// The registry ID.
    /// </param>
    /// <returns>
    /// The number of bindings on success; otherwise less than zero.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRBindingCount")]
    public static extern int CVRBindingCount(IntPtr hDB);

    /// <summary>
    /// Deletes the link specified by parameter hLink.
    /// </summary>
    /// <param name="hLink">
    /// Handle to the link.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRLinkDelete")]
    public static extern int CVRLinkDelete(IntPtr hLink);

    /// <summary>
    /// Deletes the binding specified by parameter hBinding.
    /// </summary>
    /// <param name="hBinding">
    /// Handle to the binding.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRBindingDelete")]
    public static extern int CVRBindingDelete(IntPtr hBinding);

    /// <summary>
    /// Deletes the file specified by parameter hFile.
    /// </summary>
    /// <param name="hFile">
    /// Handle to the file.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRFileDelete")]
    public static extern int CVRFileDelete(IntPtr hFile);

    /// <summary>
    /// Retrieves the last occurred error string.
    /// </summary>
    /// <param name="buffer">
    /// Buffer where last occurred error string should be placed in. Can be NULL
    /// if the call should only retrieve the required length of the buffer, which
    /// must be passed by bufferLength.
    /// </param>
    /// <param name="bufferLength">
    /// Length of the supplied buffer. On passing the function's result parameter (i.e. 
    /// the length required to retrieve the last occurred error string. This will also
    /// include the terminating NULL character.
    /// </param>
    /// <returns>
    /// 0 on success, error string is available as long as no new error occurs; otherwise &lt; 0. 
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string. 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRGetLastErrorString")]
    public static extern int CVRGetLastErrorString(IntPtr buffer, out IntPtr bufferLength);

    /// <summary>
    /// Retrieves the last occurred error string.
    /// </summary>
    /// <param name="buffer">
    /// Buffer where last occurred error string should be placed in. Can be NULL
    /// if the call should only retrieve the required length of the buffer, which
    /// must be passed by bufferLength.
    /// </param>
    /// <param name="bufferLength">
    /// Length of the supplied buffer. On passing the function's result parameter (i.e. 
    /// the length required to retrieve the last occurred error string. This will also
    /// include the terminating NULL character.
    /// </param>
    /// <returns>
    /// 0 on success, error string is available as long as no new error occurs; otherwise &lt; 0. 
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string. 
    /// </returns>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRGetLastErrorString", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern int CVRGetLastErrorString([Out][MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr bufferLength);

    /// <summary>
    /// Retrieves the link with index <b>index</b>.
    /// </summary>
    /// <param name="hDB">
    /// Identifies the XML registry.
    /// </param>
    /// <param name="index">
    /// Zero-based index of the link number that shall be retrieved. If it is greater
    /// than or equal the number of links (see CVRLinkCount) some
    /// kind of error will occur.
    /// </param>
    /// <returns>
    /// On success the resulting link handle ID, otherwise IntPtr.Zero.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString().
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRLinkGet")]
    public static extern IntPtr CVRLinkGet(IntPtr hDB, long index);

    /// <summary>
    /// Creates a new entry in the registry and returns its handle.
    /// </summary>
    /// <param name="hDB">
    /// Identifies the XML registry.
    /// </param>
    /// <param name="tlType">
    /// A string specifying which transport layer a device must use. This might be
    /// CL (Camera Link®), GEV (GigE Vision®), IIDC1394 (IIDC 1394 based Digital Camera
    /// Specifications), or U3V (USB3 Vision®), for instance. See <see cref="Registry.StandardTLType"/>
    /// for well known types.
    /// </param>
    /// <param name="tlTypeLength">
    /// Length in bytes of parameter <b>tlType</b>.
    /// </param>
    /// <param name="moduleType">
    /// String specifying which module must be present within the transport layer
    /// type to access a description file. In almost any case, this must be 
    /// "device". Only CXP might want to register files for its framegrabbers by
    /// setting this parameter to "framegrabber".
    /// </param>
    /// <param name="moduleTypeLength">
    /// Length in bytes of parameter <b>moduleType</b>.
    /// </param>
    /// <param name="vendor">
    /// Device vendor to bind the GenICam description file with.
    /// </param>
    /// <param name="vendorLength">
    /// Length in bytes of parameter <b>vendor</b>.
    /// </param>
    /// <param name="model">
    /// Device model to bind the GenICam description file with.
    /// </param>
    /// <param name="modelLength">
    /// Length in bytes of parameter <b>model</b>.
    /// </param>
    /// <param name="version">
    /// Device version to bind the GenICam description file with.
    /// </param>
    /// <param name="versionLength">
    /// Length in bytes of parameter <b>version</b>.
    /// </param>
    /// <param name="fileHandle">
    /// Handle to the file that should be linked to, retrieved by <see cref="CVRFindFileForID(IntPtr,string,IntPtr)"/>.
    /// </param>
    /// <returns>
    /// On success the resulting link handle, otherwise IntPtr.Zero.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString().
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRCreateLink", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern IntPtr CVRCreateLink(IntPtr hDB, string tlType, IntPtr tlTypeLength,
      string moduleType, IntPtr moduleTypeLength, string vendor, IntPtr vendorLength, string model,
      IntPtr modelLength, string version, IntPtr versionLength, IntPtr fileHandle);

    /// <summary>
    /// Retrieves the value of the specified link parameter as a string.
    /// </summary>
    /// <param name="hLink">
    /// Link ID.
    /// </param>
    /// <param name="param">
    /// Identifies the parameter. See <see cref="LinkParam"/> for currently available
    /// parameters. 
    /// </param>
    /// <param name="value">
    /// Null terminated string supplying the value of the specified parameter.
    /// This can be NULL if the call should return just the length of the
    /// string. 
    /// </param>
    /// <param name="valueLength">
    /// Length in bytes of the value string including the termination character. 
    /// On calling and the supplied <i>value</i> string is NULL this function returns
    /// the length of the desired value. The supplied buffer must be at least this size.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRLinkGetParamAsString")]
    public static extern int CVRLinkGetParamAsString(IntPtr hLink, int param,
      IntPtr value, out IntPtr valueLength);

    /// <summary>
    /// Retrieves the value of the specified link parameter as a string.
    /// </summary>
    /// <param name="hLink">
    /// Link ID.
    /// </param>
    /// <param name="param">
    /// Identifies the parameter. See <see cref="LinkParam"/> for currently available
    /// parameters. 
    /// </param>
    /// <param name="value">
    /// Null terminated string supplying the value of the specified parameter.
    /// This can be NULL if the call should return just the length of the
    /// string. 
    /// </param>
    /// <param name="valueLength">
    /// Length in bytes of the value string including the termination character. 
    /// On calling and the supplied <i>value</i> string is NULL this function returns
    /// the length of the desired value. The supplied buffer must be at least this size.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRLinkGetParamAsString", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern int CVRLinkGetParamAsString(IntPtr hLink, int param,
      [Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref IntPtr valueLength);

    /// <summary>
    /// Retrieves the binding with index <b>index</b>.
    /// </summary>
    /// <param name="hDB">
    /// Identifies the XML registry.
    /// </param>
    /// <param name="index">
    /// Zero-based index of the binding number that should be retrieved. If it is greater
    /// than or equal the number of links (see CVRBindingCount) some
    /// kind of error will occur.
    /// </param>
    /// <returns>
    /// On success the resulting binding handle ID, otherwise IntPtr.Zero.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString().
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRBindingGet")]
    public static extern IntPtr CVRBindingGet(IntPtr hDB, long index);

    /// <summary>
    /// Creates a new entry in the registry and returns its handle.
    /// </summary>
    /// <param name="hDB">
    /// Identifies the XML registry.
    /// </param>
    /// <param name="tlType">
    /// A string specifying which transport layer a device must use. This might be
    /// CL (Camera Link), GEV (GigE Vision), IIDC1394 (IIDC 1394 based Digital Camera
    /// Specifications), U3V (USB3 Vision), for instance. See <see cref="Registry.StandardTLType"/>
    /// for well known types.
    /// </param>
    /// <param name="tlTypeLength">
    /// Length in bytes of parameter <b>tlType</b>.
    /// </param>
    /// <param name="moduleType">
    /// String specifying which module must be present within the transport layer
    /// type to access a description file. In almost any case, this must be 
    /// "device". Only CXP might want to register files for its framegrabbers by
    /// setting this parameter to "framegrabber".
    /// </param>
    /// <param name="moduleTypeLength">
    /// Length in bytes of parameter <b>moduleType</b>.
    /// </param>
    /// <param name="vendor">
    /// Device vendor to bind the GenICam description file with.
    /// </param>
    /// <param name="vendorLength">
    /// Length in bytes of parameter <b>vendor</b>.
    /// </param>
    /// <param name="model">
    /// Device model to bind the GenICam description file with.
    /// </param>
    /// <param name="modelLength">
    /// Length in bytes of parameter <b>model</b>.
    /// </param>
    /// <param name="uid">
    /// Device UID to bind the GenICam description file with.
    /// </param>
    /// <param name="uidLength">
    /// Length in bytes of parameter <b>uid</b>.
    /// </param>
    /// <param name="fileHandle">
    /// Handle to file to be bound with the device, see <see cref="M:CVRFindFileForID(IntPtr,string,IntPtr)"/>.
    /// </param>
    /// <returns>
    /// On success the resulting binding handle, otherwise IntPtr.Zero.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString().
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRCreateBinding", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern IntPtr CVRCreateBinding(IntPtr hDB, string tlType, IntPtr tlTypeLength,
      string moduleType, IntPtr moduleTypeLength, string vendor, IntPtr vendorLength,
      string model, IntPtr modelLength, string uid, IntPtr uidLength, IntPtr fileHandle);

    /// <summary>
    /// Retrieves the value of the specified binding parameter as a string.
    /// </summary>
    /// <param name="hBinding">
    /// Binding ID.
    /// </param>
    /// <param name="param">
    /// Identifies the parameter. See <see cref="BindingParam"/> for currently available
    /// parameters. 
    /// </param>
    /// <param name="value">
    /// Null terminated string supplying the value of the specified parameter.
    /// This can be NULL if the call should return just the length of the
    /// string. 
    /// </param>
    /// <param name="valueLength">
    /// Length in bytes of the value string including the termination character. 
    /// On calling and the supplied <i>value</i> string is NULL this function returns
    /// the length of the desired value. The supplied buffer must be at least this size.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRBindingGetParamAsString")]
    public static extern int CVRBindingGetParamAsString(IntPtr hBinding, int param,
      IntPtr value, out IntPtr valueLength);

    /// <summary>
    /// Retrieves the value of the specified binding parameter as a string.
    /// </summary>
    /// <param name="hBinding">
    /// Binding ID.
    /// </param>
    /// <param name="param">
    /// Identifies the parameter. See <see cref="BindingParam"/> for currently available
    /// parameters. 
    /// </param>
    /// <param name="value">
    /// Null terminated string supplying the value of the specified parameter.
    /// This can be NULL if the call should return just the length of the
    /// string. 
    /// </param>
    /// <param name="valueLength">
    /// Length in bytes of the value string including the termination character. 
    /// On calling and the supplied <i>value</i> string is NULL this function returns
    /// the length of the desired value. The supplied buffer must be at least this size.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRBindingGetParamAsString", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern int CVRBindingGetParamAsString(IntPtr hBinding, int param,
      [Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref IntPtr valueLength);

    /// <summary>
    /// Retrieves the file handle which corresponds to the specified unique (file)
    /// identifier.
    /// </summary>
    /// <param name="hDB">
    /// Identifies the XML registry.
    /// </param>
    /// <param name="fileID">
    /// Unique file identifier (GenApiFileUID) corresponding to the desired GenICam 
    /// description XML file.
    /// </param>
    /// <param name="fileIDLength">
    /// Length in bytes of parameter <b>fileID</b>.
    /// </param>
    /// <returns>
    /// On success, the handle of the GenICam description XML file to open,
    /// otherwise IntPtr.Zero. You can retrieve the error by using CVRGetLastErrorString().
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRFindFileForID", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern IntPtr CVRFindFileForID(IntPtr hDB, string fileID, IntPtr fileIDLength);

    /// <summary>
    /// Retrieves the value of the specified file parameter as a string.
    /// </summary>
    /// <param name="hFile">
    /// File ID.
    /// </param>
    /// <param name="param">
    /// Identifies the parameter. See <see cref="FileParam"/> for currently available
    /// parameters. 
    /// </param>
    /// <param name="value">
    /// Null terminated string supplying the value of the specified parameter.
    /// This can be NULL if the call should return just the length of the
    /// string. 
    /// </param>
    /// <param name="valueLength">
    /// Length in bytes of the value string including the termination character. 
    /// On calling and the supplied <i>value</i> string is NULL this function returns
    /// the length of the desired value. The supplied buffer must be at least this size.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRFileGetParamAsString")]
    public static extern int CVRFileGetParamAsString(IntPtr hFile, int param,
      IntPtr value, out IntPtr valueLength);

    /// <summary>
    /// Retrieves the value of the specified file parameter as a string.
    /// </summary>
    /// <param name="hFile">
    /// File ID.
    /// </param>
    /// <param name="param">
    /// Identifies the parameter. See <see cref="FileParam"/> for currently available
    /// parameters. 
    /// </param>
    /// <param name="value">
    /// Null terminated string supplying the value of the specified parameter.
    /// This can be NULL if the call should return just the length of the
    /// string. 
    /// </param>
    /// <param name="valueLength">
    /// Length in bytes of the value string including the termination character. 
    /// On calling and the supplied <i>value</i> string is NULL this function returns
    /// the length of the desired value. The supplied buffer must be at least this size.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString(). 
    /// </returns>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRFileGetParamAsString", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern int CVRFileGetParamAsString(IntPtr hFile, int param,
      [Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref IntPtr valueLength);

    /// <summary>
    /// Retrieves the value of the specified file parameter as an int.
    /// </summary>
    /// <param name="hFile">
    /// File ID.
    /// </param>
    /// <param name="param">
    /// Identifies the parameter. See <see cref="FileParam"/> for currently available
    /// parameters. 
    /// </param>
    /// <param name="value">
    /// Int supplying the value of the specified parameter.
    /// </param>
    /// <returns>
    /// 0 on success, otherwise &lt; 0. </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRFileGetParamAsInt")]
    public static extern int CVRFileGetParamAsInt(IntPtr hFile, int param, out int value);

    /// <summary>
    /// Returns the path to an XML file (the complete URL).
    /// </summary>
    /// <param name="hFile">
    /// File handle.
    /// </param>
    /// <param name="path">
    /// Will be filled with the path information.
    /// </param>
    /// <param name="pathLength">
    /// Length of the path information (including the terminating 0) is passed in this
    /// and out of the call would be the length of the passed path information or the
    /// length that would be sufficient when the length of the passed buffer turns out
    /// to insufficient (error return value != NO_ERROR).
    /// </param>
    /// <returns>
    /// On success 0, otherwise less than 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString().
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    /// <remarks>
    /// Retrieves the path to the XML file (the complete URL). 
    /// With this URL other CVRegistry and CVGenApi API calls can be
    /// invoked on that GenICam description file.
    /// </remarks>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRFileGetPath")]
    public static extern int CVRFileGetPath(IntPtr hFile, IntPtr path, out IntPtr pathLength);

    /// <summary>
    /// Returns the path to an XML file (the complete URL).
    /// </summary>
    /// <param name="hFile">
    /// File handle.
    /// </param>
    /// <param name="path">
    /// Will be filled with the path information.
    /// </param>
    /// <param name="pathLength">
    /// Length of the path information (including the terminating 0) is passed in this
    /// and out of the call would be the length of the passed path information or the
    /// length that would be sufficient when the length of the passed buffer turns out
    /// to insufficient (error return value != NO_ERROR).
    /// </param>
    /// <returns>
    /// On success 0, otherwise less than 0. In this case the calling application is
    /// responsible to release the allocated buffer in any case.
    /// If the provided buffer is too small, CVB::BufferTooSmall is returned and bufferLength
    /// contains the length required to retrieve the error string.
    /// You can retrieve the last occurred error with a call to CVRGetLastErrorString().
    /// </returns>
    /// <remarks>
    /// Retrieves the path to the XML file (the complete URL). 
    /// With this URL other CVRegistry and CVGenApi API calls can be
    /// invoked on that GenICam description file.
    /// </remarks>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRFileGetPath", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern int CVRFileGetPath(IntPtr hFile, 
      [Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder path, ref IntPtr pathLength);

    /// <summary>
    /// Adds a new file entry to the registry encapsuled in the provided registry handle.
    /// </summary>
    /// <param name="hDB">
    /// Identifies the XML registry.
    /// </param>
    /// <param name="filepath">
    /// URL to the XML file that should be added with new entry (Absolute path to directory, drive, complete URL)
    /// </param>
    /// <param name="filepathLength">
    /// Length in bytes of parameter <b>filepath</b>.
    /// </param>
    /// <returns>
    /// On success the resulting file handle, otherwise IntPtr.Zero. 
    /// You can retrieve the error by using calling CVRGetLastErrorString(). 
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRCreateGenApiXMLFileFromFile", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern IntPtr CVRCreateGenApiXMLFileFromFile(IntPtr hDB, string filepath,
      IntPtr filepathLength);

    /// <summary>
    /// Adds the file entry to the registry encapsuled in the provided registry handle. 
    /// </summary>
    /// <param name="hDB">
    /// Identifies the XML registry.
    /// </param>
    /// <param name="filepath">
    /// URL to the XML file that should be added with new entry (Absolute path to directory, drive, complete URL)
    /// </param>
    /// <param name="filepathLength">
    /// Length in bytes of parameter <b>filepath</b>.
    /// </param>
    /// <returns>
    /// The file handle on success, otherwise IntPtr.Zero. You can retrieve the error by using calling CVRGetLastErrorString().
    /// </returns>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.Text.StringBuilder,System.IntPtr@)"/>
    /// <seealso cref="M:EditBindings.CVRegistryLib.CVRGetLastErrorString(System.IntPtr,System.IntPtr@)"/>
    [DllImport(LIBRARYNAME, EntryPoint = "CVRCreateOrOpenGenApiXMLFileFromFile", CharSet = CharSet.Ansi,
      ThrowOnUnmappableChar = true)]
    public static extern IntPtr CVRCreateOrOpenGenApiXMLFileFromFile(IntPtr hDB, string filepath,
      IntPtr filepathLength);
  }
}
