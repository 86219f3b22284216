namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Operation part of a <see cref="DeviceControlCommand"/>; the values use only the top 4 bits.
    /// </summary>
    public enum DeviceControlOperation : uint
    {
        Get = 0,
        Set = 0x10000000,
        GetMinimum = 0x20000000,
        GetMaximum = 0x30000000,
        Verify = 0x40000000
    }
}
