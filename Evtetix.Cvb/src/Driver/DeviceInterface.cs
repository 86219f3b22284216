namespace Evtetix.Cvb.Driver
{
    public interface IDeviceInterface
    {
        /// <summary>
        /// Gets the parent <see cref="Device"/>.
        /// </summary>
        Device Parent { get; }
    }

    /// <summary>
    /// Shared base for the device facets. It only keeps the parent device; disposal checks are left
    /// to each member.
    /// </summary>
    internal abstract class DeviceInterfaceBase : IDeviceInterface
    {
        public DeviceInterfaceBase(Device device)
        {
            Parent = device;
        }

        /// <summary>
        /// Gets the parent <see cref="Device"/>.
        /// </summary>
        public Device Parent { get; private set; }
    }
}
