namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Triggers a device from software.
    /// </summary>
    public interface ISoftwareTrigger : IDeviceInterface
    {
        void Send();

        void Send(int id);
    }
}
