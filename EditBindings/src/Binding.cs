using System;
using System.Text;
using Evtetix.Cvb;

namespace EditBindings {
  /// <summary>
  /// Parameters of a Binding object.
  /// </summary>
  internal enum BindingParam {
    /// <summary>
    /// The member order is part of the native contract: each value is cast to int and passed as the
    /// parameter index, so members must not be reordered and new ones go only at the end.
    /// </summary>
    TLType,
    TLModule,
    DeviceModel,
    DeviceVendor,
    FileID,
    DeviceUID
  }

  /// <summary>
  /// Encapsulates a Binding from the GenApi XML registry.
  /// </summary>
  internal class Binding : RegistryObject {

    /// <summary>
    /// Initializes a new instance of the <see cref="Binding"/> class.
    /// </summary>
    /// <param name="handle">The handle of the binding.</param>
    /// <param name="id">The (internal) ID of the Binding.</param>
    /// <param name="parent">The parent registry.</param>
    internal Binding(IntPtr handle, int id, Registry parent)
      : base(handle, id, parent) {
    }

    /// <summary>
    /// Gets the TL type of the device for which files should be bound.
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
        return GetParamAsString(BindingParam.TLType);
      }
    }
    
    /// <summary>
    /// Gets the TL module of the file.
    /// </summary>
    /// <value>
    /// A string specifying the transport layer module.
    /// </value>
    /// <seealso cref="ModuleType"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public override ModuleType TLModule {
      get {
        string tlModule = GetParamAsString(BindingParam.TLModule);
        // Enum.Parse is case-sensitive and throws ArgumentException if the native text names no
        // ModuleType member.
        return (ModuleType)Enum.Parse(typeof(ModuleType), tlModule);
      }
    }

    /// <summary>
    /// Gets the device model.
    /// </summary>
    /// <value>
    /// A string specifying the model name of the device for which the file should be bound.
    /// </value>
    /// <seealso cref="File.DeviceModel"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public override string DeviceModel {
      get {
        return GetParamAsString(BindingParam.DeviceModel);
      }
    }

    /// <summary>
    /// Gets the device vendor.
    /// </summary>
    /// <value>
    /// A string containing the vendor name of the device for which the file should be bound.
    /// </value>
    /// <seealso cref="File.DeviceVendor"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public override string DeviceVendor {
      get {
        return GetParamAsString(BindingParam.DeviceVendor);
      }
    }

    /// <summary>
    /// Gets the file ID.
    /// </summary>
    /// <value>
    /// A string specifying the unique id of the GenICam description file to be bound.
    /// </value>
    /// <seealso cref="File.UID"/>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>      
    public override string FileID {
      get {
        return GetParamAsString(BindingParam.FileID);
      }
    }

    /// <summary>
    /// Gets the device UID.
    /// </summary>
    /// <value>
    /// A string specifying the serial number of the device.
    /// </value>
    /// <exception cref="ObjectDisposedException">
    /// If the object was already disposed off.
    /// </exception>
    public string DeviceUID {
      get {
        return GetParamAsString(BindingParam.DeviceUID);
      }
    }

    /// <summary>
    /// Gets the specified parameter as a string.
    /// </summary>
    /// <param name="param">
    /// <see cref="BindingParam"/> specifying the parameter.
    /// </param>
    /// <returns>
    /// A string containing the contents of the specified parameter.
    /// </returns>
    private string GetParamAsString(BindingParam param) {
      if (IsDisposed) {
        throw new ObjectDisposedException("Binding");
      }

      IntPtr length;
      // This first call, with no buffer, only asks for the required length, which includes the
      // terminating character.
      int result = CVRegistryLib.CVRBindingGetParamAsString(Handle, (int)param, IntPtr.Zero, out length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error getting string length of {0}", param));
      }

      // A length of zero or less cannot hold even the terminator, so it is treated as an error
      // even though the call itself succeeded.
      if (length.ToInt64() <= 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error determining string length of {0}", param));
      }

      // The capacity is one more than the reported length. For example, "GEV" reports 4 and gets a
      // capacity of 5. ToInt32 throws OverflowException if the length exceeds the int range.
      StringBuilder sbResult = new StringBuilder(length.ToInt32() + 1);

      // The length goes in by ref as the buffer size the native side may fill.
      result = CVRegistryLib.CVRBindingGetParamAsString(Handle, (int)param, sbResult, ref length);
      if (result < 0) {
        throw CvbException.FromCvbResult(result,
          string.Format("Error getting string value of {0}", param));
      }

      return sbResult.ToString();
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current binding.
    /// </summary>
    /// <returns>
    /// A string that represents the current binding.
    /// </returns>
    public override string ToString() {
      // Every field is read live from the native registry, so this throws once the binding is
      // disposed or a lookup fails.
      return
        string.Format("Binding ID:  {0}{1}", ID, Environment.NewLine)
        + "Vendor:      " + this.DeviceVendor + Environment.NewLine
        + "Model:       " + this.DeviceModel + Environment.NewLine
        + "Device UID:  " + this.DeviceUID + Environment.NewLine
        + "File:        " + this.File.FileName;
    }
  }

  /// <summary>
  /// Count and the items are read from the native registry on each access, so they reflect changes
  /// made through any handle.
  /// </summary>
  internal class BindingCollection : RegistryObjectCollection<Binding> {
    public BindingCollection(Registry parent)
      :base(parent){
    }

    public override int Count {
      get {
        if (_registry.IsDisposed) {
          throw new ObjectDisposedException("Registry");
        }

        return CVRegistryLib.CVRBindingCount(_registry.Handle);
      }
    }

    protected override Binding GetData(int index) {
      IntPtr handle = CVRegistryLib.CVRBindingGet(_registry.Handle, index);
      if (handle == IntPtr.Zero) {
        throw new Exception(string.Format("Error getting binding #{0}", index));
      }

      // The ID is the position the binding was fetched from.
      return new Binding(handle, index, _registry);
    }

    public override void Remove(Binding data) {
      // Only the native entry is deleted; the Binding wrapper passed in is not disposed.
      int result = CVRegistryLib.CVRBindingDelete(data.Handle);
      if (result < 0) {
        throw CvbException.FromCvbResult(result, "Error deleting binding");
      }
    }

    public override Binding Add(Evtetix.Cvb.Driver.DiscoveryInformation device, File file) {

      if (file == null) {
        throw new ArgumentNullException("file");
      }

      // The device serial number fills the UID slot, so a binding targets one specific device; the
      // module is always "device".
      IntPtr handle = CVRegistryLib.CVRCreateBinding(_registry.Handle,
        device[Evtetix.Cvb.Driver.DiscoveryProperties.InterfaceTLType],
        new IntPtr(device[Evtetix.Cvb.Driver.DiscoveryProperties.InterfaceTLType].Length),
        ModuleType.device.ToString(),
        new IntPtr(ModuleType.device.ToString().Length),
        device[Evtetix.Cvb.Driver.DiscoveryProperties.DeviceVendor],
        new IntPtr(device[Evtetix.Cvb.Driver.DiscoveryProperties.DeviceVendor].Length),
        device[Evtetix.Cvb.Driver.DiscoveryProperties.DeviceModel],
        new IntPtr(device[Evtetix.Cvb.Driver.DiscoveryProperties.DeviceModel].Length),
        device[Evtetix.Cvb.Driver.DiscoveryProperties.DeviceSerialNumber],
        new IntPtr(device[Evtetix.Cvb.Driver.DiscoveryProperties.DeviceSerialNumber].Length),
        file.Handle
      );

      if (handle == IntPtr.Zero) {
        throw new Exception("Error adding binding: " + Registry.GetLastError());
      }

      // Count is read again after creation, so it already includes the new entry. With 3 bindings
      // before, the new one gets ID 3.
      return new Binding(handle, this.Count - 1, _registry);
    }

  }
}
