using System;
using System.Linq;
using System.Diagnostics;
using Evtetix.Cvb.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Represents a logical network, given by an IPv4 address and its subnet mask.
    /// </summary>
    [DebuggerDisplay("{Address}/{IPv4Mask}")]
    public struct LogicalNetworkInterface
    {

        /// <summary>
        /// Gets all logical networks.
        /// </summary>
        public static LogicalNetworkInterface[] GetAllAvailable()
        {
            // The handle wrapper frees the native interface list even when an exception leaves the
            // loop early.
            using (var interfaceList = new SafeCvbObjectHandle(GevServerLib.CreateInterfaceList()))
            {
                if (interfaceList.IsInvalid)
                {
                    throw CvbException.FromCvbResult(ErrorCodes.Error, GevServerLib.GetLastErrorMessage());
                }

                IntPtr numInterfaces = GevServerLib.ILCount(interfaceList.NativeHandle);
                // One entry per interface; a count of zero gives an empty array.
                var infos = new LogicalNetworkInterface[numInterfaces.ToInt64()];
                // The index is an IntPtr because the native list functions take a pointer-sized
                // index.
                for (IntPtr i = IntPtr.Zero; i != numInterfaces; i += 1)
                {
                    Int32 address;
                    Int32 mask;
                    Int32 result = GevServerLib.ILIPv4Address(interfaceList.NativeHandle, i, out address);
                    if (result < 0)
                    {
                        throw CvbException.FromCvbResult(result, GevServerLib.GetLastErrorMessage());
                    }
                    // The mask result is not checked, so a failure here leaves whatever value the
                    // out parameter holds.
                    result = GevServerLib.ILIPv4SubnetMask(interfaceList.NativeHandle, i, out mask);
                    infos[i.ToInt64()] = new LogicalNetworkInterface()
                    {
                        Address = address.ToIPAddress(),
                        IPv4Mask = mask.ToIPAddress(),
                    };
                }

                return infos;
            }
        }

        /// <summary>
        /// Gets the IP address of this logical network.
        /// </summary>
        public IPAddress Address { get; private set; }

        /// <summary>
        /// Gets the IP mask of this logical network.
        /// </summary>
        public IPAddress IPv4Mask { get; private set; }

        /// <summary>
        /// Gets the network interface of this logical network, using this instance's Address property to find it.
        /// </summary>
        public NetworkInterface GetNetworkInterface()
        {
            var thisIP = Address;
            // First throws InvalidOperationException when no adapter holds this address.
            return NetworkInterface.GetAllNetworkInterfaces().First(nic => nic.GetIPProperties().UnicastAddresses.Any(ipInfo => ipInfo.Address.Equals(thisIP)));
        }
    }
}
