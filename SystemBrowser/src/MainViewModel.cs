/*
 * Drives the main window. Cameras are discovered on a worker thread and each is wrapped in a
 * CameraViewModel. The bound Cameras list holds the system info view model first, then the
 * cameras. A full discovery clears and refills every list and resets the selection to the system
 * info entry. Re-discovery requests, the end of an IP force and a disconnect of the selected
 * camera all go through PerformReDiscover. That method pauses the silent loop and waits for any
 * silent pass in progress before it runs a full discovery. The two camera collections handed to
 * SysInfoViewModel are refilled in place, never replaced, so anything holding them sees each
 * change.
 */
using SystemBrowser.Cameras;
using SystemBrowser.SysInfo;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SystemBrowser.MVVM;
using System.Threading.Tasks;
using System.Net;
using System.Collections.Generic;

namespace SystemBrowser
{
  internal class MainViewModel : ViewModelBase
  {
    bool _discovering;
    bool _silentlyDiscovering;
    /// <summary>
    /// Fallback selection, which is restored before and after every full discovery.
    /// </summary>
    readonly IViewModel SysInfoViewModel;
    public bool Discovering { get => _discovering; private set { _discovering = value; NotifyOnPropertyChanged(); } }
    public bool SilentlyDiscovering { get => _silentlyDiscovering; private set { _silentlyDiscovering = value; NotifyOnPropertyChanged(); } }

    public ObservableCollection<IViewModel> Cameras { get; private set; } = new ObservableCollection<IViewModel>();
    /// <summary>
    /// Cameras from the last full discovery. _notReachableCameras keeps the subset whose
    /// IsReachable is false. The silent pass updates neither collection.
    /// </summary>
    readonly ObservableCollection<CameraViewModel> _cameraViewModels = new ObservableCollection<CameraViewModel>();
    readonly ObservableCollection<CameraViewModel> _notReachableCameras = new ObservableCollection<CameraViewModel>();
    public MainViewModel()
    {
      SysInfoViewModel = new SysInfoViewModel(_cameraViewModels, _notReachableCameras);
      SelectedCamera = SysInfoViewModel;      
      RefreshCamsCommand = DelegateCommand.FromAsync(DiscoverAndShowCameras);
      // A constructor cannot await, so the first discovery runs on and finishes through its own
      // continuation.
      DiscoverAndShowCameras().Forget();      
    }

    IViewModel _selectedCamera;
    public IViewModel SelectedCamera
    {
      get => _selectedCamera;
      set
      {
        if (SelectedCamera != value)
        {
          // GetType equality means the DeviceDisconnected handler is only moved for exactly
          // CameraViewModel, not for subclasses.
          if (SelectedCamera is ISelectable)
          {
            ISelectable selectable = SelectedCamera as ISelectable;
            selectable.IsSelected = false;
            if (selectable.GetType() == typeof(CameraViewModel))
            {
              (selectable as CameraViewModel).CameraProxy.DeviceDisconnected -= CamDisconnected;
            }
          }
          if (value is ISelectable)
          {
            ISelectable selectable = value as ISelectable;
            // If selecting the new value throws, the selection is left unchanged and a full
            // discovery starts, which ends with the system info entry selected.
            try
            {
              selectable.IsSelected = true;
              if (selectable.GetType() == typeof(CameraViewModel))
              {
                (selectable as CameraViewModel).CameraProxy.DeviceDisconnected += CamDisconnected;
              }
            }
            catch
            {
              DiscoverAndShowCameras().Forget();
              return;
            }
          }
          _selectedCamera = value;
          NotifyOnPropertyChanged();
        }
      }
    }

    bool _forcingIP;
    public bool ForcingIP { get => _forcingIP; private set { _forcingIP = value; NotifyOnPropertyChanged(); } }

    #region DiscoveryMethods

    public DelegateCommand RefreshCamsCommand { get; }

    private async Task DiscoverAndShowCameras()
    {
      // Moving the selection first unhooks DeviceDisconnected from a camera view model that is
      // about to be discarded.
      SelectedCamera = SysInfoViewModel;
      Discovering = true;
      UpdateCameras(await DiscoverCameras());      
      Discovering = false;
    }

