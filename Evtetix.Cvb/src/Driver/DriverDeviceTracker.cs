using System;
using System.Collections.Generic;
using System.Linq;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Driver {
  /// <summary>
  /// Tracks all opened devices.
  /// </summary>
  /// <remarks>
  /// It's purpose is to manage multiple accesses to the same device, what is generally not supported in the driver and may lead to severe problems.
  /// Therefore all devices opened by <see cref="DeviceFactory.Open"/> are added to this collection.
  /// An exception is thrown if a device is already opened which should be opened another time.
  /// This raises the results that also if the opened devices are separately reindexed, they are still unique and managable.
  /// For example one can open the same file multiple times by simply accessing the file with a different index.
  /// </remarks>
  internal class DriverDeviceTracker : IDeviceSet {

    /// <summary>
    /// Definition of all driver guids with corresponding device sets.
    /// </summary>
    private static readonly Dictionary<Guid, IDeviceSet> drivers_;

    /// <summary>
    /// Initializes static members of <see cref="DriverDeviceTracker"/> class.
    /// </summary>
    static DriverDeviceTracker () {
      // The driver table is static, so all tracker instances share the same opened devices, while
      // the Added and Removed events belong to each instance.
      drivers_ = new Dictionary<Guid, IDeviceSet>();
    }

    /// <summary>
    /// Occurs when a device is added to the set.
    /// </summary>
    /// <remarks>
    /// This event is triggered after the item has been added.
    /// </remarks>
    public event EventHandler<DeviceEventArgs> Added;

    /// <summary>
    /// Raises the <see cref="Added"/> event.
    /// </summary>
    protected void RaiseAdded (Device device) {
      // Copying the handler first keeps a concurrent unsubscribe from nulling it between the check
      // and the call.
      var handler = this.Added;
      if (handler != null) {
        handler(this, new DeviceEventArgs(device));
      }
    }

    /// <summary>
    /// Occurs when a device is removed from the set.
    /// </summary>
    /// <remarks>
    /// This event is triggered after the item has been removed.
    /// </remarks>
    public event EventHandler<DeviceEventArgs> Removed;

    /// <summary>
    /// Raises the <see cref="Removed"/> event.
    /// </summary>
    protected void RaiseRemoved (Device device) {
      var handler = this.Removed;
      if (handler != null) {
        handler(this, new DeviceEventArgs(device));
      }
    }

    /// <summary>
    /// Returns an enumeration of all devices in the set.
    /// </summary>
    public IEnumerable<Device> GetDevices () {
      // Each per-driver set returns a list snapshot while the table lock is held; Concat only
      // chains those lists, so enumerating the result later does not touch the table.
      IEnumerable<Device> result = Enumerable.Empty<Device>();
      lock (drivers_) {
        foreach (var d in drivers_.Values) {
          result = result.Concat(d.GetDevices());
        }
      }
      return result;
    }

    /// <summary>
    /// Tries to add a device to the collection.
    /// </summary>
    /// <param name="device">Device to be added.</param>
    /// <returns>True if the device could be added.
    /// False is returned if the device is already existing.</returns>
    public bool Add (Device device) {
      var driverGuid = device.DriverGuid;
      IDeviceSet vinSet;
      lock (drivers_) {
        // The set type is fixed by the first device seen for a driver guid: a VinDevice gets a set
        // keyed by connection information, anything else a set keyed by resource locator. Later
        // devices with that guid always go into the same set.
        if (!drivers_.TryGetValue(driverGuid, out vinSet)) {
          if (device is VinDevice) {
            vinSet = new VinDriverDeviceSet();
          }
          else {
            vinSet = new FileDriverDeviceSet();
          }
          drivers_.Add(driverGuid, vinSet);
        }
      }
      // The inner add runs outside the table lock, and Added fires only when the inner set
      // accepted the device.
      if (vinSet.Add(device)) {
        this.RaiseAdded(device);
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// Tries to remove a device from the collection.
    /// </summary>
    /// <param name="device">Device to be removed.</param>
    /// <returns>True if the device could be removed.</returns>
    public bool Remove (Device device) {
      IDeviceSet vinSet;
      lock (drivers_) {
        // An unknown guid means nothing was ever added for this driver, so no Removed event is
        // raised.
        if (!drivers_.TryGetValue(device.DriverGuid, out vinSet)) {
          // device not existing
          return false;
        }
      }
      if (vinSet.Remove(device)) {
        this.RaiseRemoved(device);
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// Returns the number of devices in the set.
    /// </summary>
    public int Count {
      get {
        var count = 0;
        lock (drivers_) {
          // The sum includes entries whose devices were collected but not yet purged by Collect.
          foreach (var v in drivers_.Values) {
            count += v.Count;
          }
        }
        return count;
      }
    }

    /// <summary>
    /// Verifies whether a specific device is present in the collection,
    /// and outputs it if available.
    /// </summary>
    /// <param name="deviceToCheck">Device to check.</param>
    /// <param name="presentDevice">Output device.</param>
    /// <returns>True if the specified device is present, false otherwise.</returns>
    public bool Contains (Device deviceToCheck, out Device presentDevice) {
      IDeviceSet vinSet;
      lock (drivers_) {
        if (!drivers_.TryGetValue(deviceToCheck.DriverGuid, out vinSet)) {
          presentDevice = null;
          return false;
        }
      }
      return vinSet.Contains(deviceToCheck, out presentDevice);
    }

    /// <summary>
    /// Removes all released devices from the set.
    /// </summary>
    public void Collect () {
      // Each set takes its own lock while the table lock is held.
      lock (drivers_) {
        foreach (var v in drivers_.Values) {
          v.Collect();
        }
      }
    }
  }
}
