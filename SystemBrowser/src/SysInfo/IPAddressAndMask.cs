/*
 * Pairs an IP address with its subnet mask. Both constructors reject null with
 * ArgumentNullException, and outside callers cannot change the pair afterwards.
 */
using System;
using System.Net;

namespace SystemBrowser.SysInfo
{
  public class IPAddressAndMask
  {
    #region Constructor

    public IPAddressAndMask(IPAddress ip, IPAddress subnet)
    {
      Address = ip ?? throw new ArgumentNullException(nameof(ip));
      SubnetMask = subnet ?? throw new ArgumentNullException(nameof(subnet));
    }

    /// <summary>
    /// The string overload parses dotted text with IPAddress.Parse, so malformed text throws
    /// FormatException once the null checks pass.
    /// </summary>
    public IPAddressAndMask(string ip, string subnet)
    {
      if (ip == null)
      {
        throw new ArgumentNullException(nameof(ip));
      }
      if (subnet == null)
      {
        throw new ArgumentNullException(nameof(subnet));
      }

      Address = IPAddress.Parse(ip);
      SubnetMask = IPAddress.Parse(subnet);
    }

    #endregion // Constructor

    #region Properties

    public IPAddress Address { get; private set; }

    public IPAddress SubnetMask { get; private set; }

    #endregion // Properties
  }
}