    void UpdateCameras(List<CameraProxy> cams)
    {      
      // Invoke runs the collection changes on the UI thread, where bound ObservableCollections
      // must change, and blocks until they are done.
      Application.Current.Dispatcher.Invoke(() => 
      {
        Cameras.Clear();
        _cameraViewModels.Clear();
        _notReachableCameras.Clear();
        Cameras.Add(SysInfoViewModel);
        foreach (CameraProxy cam in cams)
        {
          CameraViewModel camVM = new CameraViewModel(cam);
          Cameras.Add(camVM);
          _cameraViewModels.Add(camVM);
          if (cam.IsReachable == false)
          {
            _notReachableCameras.Add(camVM);
          }
        }
      });
      SelectedCamera = SysInfoViewModel; // If an old camVM is selected but isnt anymore, return to sysinfo!
      NotifyOnPropertyChanged(nameof(Cameras));
    }

    /// <summary>
    /// A new instance is created at the start of each silent pass and completed at its end, so
    /// PerformReDiscover can wait for a pass in progress. An already completed instance makes that
    /// wait return at once.
    /// </summary>
    TaskCompletionSource<int> SilentCamDiscoverTCS { get; set; }
    
    async Task SilentCameraDiscoverAndShow()
    {
      var allCams = await DiscoverCameras();
      // Matching is by serial number. Example: the list holds A and B, and discovery returns B and
      // C, so A is removed and C is appended after the existing entries.
      var newCams = allCams.Where(n => !Cameras.OfType<CameraViewModel>().Select(n1 => n1.DeviceDiscoveryInfoProperties.SerialNumber).Contains(n.SerialNumber)).ToArray();      
      var lostCams = Cameras.OfType<CameraViewModel>().Where(n => !allCams.Select(n1 => n1.SerialNumber).Contains(n.SerialNumber)).ToArray();
      foreach (var cam in lostCams)
      {
        Cameras.Remove(cam);
      }
      foreach (var cam in newCams)
      {
        Cameras.Add(new CameraViewModel(cam));
      }
    }

    async Task<List<CameraProxy>> DiscoverCameras()
    {
      List<CameraProxy> newCameraProxies = new List<CameraProxy>();
      // GetAll runs on the thread pool. Each proxy gets its DiscoverMe and ForceMyIP handlers
      // before it is returned. The list is only read after the await.
      await Task.Run(() =>
      {
        CameraProxy[] discoveredCameras = CameraProxy.GetAll();
        foreach (CameraProxy discoveredCamera in discoveredCameras)
        {
          discoveredCamera.DiscoverMe += ReDiscover;
          discoveredCamera.ForceMyIP += ForceIP;
          newCameraProxies.Add(discoveredCamera);
        }
      });
      return newCameraProxies;
    }

    bool _pauseContinuousDiscover;
    /// <summary>
    /// Wakes every 3000 ms. If it wakes while the pause flag is set, the loop ends rather than
    /// skipping one pass.
    /// </summary>
    private async void DiscoverAlways()
    {
      while (true)
      {
        await Task.Delay(3000);
        if (_pauseContinuousDiscover)
        {
          break;
        }
        SilentCamDiscoverTCS = new TaskCompletionSource<int>();
        SilentlyDiscovering = true;
        await SilentCameraDiscoverAndShow();        
        SilentlyDiscovering = false;
        // Releases a PerformReDiscover that is waiting for this pass to finish.
        SilentCamDiscoverTCS.SetResult(1);
      }
    }

    private async void ReDiscover(object sender, EventArgs e)
    {
      await PerformReDiscover();
    }

    private async void ForceIP(object sender, EventArgs e)
    {
      ForcingIP = true;
      // After forcing, a fresh discovery finds the proxy whose CameraIP string equals the new
      // address. If none matches, no prompt is shown.
      IPAddress newAddress = await (sender as CameraProxy).ForceIP();
      var allCams = await DiscoverCameras();
      var selectedCam = allCams.FirstOrDefault(cam => cam.CameraIP == newAddress.ToString());
      if (selectedCam != null)
      {
        string message = $"Should the IP ({newAddress.ToString()}) be set persistent? (The camera will keep the address after power cycling)";
        if (MessageBox.Show(message, "Persistent IP?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          await selectedCam.SetStaticIP();
        }
      }
      ForcingIP = false;
      await PerformReDiscover();
    }

    private async Task PerformReDiscover()
    {
      // The flag is set before the wait so the silent loop stops once its current pass ends, and
      // it is cleared after the full discovery.
      _pauseContinuousDiscover = true;
      if (SilentCamDiscoverTCS != null)
      {
        await SilentCamDiscoverTCS?.Task;
      }
      await DiscoverAndShowCameras();
      _pauseContinuousDiscover = false;
    }

    #endregion
    /// <summary>
    /// Only the selected camera's proxy raises this, because the setter moves the subscription with
    /// the selection.
    /// </summary>
    private void CamDisconnected(object sender, EventArgs e)
    {
      PerformReDiscover().Forget();
    }
  }
}
