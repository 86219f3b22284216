/*
 * Contract for a collection of opened devices: add, remove, count, collect, enumerate, and a
 * lookup that also returns the stored matching device.
 */
using System.Collections.Generic;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A set of opened devices.
    /// </summary>
    internal interface IDeviceSet
    {
        bool Add(Device device);

        bool Remove(Device device);

        bool Contains(Device deviceToCheck, out Device presentDevice);

        int Count { get; }

        void Collect();

        IEnumerable<Device> GetDevices();
    }
}
