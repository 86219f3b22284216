namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Size and offset of the acquired area of the sensor.
    /// </summary>
    public interface IImageRect : IDeviceInterface
    {
        void Update(DeviceUpdateMode mode);
    }
}
