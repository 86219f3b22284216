using System;
using System.Text;
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;

namespace EditBindings {
  /// <summary>
  /// Parameters of a Link object.
  /// </summary>
  internal enum LinkParam {
    /// <summary>
    /// Each ordinal is passed to native code as the parameter index, so members must not be
    /// reordered and new ones go only at the end.
    /// </summary>
    TLType,
    TLModule,
    DeviceModel,
    DeviceVendor,
    FileID,
    DeviceVersion
  }

  /// <summary>
  /// Encapsulates a Link from the GenApi XML registry.
  /// </summary>
  internal class Link : RegistryObject {

    /// <summary>
    /// Initializes a new instance of the <see cref="Link"/> class.
    /// </summary>
    /// <param name="handle">The handle of the link.</param>
    /// <param name="id">The (internal) ID of the Link.</param>
    /// <param name="parent">The parent registry.</param>
    internal Link(IntPtr handle, int id, Registry parent)
      : base(handle, id, parent) {
    }

    /// <summary>
    /// Gets the TL type of the device for which a file should be made the default.
    /// </summary>
    /// <value>
    /// A string specifying the type of transport layer that is used to access the device.
    /// </value>
    /// <seealso cref="File.FileType"/>
    /// <seealso cref="StandardTLType"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public override string TLType {
      get {
        return GetParamAsString(LinkParam.TLType);
      }
    }

    /// <summary>
    /// Gets the TL module of the file.
    /// </summary>
    /// <value>
    /// A string specifying the transport layer module.
    /// </value>
    /// <seealso cref="M:ModuleType"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public override ModuleType TLModule {
      get {
        string tlModule = GetParamAsString(LinkParam.TLModule);
        // Enum.Parse is case-sensitive and throws ArgumentException when the native text names no
        // ModuleType member.
        return (ModuleType)Enum.Parse(typeof(ModuleType), tlModule);
      }
    }

    /// <summary>
    /// Gets the device model.
    /// </summary>
    /// <value>
    /// A string specifying the model name of the device for which the file should be made the default file.
    /// </value>
    /// <seealso cref="File.DeviceModel"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public override string DeviceModel {
      get {
        return GetParamAsString(LinkParam.DeviceModel);
      }
    }

    /// <summary>
    /// Gets the device vendor.
    /// </summary>
    /// <value>
    /// A string containing the vendor name of the device for which the file should be made the default file.
    /// </value>
    /// <seealso cref="File.DeviceVendor"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public override string DeviceVendor {
      get {
        return GetParamAsString(LinkParam.DeviceVendor);
      }
    }

    /// <summary>
    /// Gets the file ID.
    /// </summary>
    /// <value>
    /// A string specifying the unique id of the GenICam description file that should be made the default.
    /// </value>
    /// <seealso cref="File.UID"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>      
    public override string FileID {
      get {
        return GetParamAsString(LinkParam.FileID);
      }
    }

    /// <summary>
    /// Gets the device version.
    /// </summary>
    /// <value>
    /// A string specifying the version of the device for which the file should be made the default file.
    /// </value>
    /// <seealso cref="File.UID"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>      
    public string DeviceVersion {
      get {
        return GetParamAsString(LinkParam.DeviceVersion);
      }
    }

    /// <summary>
    /// Returns the specified parameter as a string.
    /// </summary>
    /// <param name="param">
    /// Specifies the parameter.
    /// </param>
    /// <returns>
    /// A string containing the parameter value.
    /// </returns>
    private string GetParamAsString(LinkParam param) {
      if (IsDisposed) {
        throw new ObjectDisposedException("Link");
      }

      IntPtr length;
      // This call passes no buffer and only obtains the required length, including the terminating
      // character.
      int result = CVRegistryLib.CVRLinkGetParamAsString(Handle, (int)param, IntPtr.Zero, out length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error getting string length of {0}", param));
      }

      // Zero or less cannot hold even the terminator, so it counts as an error even on a
      // successful call.
      if (length.ToInt64() <= 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error determining string length of {0}", param));
      }

      // The capacity is the reported length plus one. For example, "U3V" reports 4 and gets a
      // capacity of 5. ToInt32 throws OverflowException beyond the int range.
      StringBuilder sbResult = new StringBuilder(length.ToInt32() + 1);

      result = CVRegistryLib.CVRLinkGetParamAsString(Handle, (int)param, sbResult, ref length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error getting string value of {0}", param));
      }

      return sbResult.ToString();
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current link.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents the current link.
    /// </returns>
    public override string ToString() {
      return
        string.Format("Link ID:     {0}{1}", ID, Environment.NewLine)
        + "Vendor:      " + this.DeviceVendor + Environment.NewLine
        + "Model:       " + this.DeviceModel + Environment.NewLine
        + "Version:     " + this.DeviceVersion + Environment.NewLine
        + "File:        " + this.File.FileName;
    }
  }

  /// <summary>
  /// Count and the items are queried from the native registry on every access, never cached.
  /// </summary>
  internal class LinkCollection : RegistryObjectCollection<Link> {
    public LinkCollection(Registry parent) : base(parent){
    }

    public override int Count {
      get {
        if (_registry.IsDisposed) {
          throw new ObjectDisposedException("Registry");
        }

        return CVRegistryLib.CVRLinkCount(_registry.Handle);
      }
    }

    protected override Link GetData(int index) {
      IntPtr handle = CVRegistryLib.CVRLinkGet(_registry.Handle, index);
      if (handle == IntPtr.Zero) {
        throw new Exception(string.Format("Error getting link #{0}", index));
      }

      // The link's ID is the index it was fetched from.
      return new Link(handle, index, _registry);
    }

    public override void Remove(Link data) {
      // Only the native entry is deleted; the Link wrapper passed in stays undisposed.
      int result = CVRegistryLib.CVRLinkDelete(data.Handle);
      if (result < 0) {
        throw CvbException.FromCvbResult(result, "Error deleting link");
      }
    }

    public override Link Add(DiscoveryInformation device, File file) {

      if (file == null) {
        throw new ArgumentNullException("file");
      }

      // A link keys on the device version instead of the serial number, so it applies to every
      // device of that vendor, model and version.
      string deviceVersion = Registry.GetDeviceVersionString(device);

      IntPtr handle = CVRegistryLib.CVRCreateLink(_registry.Handle, 
        device[DiscoveryProperties.InterfaceTLType], 
        new IntPtr(device[DiscoveryProperties.InterfaceTLType].Length), 
        ModuleType.device.ToString(),
        new IntPtr(ModuleType.device.ToString().Length),
        device[DiscoveryProperties.DeviceVendor], 
        new IntPtr(device[DiscoveryProperties.DeviceVendor].Length), 
        device[DiscoveryProperties.DeviceModel],
        new IntPtr(device[DiscoveryProperties.DeviceModel].Length),
        deviceVersion, 
        new IntPtr(deviceVersion.Length), 
        file.Handle
      );

      if (handle == IntPtr.Zero) {
        throw new Exception("Error adding link: " + Registry.GetLastError());
      }

      // Count is queried after creation, so it includes the new link. With 2 links before, the new
      // one gets ID 2.
      return new Link(handle, Count - 1, _registry);
    }
  }
}
