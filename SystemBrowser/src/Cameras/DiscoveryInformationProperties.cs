/*
 * Wraps one DiscoveryInformation and exposes selected discovery properties as strings, each null
 * when TryGetProperty finds no value. GetAllAvailable turns the non-null ones into
 * DiscoveryInfoViewModel name and value rows in a fixed order, with the two interface rows first.
 */
using SystemBrowser.MVVM;
using Evtetix.Cvb.Driver;
using System.Collections.Generic;

namespace SystemBrowser.Cameras
{
    class DiscoveryInformationProperties : ViewModelBase
    {
        public DiscoveryInformationProperties(DiscoveryInformation di)
        {
            DiscoveryInformation = di;
        }

        /// <summary>
        /// Private and set only by the constructor; every getter reads from it on each access, so
        /// nothing is cached.
        /// </summary>
        DiscoveryInformation DiscoveryInformation { get; set; }

        /// <summary>
        /// With onlyDeviceSpecific true the interface name and TL type rows are left out; a device
        /// with only vendor and IP known returns two rows, "Vendor" then "IP".
        /// </summary>
        public List<DiscoveryInfoViewModel> GetAllAvailable(bool onlyDeviceSpecific)
        {
            var allAvailableInfos = new List<DiscoveryInfoViewModel>();

            if (!onlyDeviceSpecific)
            {
                AddIfNotNull(allAvailableInfos, "Interface name", InterfaceName);
                AddIfNotNull(allAvailableInfos, "Interface TL type", InterfaceTLType);
            }
            AddIfNotNull(allAvailableInfos, "Vendor", Vendor);
            AddIfNotNull(allAvailableInfos, "Model", Model);
            AddIfNotNull(allAvailableInfos, "Serial number", SerialNumber);
            AddIfNotNull(allAvailableInfos, "Device ID", DeviceID);
            AddIfNotNull(allAvailableInfos, "Access status", AccessStatus);
            AddIfNotNull(allAvailableInfos, "Interface", Interface);
            AddIfNotNull(allAvailableInfos, "TL", TL);
            AddIfNotNull(allAvailableInfos, "MAC", MAC);
            AddIfNotNull(allAvailableInfos, "IP", IP);

            return allAvailableInfos;
        }

        /// <summary>
        /// Only null is filtered, so an empty string still produces a row.
        /// </summary>
        private void AddIfNotNull(List<DiscoveryInfoViewModel> list, string name, string value)
        {
            if (value != null)
                list.Add(new DiscoveryInfoViewModel(name, value));
        }

        public string InterfaceName
        {
            get
            {
                // Returns null rather than throwing when the property is absent; each getter below
                // follows this pattern with its own property.
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.InterfaceName, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string InterfaceTLType
        {
            get
            {
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.TlType, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string Vendor
        {
            get
            {
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.DeviceVendorName, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string Model
        {
            get
            {
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.DeviceModelName, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string SerialNumber
        {
            get
            {
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.DeviceSerialNumber, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string DeviceID
        {
            get
            {
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.DeviceID, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string AccessStatus
        {
            get
            {
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.DeviceAccessStatus, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string Interface
        {
            get
            {
                // Reads InterfaceDesc, the value whose "FD::" or "SD::" prefix
                // DiscoveryInformationHelper uses to pick the driver type.
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.InterfaceDesc, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string TL
        {
            get
            {
                // Labelled "TL" but read from TLPath.
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.TLPath, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string MAC
        {
            get
            {
                // The raw hardware address text, the same string PhysicalAddress.Parse reads when
                // IPs are reassigned.
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.HardwareAddress, out var value))
                    return value;
                else
                    return null;
            }
        }

        public string IP
        {
            get
            {
                // The device's own IP, not the interface address.
                if (DiscoveryInformation.TryGetProperty(DiscoveryProperties.DeviceIP, out var value))
                    return value;
                else
                    return null;
            }
        }
    }
}
