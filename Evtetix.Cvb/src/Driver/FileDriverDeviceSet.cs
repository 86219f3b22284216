using System;
using System.Collections.Generic;
using System.Linq;

namespace Evtetix.Cvb.Driver {
  /// <summary>
  /// Encapsulates opened file devices.
  /// </summary>
  /// <remarks>
  /// Additional unit designations are sorted lexically by their resource path.
  /// </remarks>
  internal class FileDriverDeviceSet : IDeviceSet {

    /// <summary>
    /// Resource path by device object.
    /// </summary>
    private readonly SortedList<string, WeakReference> devices_;

    /// <summary>
    /// Initialises a new instance of <see cref="FileDriverDeviceSet"/>.
    /// </summary>
    public FileDriverDeviceSet () {
      // The default string comparer is case-sensitive, so resource locators that differ only in
      // case are tracked as different devices.
      this.devices_ = new SortedList<string, WeakReference>();
    }

    /// <summary>
    /// Tries to add a device.
    /// </summary>
    /// <param name="device">Device to be added.</param>
    /// <returns>True if the device could be added.
    /// False is returned if the device is already existing.</returns>
    public bool Add (Device device) {
      // The resource locator text alone identifies the device; the same file reached through a
      // different locator text is a separate entry.
      var resourcePath = device.ResourceLocator;
      lock (this.devices_) {
        WeakReference weak;
        // An entry whose target has been garbage collected frees its key; a disposed device that
        // is still reachable keeps blocking it.
        if (this.devices_.TryGetValue(resourcePath, out weak)) {
          if (weak.IsAlive) {
            // device already existing
            return false;
          }
          else {
            // not used anymore
            this.devices_[resourcePath] = new WeakReference(device);
          }
        }
        else {
          // new
          this.devices_.Add(resourcePath, new WeakReference(device));
        }
      }
      return true;
    }

    /// <summary>
    /// Tries to remove a device.
    /// </summary>
    /// <param name="device">Device to be removed.</param>
    /// <returns>True if the device could be removed.</returns>
    public bool Remove (Device device) {
      // Removes only when this device is among the live targets, then removes the entry by its
      // resource locator.
      lock (this.devices_) {

        // not used anymore?
        if (this.devices_.Values.
            Select((d) => {
              return d.Target as Device;
            }).FirstOrDefault((d) => {
              return device == d;
            }) != null) {

          // remove existing device
          return this.devices_.Remove(device.ResourceLocator);
        }
      }
      return false;
    }

    /// <summary>
    /// Verifies whether a specific device is present in the collection,
    /// and outputs it if available.
    /// </summary>
    /// <param name="deviceToCheck">Device to check.</param>
    /// <param name="presentDevice">Output device.</param>
    /// <returns>True if the specified device is present, false otherwise.</returns>
    public bool Contains (Device deviceToCheck, out Device presentDevice) {

      WeakReference weakDevice;
      bool found;
      lock (this.devices_) {
        found = this.devices_.TryGetValue(deviceToCheck.ResourceLocator, out weakDevice);
      }
      if (found) {
        presentDevice = weakDevice.Target as Device;
        // A reachable but disposed target is dropped here; a collected target yields null and
        // leaves its entry for Collect or a later Add.
        if (presentDevice != null && presentDevice.IsDisposed) {

          // remove collected object
          lock (this.devices_) {
            this.devices_.Remove(deviceToCheck.ResourceLocator);
          }
          presentDevice = null;
        }
        return presentDevice != null;
      }
      else {

        presentDevice = null;
        return false;
      }
    }

    /// <summary>
    /// Returns the number of devices in the set.
    /// </summary>
    public int Count {
      get {
        lock (this.devices_) {
          return this.devices_.Count;
        }
      }
    }

    /// <summary>
    /// Removes all released devices from the set.
    /// </summary>
    public void Collect () {
      lock (this.devices_) {
        // Dead keys are gathered first because the sorted list cannot be changed during
        // enumeration.
        var deadKeys = new List<string>();
        foreach (var kv in this.devices_) {
          if (!kv.Value.IsAlive) {
            deadKeys.Add(kv.Key);
          }
        }
        foreach (var key in deadKeys) {

          this.devices_.Remove(key);
        }
        this.devices_.TrimExcess();
      }
    }

    /// <summary>
    /// Returns an enumeration of all devices in the set.
    /// </summary>
    public IEnumerable<Device> GetDevices () {
      lock (this.devices_) {
        // The snapshot is built inside the lock, so callers enumerate it without holding the lock.
        return this.devices_.Values.
          Select((d) => d.Target as Device).
          Where((d) => d != null && !d.IsDisposed).
          ToList();
      }
    }
  }
}
