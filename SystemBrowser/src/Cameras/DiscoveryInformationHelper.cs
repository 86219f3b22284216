/*
 * Extension methods on DiscoveryInformation that check whether a device shares its interface's
 * subnet, run discovery, decide whether a device is selectable for its driver, and reassign a
 * device's IP through the interface's "TLInterface" node map. Interface addresses come from the
 * InterfaceIP property, a space-separated list of alternating address and mask; indexes 0 and 1
 * form the first pair, which most helpers use. ForceIP picks its address with NextFreeAddress,
 * which queries ARPChecker and walks the host range of that first subnet.
 */
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.GenApi;
using SystemBrowser.SysInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace SystemBrowser.Cameras
{
    public static class DiscoveryInformationHelper
    {
        public static bool? IsReachable(this DiscoveryInformation info)
        {
            try
            {
                if (info[DiscoveryProperties.TlType] == "U3V")
                    return null;

                var deviceSubnet = info.GetDeviceSubnetAddress();
                var interfaceSubnet = info.GetInterfaceSubnetAddress();
                return deviceSubnet.Equals(interfaceSubnet);
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        public static DiscoveryInformation[] BroadcastDiscover(this DiscoveryInformation iface)
        {
            if (iface.IsGevInterface())
            {
                // Only GEV interfaces get these two features set to 1 before discovering; other
                // transport layers are discovered unchanged.
                iface.SetGenApiFeature("TLInterface", "DisableSubnetMatch", "1");
                iface.SetGenApiFeature("TLInterface", "AllowBroadcastDiscoveryResponse", "1");
            }
            return DeviceFactory.Discover(iface, DiscoverFlags.Cameras | DiscoverFlags.ForceGeneric).ToArray();
        }

        /// <summary>
        /// Returns the interfaces subnet adress.
        /// e.g.: Interface has ip: 192.168.138.220 and subnet: 255.255.255.0
        /// --> returns 192.168.138.0
        /// </summary>
        private static IPAddress GetInterfaceSubnetAddress(this DiscoveryInformation info)
        {
            IPAddress[] addressAndMask = GetInterfacesIPAndSubnetmasks(info);
            return CalcSubnetAddress(
                    addressAndMask[0],
                    addressAndMask[1]);
        }

        /// <summary>
        /// Extracts the interfaces ip and sudmask from a DiscoveryInformation
        /// </summary>
        private static IPAddress[] GetInterfacesIPAndSubnetmasks(this DiscoveryInformation info)
        {
            // Parses every token, so the array holds all address and mask pairs in order; an empty
            // property yields an empty array, and the callers' [0] or [1] index then throws.
            return
                info[DiscoveryProperties.InterfaceIP]
                    .Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(addr => IPAddress.Parse(addr))
                    .ToArray();
        }

        private static IPAddress GetDeviceSubnetAddress(this DiscoveryInformation info)
        {
            return CalcSubnetAddress(
                IPAddress.Parse(info[DiscoveryProperties.DeviceIP]),
                IPAddress.Parse(info[DiscoveryProperties.DeviceSubnetMask]));
        }

        private static IPAddress CalcSubnetAddress(IPAddress address, IPAddress subnetMask)
        {
            return new IPAddress(address.GetAddressBytes()
                .Zip(subnetMask.GetAddressBytes(), (addr, mask) => (byte)(addr & mask))
                .ToArray());
        }

        /// <summary>
        /// Unknown driver types stay selectable; otherwise SD interfaces accept only loopback
        /// devices and FD interfaces only non-loopback ones, since &amp;&amp; binds tighter than
        /// ||.
        /// </summary>
        public static bool IsSelectable(this DiscoveryInformation discoveryInformation)
        {
            GevDriverType driverType = discoveryInformation.DetermineDriverType();

            if (driverType == GevDriverType.Unknown)
                return true;

            bool isLoopbackDevice = discoveryInformation.IsLoopbackDevice();

            return driverType == GevDriverType.SD && isLoopbackDevice || driverType == GevDriverType.FD && !isLoopbackDevice;
        }

        private static GevDriverType DetermineDriverType(this DiscoveryInformation discoveryInformation)
        {
            string dllAndDesc;
            // A missing InterfaceDesc, or one without a case-sensitive "FD::" or "SD::" prefix,
            // counts as Unknown.
            if (discoveryInformation.TryGetProperty(DiscoveryProperties.InterfaceDesc, out dllAndDesc))
            {
                if (dllAndDesc.StartsWith("FD::"))
                {
                    return GevDriverType.FD;
                }
                else if (dllAndDesc.StartsWith("SD::"))
                {
                    return GevDriverType.SD;
                }
            }
            return GevDriverType.Unknown;
        }

        /// <summary>
        /// A device counts as loopback when both its IP and mask equal one address and mask pair of
        /// the interface itself.
        /// </summary>
        private static bool IsLoopbackDevice(this DiscoveryInformation discoveryInformation)
        {
            IPAddressAndMask deviceIpAndMask = new IPAddressAndMask(
                discoveryInformation[DiscoveryProperties.DeviceIP],
                discoveryInformation[DiscoveryProperties.DeviceSubnetMask]);

            foreach (IPAddressAndMask nicIpAndMask in GetNICAddressWithSubnet(discoveryInformation))
            {
                if (deviceIpAndMask.Address.Equals(nicIpAndMask.Address) &&
                    deviceIpAndMask.SubnetMask.Equals(nicIpAndMask.SubnetMask))
                    return true;
            }
            return false;
        }

        private static IPAddressAndMask[] GetNICAddressWithSubnet(this DiscoveryInformation discoveryInformation)
        {
            // Split keeps empty tokens, so doubled spaces pass empty strings on as addresses; the
            // loop expects an even token count, and a lone last token makes the [1] index throw.
            var splitted = discoveryInformation[DiscoveryProperties.InterfaceIP].Split(' ').ToList();
            var ipAndMask = new List<IPAddressAndMask>();
            while (splitted.Count() != 0)
            {
                var addressAndMask = splitted.Take(2).ToArray();
                ipAndMask.Add(new IPAddressAndMask(addressAndMask[0], addressAndMask[1]));
                splitted.RemoveRange(0, 2);
            }
            return ipAndMask.ToArray();
        }

        /// <summary>
        /// Changes the ip of a gev device with forceip.
        /// </summary>
        public static async Task<IPAddress> ForceIP(this DiscoveryInformation device, DiscoveryInformation interfaceDiscoveryInfo)
        {
            // The whole body runs on the thread pool because NextFreeAddress blocks while the ARP
            // process runs.
            IPAddress newAddress = null;
            await Task.Run(async () =>
            {
                newAddress = device.NextFreeAddress();

                // Opened without an acquisition stack only to reach the interface's node map; the
                // 2 second wait runs before the device is disposed.
                using (Device ifaceDevice = DeviceFactory.Open(interfaceDiscoveryInfo, AcquisitionStack.None))
                {
                    PerformForceIP(ifaceDevice.NodeMaps["TLInterface"], device, newAddress);
                    await Task.Delay(2000);
                }
            });

            // The address chosen, which is null when NextFreeAddress found no free host.
            return newAddress;
        }

        /// <summary>
        /// Unlike ForceIP, this runs on the caller's thread up to the delay and writes the device's
        /// current IP back as a static one.
        /// </summary>
        public static async Task SetStaticIP(this DiscoveryInformation device, DiscoveryInformation interfaceDiscoveryInfo)
        {
            using (Device ifaceDevice = DeviceFactory.Open(interfaceDiscoveryInfo, AcquisitionStack.None))
            {
                PerformSetStaticIP(ifaceDevice.NodeMaps["TLInterface"], device);
                await Task.Delay(1000);
            }
        }

        private static void PerformForceIP(NodeMap iface, DiscoveryInformation camera, IPAddress newIP)
        {
            PhysicalAddress cameraMac = PhysicalAddress.Parse(camera[DiscoveryProperties.HardwareAddress]);
            // The mask written is the interface's first mask, not the device's DeviceSubnetMask;
            // the list update runs before MAC, IP and subnet are written, and SetForceIP executes
            // last.
            IPAddress deviceMask = camera.GetInterfaceSubnetMask();

            (iface["Std::DeviceUpdateList"] as CommandNode).Execute();
            (iface["Cust::IPCfg_MAC"] as IntegerNode).Value = MacToInt(cameraMac);
            (iface["Cust::IPCfg_IP"] as IntegerNode).Value = IPToInt(newIP);
            (iface["Cust::IPCfg_Subnet"] as IntegerNode).Value = IPToInt(deviceMask);
            (iface["Cust::IPCfg_SetForceIP"] as CommandNode).Execute();
        }

        private static void PerformSetStaticIP(NodeMap iface, DiscoveryInformation camera)
        {
            PhysicalAddress cameraMac = PhysicalAddress.Parse(camera[DiscoveryProperties.HardwareAddress]);
            IPAddress newIP = IPAddress.Parse(camera[DiscoveryProperties.DeviceIP]);
            // Same order and interface mask as PerformForceIP, ending with the SetStatIP command.
            IPAddress deviceMask = camera.GetInterfaceSubnetMask();

            (iface["Std::DeviceUpdateList"] as CommandNode).Execute();
            (iface["Cust::IPCfg_MAC"] as IntegerNode).Value = MacToInt(cameraMac);
            (iface["Cust::IPCfg_IP"] as IntegerNode).Value = IPToInt(newIP);
            (iface["Cust::IPCfg_Subnet"] as IntegerNode).Value = IPToInt(deviceMask);
            (iface["Cust::IPCfg_SetStatIP"] as CommandNode).Execute();
        }

        private static IPAddress GetInterfaceSubnetMask(this DiscoveryInformation info)
        {
            var addressAndMask = info.GetInterfacesIPAndSubnetmasks();
            // Index 1 is the mask of the first address and mask pair.
            return addressAndMask[1];
        }

        /// <summary>
        /// Converts the little endian byte array of a mac address to a 48 bit unsigned int.
        /// </summary>
        private static long MacToInt(PhysicalAddress mac)
        {
            // Bytes are read reversed: 00-11-22-33-44-55 gives 0x554433221100, so the first MAC
            // byte lands lowest.
            long retVal = 0;
            foreach (byte b in mac.GetAddressBytes().Reverse())
            {
                retVal <<= 8;
                retVal += b;
            }
            return retVal;
        }

        /// <summary>
        /// Converts an 4byte ipaddress to a 32 bit unsigned int.
        /// </summary>
        private static uint IPToInt(IPAddress addr)
        {
            uint retVal = 0;

            foreach (byte b in addr.GetAddressBytes())
            {
                retVal <<= 8;
                retVal += b;
            }
            return retVal;
        }

        private static bool IsGevInterface(this DiscoveryInformation iface)
        {
            // A missing TlType leaves tlType null and gives false; the comparison ignores case.
            iface.TryGetProperty(DiscoveryProperties.TlType, out string tlType);
            return tlType != null && tlType.ToUpper() == "GEV";
        }

        private static bool IsActive(this DiscoveryInformation info)
        {
            return info.TryGetProperty(DiscoveryProperties.InterfaceIP, out string ips) &&
                !string.IsNullOrEmpty(ips);
        }

        /// <summary>
        /// Looks through free ips of the same subnet as the interface and returns the first free.
        /// </summary>
        private static IPAddress NextFreeAddress(this DiscoveryInformation device)
        {
            // Uses the interface's first address and mask pair, not the device's own address.
            IPAddressAndMask ipAndMask = new IPAddressAndMask(
                device.GetInterfacesIPAndSubnetmasks()[0].ToString(),
                device.GetInterfacesIPAndSubnetmasks()[1].ToString());

            byte[] byteHostmask = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                byteHostmask[i] = (byte)~ipAndMask.SubnetMask.GetAddressBytes()[i];
            }
            Array.Reverse(byteHostmask); // Array.Reverse sets the byte array to big endian

            uint hostmask = ByteArrayToUInt(byteHostmask);

            // Includes the interface's own address, so that address is never handed out.
            List<IPAddress> takenAddresses = ARPChecker.GetARPEntriesFor(ipAndMask);
            byte[] addressByte = ipAndMask.Address.GetAddressBytes();
            {
                for (int i = 0; i < 4; i++)
                {
                    addressByte[i] = (byte)(ipAndMask.SubnetMask.GetAddressBytes()[i] & ipAndMask.Address.GetAddressBytes()[i]);
                }
            }
            Array.Reverse(addressByte); // Array.Reverse sets the byte array to big endian
            uint maskedIP = ByteArrayToUInt(addressByte);

            // n runs from 1 to hostmask-1, so for a /24 the candidates are .1 to .254 and the
            // network and broadcast addresses are skipped; null means every candidate was taken.
            for (uint n = 1; n < hostmask; n++)
            {
                bool free = true;
                addressByte = BitConverter.GetBytes(maskedIP + n);
                // Reversing BitConverter's little-endian output (on a little-endian host) restores
                // octet order, e.g. 192.168.138.1.
                Array.Reverse(addressByte);
                foreach (IPAddress address in takenAddresses)
                {
                    if (addressByte.SequenceEqual(address.GetAddressBytes()))
                    {
                        free = false;
                        break;
                    }
                }
                if (free)
                    return new IPAddress(addressByte);
            }
            return null;
        }

        /// <summary>
        /// The first array byte is least significant: [255,0,0,0] gives 255, the opposite order to
        /// IPToInt.
        /// </summary>
        private static uint ByteArrayToUInt(byte[] array)
        {
            int shift = 0;
            uint newUInt = 0;
            foreach (byte b in array)
            {
                newUInt |= (UInt32)b << shift;
                shift += 8;
            }
            return newUInt;
        }
    }
}
