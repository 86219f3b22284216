using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Driver
{
  /// <summary>
  /// Provides a notify dictionary from the device class.
  /// </summary>
  [DebuggerTypeProxy(typeof (NotifyDictionaryDebugView))]
  [DebuggerDisplay("Count = {Count}")]
  public sealed class NotifyDictionary : ReadOnlyDictionaryBase<int, INotifyObservable>, IDisposable
  {
    /// <summary>
    /// A device disconnect event absolute notification.
    /// </summary>
    public const int DeviceDisconnected = 0x02;
    /// <summary>
    /// A device reconnect event absolute notification.
    /// </summary>
    public const int DeviceReconnect = 0x03;
    /// <summary>
    /// A device image geometry changed event absolute notification.
    /// </summary>
    public const int DeviceImageGeometryChanged = 0x04;
    /// <summary>
    /// A new MetaData ready event absolute notification.
    /// </summary>
    public const int NewMetaData = 0x05;

    /// <summary>
    /// Holds one observable per event the device supports, keyed by its event ID.
    /// </summary>
    internal NotifyDictionary(Device device)
      : base(new Dictionary<int, INotifyObservable>())
    {
      var num = StandardProcessing((out IntPtr count) => DriverLib.NOGetNumSupported(device.Handle, out count)).ToInt32();
      for (var i = 0; i < num; i++)
      {
        var observable = new NotifyObservable(device, i);
        Dictionary[observable.ID] = observable;
      }
    }

    ~NotifyDictionary()
    {
      Dispose(false);
    }

    /// <summary>
    /// Destroys all managed and unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // The finalizer path does nothing; each observable only unregisters on an explicit Dispose.
      if (!disposing)
        return;

      // Disposes each observable, which unregisters any active callback, before the entries are
      // cleared.
      foreach (var val in Values)
        val.Dispose();

      Dictionary.Clear();
    }
  }
}
