using System.Collections.Specialized;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// General purpose inputs and outputs of a device.
    /// </summary>
    public interface IDigitalIO : IDeviceInterface
    {
        int InputCount { get; }

        int OutputCount { get; }

        bool ReadInputBit(int port);

        BitVector32 ReadInputGroup(int group);

        bool ReadOutputBit(int port);

        BitVector32 ReadOutputGroup(int group);

        void WriteOutputBit(int port, bool value);

        void WriteOutputGroup(int group, BitVector32 value);

        void WriteOutputGroup(int group, BitVector32 value, BitVector32 mask);
    }
}
