/*
 * Backs the license tab. It builds one LicenseInfoViewModel per license from the SysInfo passed
 * in, shows the license count as the tab header and offers a command that starts the license
 * manager. The list is filled once, in the constructor, and is not rebuilt afterwards.
 */
using Evtetix.Cvb.Utilities;
using SystemBrowser.MVVM;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace SystemBrowser.SysInfo
{
  internal class LicenseViewModel : ViewModelBase, IHeaderViewModel
  {
    #region Fields

    private readonly SysInfo SysInfo;

    #endregion // Fields

    #region Constructor

    public LicenseViewModel(SysInfo sysInfo)
    {
      SysInfo = sysInfo ?? throw new ArgumentNullException(nameof(sysInfo));
      UpdateLicenseInfos(sysInfo.Licenses);
    }

    #endregion // Constructor

    #region Properties

    public ObservableCollection<LicenseInfoViewModel> LicenseInfos { get; } = new ObservableCollection<LicenseInfoViewModel>();

    /// <summary>
    /// Uses the library's SystemInfo.InstallPath as it is, without the GetDirectoryName step that
    /// SysInfo.InstallPath applies. A Win32Exception from Process.Start, such as for a missing
    /// file, is swallowed, so the command then does nothing.
    /// </summary>
    public ICommand OpenLicenseManager { get; private set; } = DelegateCommand.FromSync(() =>
    {
      string licenseManagerExe = Path.Combine(SystemInfo.InstallPath, "Applications", "LicenseManager.exe");
      try
      {
        Process.Start(licenseManagerExe);
      }
      catch (Win32Exception)
      {
      }
    });

    public string Header
    {
      get
      {
        int licCount = SysInfo.Licenses.Licenses.Length;

        // Only a count of exactly one takes the singular, so zero gives 0 Licenses.
        switch (licCount)
        {
        case 1:
          return "1 License";

        default:
          return string.Format("{0} Licenses", licCount);
        }
      }
    }

    #endregion // Properties

    #region Private Methods

    private void UpdateLicenseInfos(SystemLicenses licenses)
    {
      LicenseInfos.Clear();
      foreach (License lic in licenses.Licenses)
      {
        // Every entry gets the same unassociated-tools array.
        LicenseInfos.Add(new LicenseInfoViewModel(lic, licenses.UnassociatedMagicNumbers));
      }
    }

    #endregion // Private Methods
  }
}
