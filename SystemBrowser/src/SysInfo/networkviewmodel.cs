/*
 * Backs the network tab. It lists one IPv4InterfaceViewModel per adapter of the shared SysInfo,
 * connected adapters first, and rebuilds the list whenever SysInfo reports an interface change.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SystemBrowser.MVVM;

namespace SystemBrowser.SysInfo
{
  internal class NetworkViewModel : ViewModelBase, IHeaderViewModel
  {
    #region Fields

    private readonly SysInfo SysInfo;

    #endregion // Fields

    #region Constructor

    public NetworkViewModel(SysInfo sysInfo)
    {
      SysInfo = sysInfo ?? throw new ArgumentNullException(nameof(sysInfo));
      UpdateInterfaces();
      // The change event can arrive off the UI thread, so the rebuild goes through the dispatcher
      // before the bound collection is touched.
      SysInfo.NetworkInterfacesChanged += (s, e) => Application.Current.Dispatcher.Invoke(UpdateInterfaces);
    }

    #endregion // Constructor

    #region Properties

    public ObservableCollection<IPv4InterfaceViewModel> Interfaces { get; } = new ObservableCollection<IPv4InterfaceViewModel>();

    public ICommand OpenAdapterSettings { get; } = DelegateCommand.FromSync(() =>
    {
      // Opens the Windows network connections control panel.
      Process.Start("ncpa.cpl");
    });

    public string Header { get { return "Network"; } }

    public string HostName { get { return SysInfo.FullHostName; } }

    #endregion // Properties

    #region Private Methods

    private void UpdateInterfaces()
    {
      Interfaces.Clear();
      // OrderBy is stable, so within the connected and disconnected groups the original adapter
      // order is kept.
      foreach (IPv4Interface ivf in SysInfo.NetworkInterfaces.OrderBy(iface => iface.IsMediaConnected ? 0 : 1))
      {
        Interfaces.Add(new IPv4InterfaceViewModel(ivf));
      }
    }

    #endregion // Private Methods
  }
}
