namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Low level register access to a device.
    /// </summary>
    public interface IRegPort : IDeviceInterface
    {
    }
}
