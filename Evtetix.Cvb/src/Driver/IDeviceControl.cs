namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Sends device control commands to the driver.
    /// </summary>
    public interface IDeviceControl : IDeviceInterface
    {
        void SendCommand(DeviceControlCommand command, string value, out string result);

        void SendCommand<Tin, Tout>(DeviceControlCommand command, Tin value, out Tout result)
            where Tin : struct
            where Tout : struct;
    }
}
