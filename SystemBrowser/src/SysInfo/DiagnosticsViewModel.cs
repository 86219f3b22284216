/*
 * Presents the diagnostics to the view under the header "Diagnostics": the service flags, the
 * shared camera collections, the warning flags derived from them and an Export command. A change
 * in either camera collection raises PropertyChanged for every camera-derived property, so
 * bindings read them again. The service properties query the running processes each time they are
 * read.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SystemBrowser.Cameras;
using SystemBrowser.MVVM;

namespace SystemBrowser.SysInfo
{
  class DiagnosticsViewModel : ViewModelBase, IHeaderViewModel
  {    
    readonly Diagnostics _diagnostics;

    public DiagnosticsViewModel(ObservableCollection<CameraViewModel> cameras, ObservableCollection<CameraViewModel> notReachableCams, SysInfo sysInfo)
    {      
      _diagnostics = new Diagnostics(cameras, notReachableCams, sysInfo);      
      // FromSync wraps the dialog, so the command has finished once the dialog closes and any
      // export is written.
      Export = DelegateCommand.FromSync(() => OpenExportFileDialog());
      // The same handler serves both collections, because any change can alter the reachability
      // and count flags.
      cameras.CollectionChanged += Cameras_CollectionChanged;
      notReachableCams.CollectionChanged += Cameras_CollectionChanged;
    }

    private void Cameras_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      UpdateView();
    }

    void UpdateView()
    {
      NotifyOnPropertyChanged(nameof(NotReachableCameras));
      NotifyOnPropertyChanged(nameof(AllDevicesAreReachable));
      NotifyOnPropertyChanged(nameof(NoWarnings));
      NotifyOnPropertyChanged(nameof(CamerasAvailable));
      NotifyOnPropertyChanged(nameof(Cameras));
    }

    public string Header => "Diagnostics";
    public bool AllServicesWork => CVMgmtSVC && SiGevSvc && SiLogSvc;
    public bool CVMgmtSVC => _diagnostics.CVMgmtSVC;
    public bool SiGevSvc => _diagnostics.SiGevSvc;
    public bool SiLogSvc => _diagnostics.SILogSvc;
    public ObservableCollection<CameraViewModel> Cameras => _diagnostics.Cameras;
    /// <summary>
    /// True when the list is empty. NoWarnings also requires all three services to be running.
    /// </summary>
    public bool AllDevicesAreReachable => NotReachableCameras.Count() == 0;
    public ObservableCollection<CameraViewModel> NotReachableCameras => _diagnostics.NotReachableCameras;
    public bool CamerasAvailable => Cameras.Count != 0;
    public bool NoWarnings => AllDevicesAreReachable && AllServicesWork;
    public ICommand Export { get; }

    #region SaveMethods

    public void OpenExportFileDialog()
    {
      Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
      // Default name, for example SystemReport_PC1_<short date>_9.5.7.xml. The time parts are not
      // zero padded, and the short date follows the culture, with any slashes replaced by dashes.
      saveFileDialog1.FileName = "SystemReport_"+System.Environment.MachineName+"_"+ System.DateTime.Now.ToShortDateString().Replace('/', '-')+"_"+string.Format("{0}.{1}.{2}.xml",System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);
      saveFileDialog1.Filter = "xml files (*.xml)|*.xml";
      saveFileDialog1.FilterIndex = 1;
      saveFileDialog1.RestoreDirectory = true;

      // ShowDialog returns a nullable bool, and a cancelled or closed dialog writes nothing.
      if (saveFileDialog1.ShowDialog() == true)
        _diagnostics.ExportFile(saveFileDialog1.FileName);
    }

    #endregion
  }
}
