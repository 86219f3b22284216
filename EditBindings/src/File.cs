using System;
using System.Runtime.InteropServices;
using System.Text;
using Evtetix.Cvb;
using Evtetix.Cvb.Runtime.InteropServices;

namespace EditBindings {
  /// <summary>
  /// Parameters of a <see cref="File"/> object.
  /// </summary>
  internal enum FileParam {
    /// <summary>
    /// Each ordinal is passed to native code as the parameter index, so members must not be
    /// reordered and new ones go only at the end.
    /// </summary>
    Registered,
    UID,
    FileType,
    Name,
    VersionMajor,
    VersionMinor,
    VersionSubMinor,
    Namespace,
    SchemaVersionMajor,
    SchemaVersionMinor,
    DeviceVendor,
    DeviceModel,
    IsInUse,    
  }

  /// <summary>
  /// Encapsulates a file in the GenApi XML registry.
  /// </summary>
  /// <remarks>
  /// A file in the registry stores any information necessary to describe a feature
  /// camera, in particular a GenApi description file. A file object is not dependent on
  /// a device, it may be associated with one device per link or binding entry, however.
  /// </remarks>
  internal class File : INativeHandle, IDisposable {
    /// <summary>
    /// The native file object is owned by this handle and released when the handle is disposed.
    /// </summary>
    private readonly SafeCvbObjectHandle _handle;

    /// <summary>
    /// Initializes a new instance of the <see cref="File"/> class.
    /// </summary>
    /// <param name="handle">
    /// Instance handle.
    /// </param>
    internal File(IntPtr handle) {
      // A zero handle is rejected, so every live File starts with a usable native object.
      if (handle == IntPtr.Zero) {
        throw new ArgumentException("Invalid handle given", "handle");
      }

      _handle = new SafeCvbObjectHandle(handle);
    }

    #region INativeHandle Members

    /// <summary>
    /// This event is raised just before calling the dispose method of this instance.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    public event NativeHandleEventDelegate ObjectDisposing;

    /// <summary>
    /// Gets the native CVB handle.
    /// </summary>
    public IntPtr Handle {
      get { return _handle.NativeHandle; }
    }

    /// <summary>
    /// Returns whether the object is disposed.
    /// </summary>
    public bool IsDisposed {
      // This is the handle's validity, so it becomes true after Dispose and every accessor then
      // throws ObjectDisposedException.
      get { return _handle.IsInvalid; }
    }

    /// <summary>
    /// Releases the resources used by this instance.
    /// </summary>
    /// <param name="disposing">
    /// Set to <c>true</c> if managed resources contained within this instance
    /// should be released also. Set to <c>false</c> if there are no managed
    /// resources contained within this instance.
    /// </param>
    protected virtual void Dispose(bool disposing) {
      // On the finalizer path the handle object is not touched, because it may already have been
      // finalized itself.
      if (disposing) {
        _handle.Dispose();
      }
    }

    /// <summary>
    /// Called by the runtime when the garbage collector is about to remove the instance.
    /// </summary>
    ~File() {
      Dispose(false);
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Releases the resources used by this instance.
    /// </summary>
    public void Dispose() {
      // Exceptions from ObjectDisposing handlers are swallowed so that the native resources are
      // still released.
      try {
        if (ObjectDisposing != null) {
          ObjectDisposing(this);
        }
      } catch {
      }

      // get rid of the unmanaged stuff
      Dispose(true);

      // ensure this instance won't be finalized later on since the resources
      // were already released now
      GC.SuppressFinalize(this);
    }

    #endregion

    /// <summary>
    /// Gets the UID.
    /// </summary>
    /// <value>
    /// A string containing the registry wide unique identifier of the file. It
    /// might be used for all file types, e.g., for ASCII device
    /// configuration files.<br/>
    /// The UID is a one or multiple <value>character expression</value>, where
    /// the character expression has the form:<br/>
    /// <c>VendorPrefix|VendorUID</c><br/>
    ///  In this case the <c>VendorPrefix</c> is xxxxx and the underbar is no part of
    /// the expression. The terms are self-explaining.
    /// The VendorPrefix may have the length between 2 and 7 chars and must
    /// be registered with the EMVA.
    /// The VendorUID should only contain alpha numerical chars plus "_".
    /// An underbar here is assumed to be a seperator for terms.
    /// </value>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public string UID {
      get {
        return GetParamAsString(FileParam.UID);
      }
    }

