using System;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// One notification event of a device.
    /// </summary>
    public interface INotifyObservable : IDeviceInterface, IDisposable
    {
        event EventHandler<NotifyEventArgs> Event;
    }
}
