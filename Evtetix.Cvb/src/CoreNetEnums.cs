using System;

namespace Evtetix.Cvb
{

  /// <summary>
  ///<para>This enumeration type defines allowed flags values for the devices discovery.</para>
  /// </summary>
  [Flags]
  public enum DiscoverFlags
  {
    /// <summary>
    ///<para>Discovers all visible, accessible and valid devices up to maximum design present in all transport layers and all video input stacks in the whole system.</para>
    /// </summary>
    FindAll = 0x00000000,

    /// <summary>
    ///<para>Add non selectable devices.</para>
    /// </summary>
    IncludeEmpty = 0x00000001,

    /// <summary>
    ///<para>Limites discovery scan to the <see cref="System"/> level. That is, discovery will <em>not</em> be extended to video inputs, transport layers, interfaces, devices and streams.</para>
    /// </summary>
    UpToLevelSystem = 0x00000002,

    /// <summary>
    ///<para>Limites discovery scan to the <see cref="VideoInput"/> level and above. That is, discovery will <em>not</em> be extended to transport layers, interfaces, devices and streams.</para>
    /// </summary>
    UpToLevelVin = 0x00000004,

    /// <summary>
    ///<para>Limites discovery scan to the <see cref="TransportLayer"/> level and above. That is, discovery will <em>not</em> be extended to interfaces, devices and streams.</para>
    /// </summary>
    UpToLevelTL = 0x00000006,

    /// <summary>
    ///<para>Limites discovery scan to the <see cref="Interface"/> level and above. That is, discovery will <em>not</em> be extended to devices and streams.</para>
    /// </summary>
    UpToLevelInterface = 0x00000008,

    /// <summary>
    ///<para>Limites discovery scan to the <see cref="Device"/> level and above. That is, discovery will <em>not</em> be extended to streams.</para>
    /// </summary>
    UpToLevelDevice = 0x0000000A,

    /// <summary>
    ///<para>Limites discovery scan to the <see cref="Stream"/> level.</para>
    /// </summary>
    UpToLevelStream = 0x0000000C,

    /// <summary>
    ///<para>Ignore video inputs.</para>
    /// </summary>
    IgnoreVins = 0x00000100,

    /// <summary>
    ///<para>Ignore transport layers.</para>
    /// </summary>
    IgnoreTLs = 0x00000200,

    /// <summary>
    ///<para>Ignore GigE Vision standard GigE Vision discovery.</para>
    /// </summary>
    IgnoreGevSD = 0x00000400,

    /// <summary>
    ///<para>Ignore GigE Vision standard Filter driver discovery.</para>
    /// </summary>
    IgnoreGevFD = 0x00000800,

    /// <summary>
    ///<para>Promote inaccesssible devices to the device list.</para>
    /// </summary>
    IncludeInaccessible = 0x00001000,

    /// <summary>
    ///<para>Promote MockTL devices to the device list.</para>
    /// </summary>
    IncludeMockTL = 0x00002000,

    /// <summary>
    ///<para>Older name: generic (transport layer) devices only, i.e. <see cref="IgnoreVins"/>.</para>
    /// </summary>
    ForceGeneric = IgnoreVins,

    /// <summary>
    ///<para>Older name: the interfaces of the PC, i.e. <see cref="UpToLevelInterface"/> without video inputs.</para>
    /// </summary>
    Pcif = UpToLevelInterface | IgnoreVins,

    /// <summary>
    ///<para>Older name: cameras, i.e. <see cref="UpToLevelDevice"/>.</para>
    /// </summary>
    Cameras = UpToLevelDevice,
  }

  /// <summary>
  ///<para>This enumeration type defines the update-mode of a device.</para>
  /// </summary>
  public enum DeviceUpdateMode
  {
    /// <summary>
    ///<para>Update the device image to make it ready for access. Postpone acquisition start.</para>
    /// </summary>
    UpdateDeviceImage = 0,

    /// <summary>
    ///<para>This value is obsolete and not available.</para>
    /// </summary>
    NewDeviceImage = 1
  }

  /// <summary>
  ///<para>This enumeration type defines the conversion mode types.</para>
  /// </summary>
  public enum ConversionMode
  {
    /// <summary>
    ///<para>Automatically determine transformation from the supplied coordinate systems.</para>
    /// </summary>
    Automatic = 0
  }

  /// <summary>
  ///<para>This enumeration type defines the type of coordinate system.</para>
  /// </summary>
  public enum CoordinateSystemType
  {
    /// <summary>
    ///<para>Pixel coordinates relate to texel centers in GenICam convention.</para>
    /// </summary>
    PixelCoordinates = 0,

    /// <summary>
    ///<para>Image coordinates relate to pixel edges in OpenCV and IDL convention.</para>
    /// </summary>
    ImageCoordinates = 1,
  }

  /// <summary>
  /// Internal only, so it is not part of the public enumerations above.
  /// </summary>
  internal enum DownSampleMode
  {
    /// <summary>
    ///<para>Reduce the size of the pixel matrix by a specified factor.</para>
    /// </summary>
    ByFactor = 0,

    /// <summary>
    ///<para>Reduce the size of the pixel matrix by randomly removing pixels.</para>
    /// </summary>
    RemoveRandomly = 1
  }

}
