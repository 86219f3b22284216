/*
 * Gathers the machine facts shown in the system tab: library version, OS name, host name, folders,
 * IPv4 adapters and licenses. Adapters are re-read on every address or availability change, and
 * NetworkInterfacesChanged is raised afterwards. Licenses and the name strings are computed only
 * once.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Win32;

namespace SystemBrowser.SysInfo
{
  internal class SysInfo
  {
    #region Constructor

    public SysInfo()
    {
      NetworkInterfaces = IPv4Interface.GetAll();

      // Both system events share one handler, since either can change the adapter list.
      NetworkChange.NetworkAddressChanged += NetworkChange_NetworkChanged;
      NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkChanged;

      Licenses = License.GetAll();
    }

    #endregion // Constructor

    #region Static Methods

    private static string CreateFullCvbName()
    {
      Version ver = Evtetix.Cvb.Utilities.SystemInfo.Version;
      var sb = new StringBuilder();
      // Minor is padded to two digits and build to three, so version 13.2.5 becomes 13.02.005.
      // IntPtr.Size times 8 gives the process bitness, for example 64.
      sb.Append(string.Format("Common Vision Blox {0}.{1:00}.{2:000} (", ver.Major, ver.Minor, ver.Build));
      sb.Append(IntPtr.Size * 8);
      sb.Append("-Bit)");
      return sb.ToString();
    }

    private static string CreateFullOSName()
    {
      var sb = new StringBuilder();

      using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
      {
        // A missing registry key or value contributes an empty string, and the service pack is
        // appended only when it is non-empty.
        sb.Append(regKey?.GetValue("ProductName", "") ?? "");

        var svcPack = (regKey?.GetValue("CSDVersion", "") ?? "") as string;
        if (svcPack.Length > 0)
        {
          sb.Append(" ");
          sb.Append(svcPack);
        }
      }

      // This is the OS bitness, which can differ from the process bitness used in the library
      // name.
      if (Environment.Is64BitOperatingSystem)
      {
        sb.Append(" (64-Bit)");
      }
      else
      {
        sb.Append(" (32-Bit)");
      }

      return sb.ToString();
    }

    private static string CreateFullHostName()
    {
      IPGlobalProperties ipGlobProps = IPGlobalProperties.GetIPGlobalProperties();
      // Host and domain are always joined by a dot, so host pc1 with no domain gives pc1 followed
      // by a trailing dot.
      return ipGlobProps.HostName + "." + ipGlobProps.DomainName;
    }

    #endregion // Static Methoods

    #region Properties

    /// <summary>
    /// GetDirectoryName drops a trailing separator or the last segment, so C:\CVB\ becomes C:\CVB.
    /// </summary>
    public string InstallPath { get { return System.IO.Path.GetDirectoryName(Evtetix.Cvb.Utilities.SystemInfo.InstallPath); } }

    public string ConfigPath { get { return System.IO.Path.GetDirectoryName(Evtetix.Cvb.Utilities.SystemInfo.DataPath); } }

    public string FullCvbName { get; } = CreateFullCvbName();

    public string FullOSName { get; } = CreateFullOSName();

    public string FullHostName { get; } = CreateFullHostName();

    public IPv4Interface[] NetworkInterfaces { get; private set; }

    private void NetworkChange_NetworkChanged(object sender, EventArgs e)
    {
      // The array is replaced before the event fires, so handlers that read NetworkInterfaces see
      // the new snapshot.
      NetworkInterfaces = IPv4Interface.GetAll();
      if (NetworkInterfacesChanged != null)
      {
        NetworkInterfacesChanged(this, EventArgs.Empty);
      }
    }

    #endregion // Properties

    #region Events

    public event EventHandler NetworkInterfacesChanged;

    #endregion // Events

    #region Properties

    public SystemLicenses Licenses { get; private set; }

    #endregion // Properties
  }
}
