/*
 * Takes a snapshot of the machine's non-loopback, IPv4-capable network adapters. GetAll filters
 * the adapters and hands each one to the private constructor. The constructor copies name, status,
 * speed, MAC, MTU, unicast addresses with masks and IPv4 gateways into read-only properties, then
 * works out how the addresses were assigned. Nothing updates after construction, so seeing network
 * changes needs a new call to GetAll.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace SystemBrowser.SysInfo
{
  internal class IPv4Interface
  {
    #region Static Methods

    public static IPv4Interface[] GetAll()
    {
      // When no network is available the result is an empty array rather than null, so callers can
      // iterate it directly.
      if (!NetworkInterface.GetIsNetworkAvailable())
      {
        return new IPv4Interface[0];
      }

      return NetworkInterface.GetAllNetworkInterfaces()
        .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.Supports(NetworkInterfaceComponent.IPv4))
        .Select(nic => new IPv4Interface(nic))
        .ToArray();
    }

    #endregion // Static Methods

    #region Constructor

    private IPv4Interface(NetworkInterface nic)
    {
      IPAddress NullAddress = new IPAddress(0);

      Name = nic.Name;
      Description = nic.Description;
      IsMediaConnected = nic.OperationalStatus == OperationalStatus.Up;
      SpeedBitPerSecond = nic.Speed;
      Mac = nic.GetPhysicalAddress();
      IPInterfaceProperties ipProps = nic.GetIPProperties();
      IPAddresses = ipProps.UnicastAddresses
                           .Where(info => !info.IPv4Mask.Equals(NullAddress))
                           .Select(info => new IPAddressAndMask(info.Address, info.IPv4Mask))
                           .ToArray();
      // Gateways are restricted to 4-byte addresses, that is IPv4.
      Gateways = ipProps.GatewayAddresses
                        .Where(info => info.Address.GetAddressBytes().Length == 4)
                        .Select(info => info.Address)
                        .ToArray();

      IPv4InterfaceProperties ipv4 = ipProps.GetIPv4Properties();
      MtuBytes = ipv4.Mtu;

      // Only the first address decides the origin. With no addresses, FirstOrDefault gives null
      // and the origin becomes None.
      AddressOrigin = AddressOriginFromProperties(ipv4, IPAddresses.FirstOrDefault());
    }

    #endregion // Constructor

    #region Static Methods

    private static AddressOrigin AddressOriginFromProperties(IPv4InterfaceProperties ipProps, IPAddressAndMask firstIPAddress)
    {
      if (firstIPAddress != null)
      {
        if (ipProps.IsDhcpEnabled)
        {
          return ipProps.IsAutomaticPrivateAddressingActive || IsLLA(firstIPAddress) ? AddressOrigin.LLA : AddressOrigin.DHCP;
        }
        else
        {
          return AddressOrigin.Static;
        }
      }
      else
      {
        return AddressOrigin.None;
      }
    }

    private static bool IsLLA(IPAddressAndMask ipAddress)
    {
      bool maskIsLLA = ipAddress.SubnetMask.GetAddressBytes().SequenceEqual(new byte[] { 255, 255, 0, 0 });
      var ipAddressOctets = ipAddress.Address.GetAddressBytes().Take(2);
      return maskIsLLA && ipAddressOctets.SequenceEqual(new byte[] { 169, 254 });
    }

    #endregion // Static Methoods

    #region Properties

    public string Name { get; private set; }

    public string Description { get; private set; }

    public bool IsMediaConnected { get; private set; }

    public PhysicalAddress Mac { get; private set; }

    public long SpeedBitPerSecond { get; private set; }

    public int MtuBytes { get; private set; }

    public IPAddressAndMask[] IPAddresses { get; private set; }

    public AddressOrigin AddressOrigin { get; private set; }

    public IPAddress[] Gateways { get; private set; }

    #endregion // Properties
  }
}
