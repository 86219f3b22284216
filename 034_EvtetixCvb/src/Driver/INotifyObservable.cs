using System;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// One notification event of a device.
    /// </summary>
    public interface INotifyObservable : IDeviceInterface, IDisposable
    {
        string Description { get; }

        bool IsAvailable { get; }

        int ID { get; }

        event EventHandler<NotifyEventArgs> Event;
    }
}
