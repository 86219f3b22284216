namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Size and offset of the acquired area of the sensor.
    /// </summary>
    public interface IImageRect : IDeviceInterface
    {
        Size2D SensorSize { get; }

        Point2D Offset { get; set; }

        Size2D Size { get; }

        void Update(DeviceUpdateMode mode);

        void ChangeSize(Size2D newSize, DeviceUpdateMode mode);
    }
}
