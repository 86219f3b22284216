/*
 * Turns one IPv4Interface snapshot into display strings for the UI: the MAC in dashed hex, the
 * speed scaled to a fitting unit, addresses in prefix notation and the first gateway. Each value
 * is recomputed on every get from the wrapped interface, whose properties are only set at
 * construction.
 */
using System;
using System.Linq;
using System.Net;
using SystemBrowser.MVVM;

namespace SystemBrowser.SysInfo
{
  internal class IPv4InterfaceViewModel : IViewModel
  {
    #region Fields

    private readonly IPv4Interface Interface;

    #endregion // Fields

    #region Constructor

    public IPv4InterfaceViewModel(IPv4Interface iface)
    {
      Interface = iface ?? throw new ArgumentNullException(nameof(iface));
    }

    #endregion // Constructor

    #region Properties

    public string Name
    {
      get { return Interface.Name; }
    }

    public string Description
    {
      get { return Interface.Description; }
    }

    public bool IsMediaConnected
    {
      get { return Interface.IsMediaConnected; }
    }

    public string Mac
    {
      get
      {
        // Each byte becomes two uppercase hex digits joined by dashes, so bytes 00 1A 2B give
        // 00-1A-2B. An empty address gives an empty string.
        return string.Join("-", Interface.Mac.GetAddressBytes().Select(b => string.Format("{0:X2}", b)));
      }
    }

    public string Speed
    {
      get
      {
        long speed = Interface.SpeedBitPerSecond;

        // A negative speed shows as Undefined. Otherwise the largest unit not above the value is
        // used, so 1500000 becomes 1.5 Mbit/s and 999 stays 999 bit/s.
        if (speed < 0)
        {
          return "Undefined";
        }
        else if (speed >= 1000000000d)
        {
          return string.Format("{0} Gbit/s", speed / 1000000000d);
        }
        else if (speed >= 1000000d)
        {
          return string.Format("{0} Mbit/s", speed / 1000000d);
        }
        else if (speed >= 1000d)
        {
          return string.Format("{0} Kbit/s", speed / 1000d);
        }
        else
        {
          return string.Format("{0} bit/s", speed);
        }
      }
    }

    public string IPOrigin
    {
      get { return Interface.AddressOrigin.ToString(); }
    }

    public string Mtu
    {
      get { return string.Format("{0} bytes", Interface.MtuBytes); }
    }

    public string[] IPAddresses
    {
      get
      {
        return Interface.IPAddresses
             .Select(addr => string.Format("{0}/{1}", addr.Address, CountSetBits(addr.SubnetMask)))
             .ToArray();
      }
    }

    private static int CountSetBits(IPAddress subnetMask)
    {
      uint c = BitConverter.ToUInt32(subnetMask.GetAddressBytes(), 0);
      c = c - ((c >> 1) & 0x55555555);                // Count set bits in every pair of bits.
      c = (c & 0x33333333) + ((c >> 2) & 0x33333333); // Sum the pairs and count set bits for every quadruple.
      c = (((c + (c >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24; // Sum the quadruples and count set bits for every byte as well as the sum of all 4 bytes.
      return (int)c;
    }

    public string DefaultGateway
    {
      get
      {
        // Only the first gateway is shown, and an interface with no gateways shows None.
        return Interface.Gateways.Length == 0 ? "None" : Interface.Gateways[0].ToString();
      }
    }

    #endregion // Properties
  }
}
