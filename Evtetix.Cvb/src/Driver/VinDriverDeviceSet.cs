using System;
using System.Collections.Generic;
using System.Linq;

namespace Evtetix.Cvb.Driver {
  /// <summary>
  /// Encapsulates opened Vin devices.
  /// </summary>
  /// <remarks>
  /// Additional unit designations are sorted by their IDs.
  /// </remarks>
  internal class VinDriverDeviceSet : IDeviceSet {

    /// <summary>
    /// Helper comparer class.
    /// </summary>
    private class KeyComparer : IComparer<VinConnectionInformation> {
      /// <summary>
      /// Keys are ordered by their text form, so two connection infos with the same text count as
      /// the same device even when they are different objects.
      /// </summary>
      public int Compare (VinConnectionInformation lhs, VinConnectionInformation rhs) {
        return ToComparableText(lhs).CompareTo(ToComparableText(rhs));
      }

      /// <summary>
      /// A null info maps to an empty string and so sorts before every other key.
      /// </summary>
      private static string ToComparableText(VinConnectionInformation info) {
        if (info == null) {
          return String.Empty;
        }
        else if (info.AccessToken != null) {
          return info.AccessToken; // e.g. for FireWire devices
        }
        else {
          // Board and port are packed into one five-digit text, e.g. board 2, port 3 gives 2003,
          // written as "02003".
          return (info.CurrentBoard * 1000 + info.CurrentPort).ToString("00000"); // e.g. for Frame Grabber
        }
      }
    }

    /// <summary>
    /// VIN connection information by VIN device object.
    /// </summary>
    private readonly SortedList<VinConnectionInformation, WeakReference> devices_;

    /// <summary>
    /// Initialises a new instance of <see cref="VinDriverDeviceSet"/>.
    /// </summary>
    public VinDriverDeviceSet() {
      this.devices_ = new SortedList<VinConnectionInformation, WeakReference>(new KeyComparer());
    }

    /// <summary>
    /// Tries to add a device.
    /// </summary>
    /// <param name="device">Device to be added.</param>
    /// <returns>True if the device could be added.
    /// False is returned if the device is already existing.</returns>
    public bool Add (Device device) {
      // The device must be a VinDevice; the key is its connection information, not the device
      // object itself.
      var vinConnectionInformation = (device as VinDevice).VinConnectionInformation;
      lock (this.devices_) {
        WeakReference weak;
        // An entry whose target has been garbage collected frees its key for a new device; a
        // disposed device that is still reachable keeps blocking it.
        if (this.devices_.TryGetValue(vinConnectionInformation, out weak)) {
          if (weak.IsAlive) {
            // device already existing
            return false;
          }
          else {
            // not used anymore
            this.devices_[vinConnectionInformation] = new WeakReference(device);
          }
        }
        else {
          // new
          this.devices_.Add(vinConnectionInformation, new WeakReference(device));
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

      var vinDevice = device as VinDevice;
      // Removes only when this device is among the live targets; its own connection information is
      // then the key of its entry.
      lock (this.devices_) {

        // not used anymore?
        if (this.devices_.Values.
            Select((d) => {
              return d.Target as VinDevice;
            }).FirstOrDefault((d) => {
              return vinDevice == d;
            }) != null) {

          // remove existing device
          return this.devices_.Remove(vinDevice.VinConnectionInformation);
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

      var vinDeviceToCheck = deviceToCheck as VinDevice;
      WeakReference weakDevice;
      bool found;
      lock (this.devices_) {
        found = this.devices_.TryGetValue(vinDeviceToCheck.VinConnectionInformation, out weakDevice);
      }
      if (found) {

        presentDevice = weakDevice.Target as Device;
        // A reachable but disposed target is dropped here; a collected target yields null and
        // leaves its entry for Collect or a later Add to replace.
        if (presentDevice != null && presentDevice.IsDisposed) {

          // remove collected object
          lock (this.devices_) {
            this.devices_.Remove(vinDeviceToCheck.VinConnectionInformation);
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
        // Dead keys are gathered first because the sorted list cannot be changed while it is being
        // enumerated.
        var deadKeys = new List<VinConnectionInformation>();
        foreach (var kv in this.devices_) {
          if (!kv.Value.IsAlive) {
            deadKeys.Add(kv.Key);
          }
        }
        foreach (var key in deadKeys) {

          this.devices_.Remove(key);
        }
        // Shrinks the capacity left over after the removals.
        this.devices_.TrimExcess();
      }
    }

    /// <summary>
    /// Returns an enumeration of all devices in the set.
    /// </summary>
    public IEnumerable<Device> GetDevices () {
      lock (this.devices_) {
        // ToList builds the snapshot inside the lock, so callers can enumerate it without holding
        // the lock.
        return this.devices_.Values.
          Select((d) => d.Target as Device).
          Where((d) => d != null && !d.IsDisposed).
          ToList();
      }
    }
  }
}
