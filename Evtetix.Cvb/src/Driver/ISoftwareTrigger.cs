namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Triggers a device from software.
    /// </summary>
    public interface ISoftwareTrigger : IDeviceInterface
    {
    }
}
