using System.Collections.Specialized;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// General purpose inputs and outputs of a device.
    /// </summary>
    public interface IDigitalIO : IDeviceInterface
    {
        BitVector32 ReadInputGroup(int group);

        BitVector32 ReadOutputGroup(int group);

        void WriteOutputGroup(int group, BitVector32 value);
    }
}
