/*
 * Top-level view model for the system tab. It creates one SysInfo and shares it with the license,
 * network and diagnostics detail view models. It exposes the path, version and OS strings and
 * offers a command that shows the assembly version.
 */
using SystemBrowser.Cameras;
using SystemBrowser.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;

namespace SystemBrowser.SysInfo
{
  internal class SysInfoViewModel : IViewModel
  {
    #region Fields

    private readonly SysInfo SysInfo;
    private readonly DiagnosticsViewModel _diagnosticsVM;

    #endregion // Fields

    #region Constructor

    public SysInfoViewModel(ObservableCollection<CameraViewModel> cams, ObservableCollection<CameraViewModel> notReachableCams)
    {
      SysInfo = new SysInfo();
      // The order of these adds sets the display order: license, network, then diagnostics.
      DetailInfos.Add(new LicenseViewModel(SysInfo));
      DetailInfos.Add(new NetworkViewModel(SysInfo));
      _diagnosticsVM = new DiagnosticsViewModel(cams, notReachableCams, SysInfo);
      DetailInfos.Add(_diagnosticsVM);

      // The command is built here because it binds the instance method ShowSoftwareInfo, which a
      // property initializer cannot reference.
      ShowSoftwareInfoCommand = DelegateCommand.FromSync(ShowSoftwareInfo);
    }

    #endregion // Constructor

    #region Commands

    public DelegateCommand ShowSoftwareInfoCommand { get; }

    #endregion // Commands

    #region Private Methods

    private void ShowSoftwareInfo()
    {
      // The version comes from the executing assembly, the one that contains this class.
      Version gige_version = Assembly.GetExecutingAssembly().GetName().Version;
      MessageBox.Show("Copyright © Contoso Vision 2019" + Environment.NewLine +
        "Assembly version: " + gige_version,
        "Assembly version", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    #endregion

    #region Properties

    public ObservableCollection<IHeaderViewModel> DetailInfos { get; } = new ObservableCollection<IHeaderViewModel>();

    public string InstallPath { get { return SysInfo.InstallPath; } }

    public string ConfigPath { get { return SysInfo.ConfigPath; } }

    public string FullCvbName { get { return SysInfo.FullCvbName; } }

    public string FullOSName { get { return SysInfo.FullOSName; } }

    #endregion // Properties
  }
}
