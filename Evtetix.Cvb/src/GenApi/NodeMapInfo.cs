namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Info selector cast to int for the native NMInfoAs* calls, so the numbers must stay as they are.
    /// </summary>
    internal enum NodeMapInfo
        : int
    {
        Vendor = 0,
        Model = 1,
        SchemaVersionMajor = 2,
        SchemaVersionMinor = 3,
        SchemaVersionSubMinor = 4,
        DeviceVersionMajor = 5,
        DeviceVersionMinor = 6,
        DeviceVersionSubMinor = 7,
        Namespace = 8,
        Tooltip = 11
    }
}
