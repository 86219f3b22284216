namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Properties of a <see cref="DiscoveryInformation"/> entry; the values are the info commands
    /// of the native discovery list. The members after the blank line are older names of the same
    /// values.
    /// </summary>
    public enum DiscoveryProperties
    {
        AccessToken = 1000,
        DiscoveryLayer = 1001,

        /// <summary>
        /// Addresses of the interface, as "ip mask" pairs separated by spaces.
        /// </summary>
        InterfaceSubNetList = 2000,
        InterfaceMac = 2001,
        InterfaceTLType = 2002,
        InterfaceDisplayName = 2003,
        InterfaceDriverType = 2004,
        InterfaceID = 2005,

        DeviceTransportLayerType = 3000,
        DeviceUsername = 3001,
        DeviceSerialNumber = 3002,
        DeviceMac = 3003,
        DeviceIP = 3004,
        DeviceSubnetMask = 3005,
        DeviceUsbVendorID = 3006,
        DeviceUsbProductID = 3007,
        DeviceVendor = 3008,
        DeviceModel = 3009,
        DeviceTransportLayerID = 3010,
        DeviceAccessStatus = 3011,

        TransportLayerID = 4000,
        TransportLayerPath = 4001,
        TransportLayerVendor = 4002,

        InterfaceIP = InterfaceSubNetList,
        IfaceSubnets = InterfaceSubNetList,
        TlType = InterfaceTLType,
        InterfaceType = InterfaceTLType,
        InterfaceDesc = InterfaceDisplayName,
        InterfaceName = InterfaceID,
        CamUserId = DeviceUsername,
        CamSerialNumber = DeviceSerialNumber,
        HardwareAddress = DeviceMac,
        CamIpAddress = DeviceIP,
        CamSubnetMask = DeviceSubnetMask,
        Vendor = DeviceVendor,
        DeviceVendorName = DeviceVendor,
        Model = DeviceModel,
        DeviceModelName = DeviceModel,
        DeviceID = DeviceTransportLayerID,
        CamAccessStatus = DeviceAccessStatus,
        TLPath = TransportLayerPath
    }
}