    /// <summary>
    /// Gets the file type.
    /// </summary>
    /// <value>
    /// A string containing the type of the file.
    /// </value>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public string FileType {
      get {
        return GetParamAsString(FileParam.FileType);
      }
    }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    /// <value>
    /// A string containing the name of the file.<br/>
    /// This is only the name of the file, not the full path or any URL.
    /// It has to start with the VendorPrefix and an underbar (see <see cref="UID"/>).
    /// </value>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public string FileName {
      get {
        return GetParamAsString(FileParam.Name);
      }
    }

    /// <summary>
    /// Gets the namespace.
    /// </summary>
    /// <value>
    /// A string containing the namespace of the file.
    /// </value>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public string Namespace {
      get {
        return GetParamAsString(FileParam.Namespace);
      }
    }

    /// <summary>
    /// Gets the device vendor.
    /// </summary>
    /// <value>
    /// A string containing the vendor name of the device for which the file
    /// should be bound.</value>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public string DeviceVendor {
      get {
        return GetParamAsString(FileParam.DeviceVendor);
      }
    }

    /// <summary>
    /// Gets the device model.
    /// </summary>
    /// <value>
    /// A string containing the model name of the device for which the file should be bound.
    /// </value>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public string DeviceModel {
      get {
        return GetParamAsString(FileParam.DeviceModel);
      }
    }

    /// <summary>
    /// Gets the file version.
    /// </summary>
    /// <value>
    /// A <see cref="Version"/> object containing the file version.
    /// </value>
    /// <seealso cref="SchemaVersion"/>
    /// <exception cref="Evtetix.Cvb.CvbException">
    /// If an error occurred while retrieving the requested information.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public Version Version {
      get {
        // These are three separate native calls, and any one of them failing throws CvbException.
        // Values 1, 2 and 3 give the Version "1.2.3". Version throws ArgumentOutOfRangeException
        // on a negative component.
        int major = GetParamAsInt(FileParam.VersionMajor);
        int minor = GetParamAsInt(FileParam.VersionMinor);
        int subminor = GetParamAsInt(FileParam.VersionSubMinor);

        return new Version(major, minor, subminor);
      }
    }

    /// <summary>
    /// Gets the schema version.
    /// </summary>
    /// <value>
    /// A <see cref="Version"/> object containing the schema version used for
    /// the description file.
    /// </value>
    /// <seealso cref="Version"/>
    /// <exception cref="Evtetix.Cvb.CvbException">
    /// If an error occurred while retrieving the requested information.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public Version SchemaVersion {
      get {
        int major = GetParamAsInt(FileParam.SchemaVersionMajor);
        int minor = GetParamAsInt(FileParam.SchemaVersionMinor);

        // The schema version has only two components. For example, 1 and 1 give "1.1".
        return new Version(major, minor);
      }
    }

    /// <summary>
    /// Gets whether the file is in use.
    /// </summary>
    /// <value>
    /// If this is set to <c>true</c> it's either bound to at least one device
    /// or it is associated to it with one of the links.
    /// </value>
    /// <exception cref="Evtetix.Cvb.CvbException">
    /// If an error occurred while retrieving the requested information.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public bool IsInUse {
      get {
        // Only the exact value 1 counts as in use; any other value reads as false.
        return GetParamAsInt(FileParam.IsInUse) == 1;
      }
    }

    /// <summary>
    /// The full path or URL of the file, read from native code on every access.
    /// </summary>
    public string FilePath {
      get {
        return GetPath();
      }
    }

    /// <summary>
    /// Retrieves the specified parameter as a string.
    /// </summary>
    /// <param name="param">
    /// <see cref="FileParam"/> specifying the desired parameter.
    /// </param>
    /// <returns>
    /// A string containing the specified parameter.
    /// </returns>
    private string GetParamAsString(FileParam param) {
      if (IsDisposed) {
        throw new ObjectDisposedException("File");
      }

      IntPtr length;
      // The first call passes no buffer and only fetches the required length, including the
      // terminator.
      int result = CVRegistryLib.CVRFileGetParamAsString(Handle, (int)param, IntPtr.Zero, out length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error getting string length of {0}", param));
      }

      // A length of zero or less cannot hold even the terminator, so it is treated as an error
      // although the call succeeded.
      if (length.ToInt64() <= 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error determining string length of {0}", param));
      }

      // The capacity is the reported length plus one. For example, a reported length of 9 gives a
      // capacity of 10. ToInt32 throws OverflowException beyond the int range.
      StringBuilder sbResult = new StringBuilder(length.ToInt32() + 1);

      result = CVRegistryLib.CVRFileGetParamAsString(Handle, (int)param, sbResult, ref length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error getting string value of {0}", param));
      }

      return sbResult.ToString();
    }

    /// <summary>
    /// Retrieves the specified parameter as an integer.
    /// </summary>
    /// <param name="param">
    /// <see cref="FileParam"/> specifying the desired parameter.
    /// </param>
    /// <returns>
    /// An int value of the specified parameter.
    /// </returns>
    private int GetParamAsInt(FileParam param) {
      if (IsDisposed) {
        throw new ObjectDisposedException("File");
      }

      int value;
      int result = CVRegistryLib.CVRFileGetParamAsInt(Handle, (int)param, out value);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error getting int value of {0}", param));
      }

      return value;
    }

    /// <summary>
    /// Uses the same two-call length-then-fetch pattern as GetParamAsString, but against the file
    /// path.
    /// </summary>
    private string GetPath() {
      if (IsDisposed) {
        throw new ObjectDisposedException("File");
      }

      IntPtr length;
      int result = CVRegistryLib.CVRFileGetPath(Handle, IntPtr.Zero, out length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          "Error getting string length of path");
      }

      if (length.ToInt64() <= 0) {
        throw CvbException.FromCvbResult(result,
          "Error determining string length of path");
      }

      StringBuilder sbResult = new StringBuilder(length.ToInt32() + 1);

      result = CVRegistryLib.CVRFileGetPath(Handle, sbResult, ref length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          "Error getting string value of path");
      }

      return sbResult.ToString();
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString() {
      // Each line triggers its own native query, so any single failure throws instead of yielding
      // a partial text.
      return
        "Vendor:          " + this.DeviceVendor + Environment.NewLine
        + "Model:           " + this.DeviceModel + Environment.NewLine
        + string.Format("File version:    {0}{1}", this.Version, Environment.NewLine)
        + string.Format("Schema version:  {0}{1}", this.SchemaVersion, Environment.NewLine)
        + "File type:       " + this.FileType + Environment.NewLine
        + "File name:       " + this.FileName + Environment.NewLine
        + "Namespace:       " + this.Namespace + Environment.NewLine;
    }
  }
}
