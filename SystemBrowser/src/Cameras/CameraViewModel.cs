/*
 * View model for one camera row. Selecting a reachable, accessible camera opens the proxy, builds
 * one statistic item per stream statistic and starts grabbing, while a 500 ms timer refreshes the
 * statistics. Deselecting stops the grab and closes the device. The grab command toggles grabbing.
 * Saving shows a file dialog, and ForceIP forwards a request event through the proxy except for
 * U3V cameras. Two property wrappers expose the device and interface discovery data for a popout.
 */
using Evtetix.Cvb.GenApi;
using System.Windows;
using System.Collections.Generic;
using SystemBrowser.MVVM;
using Microsoft.Win32;
using System;
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;
using System.Collections.ObjectModel;
using System.Timers;
using System.Threading.Tasks;

namespace SystemBrowser.Cameras
{
    #region CameraViewModel
    internal class CameraViewModel : ViewModelBase, ISelectable
  {
    public readonly CameraProxy CameraProxy;

    public Image DeviceImage { get { return CameraProxy.DeviceImage; } }
    public NodeMap DeviceNodeMap { get { return CameraProxy.DeviceNodeMap; } }

    public CameraViewModel(CameraProxy cameraProxy)
    {
      CameraProxy = cameraProxy ?? throw new System.ArgumentNullException("cameraProxy");

      #region constructor inits

      // Commands and discovery wrappers are created once and live as long as the view model.
      GrabButton = DelegateCommand.FromAsync(GrabButtonClickAsync);
      ForceIPButton = DelegateCommand.FromSync(ForceIP);
      SaveImageCommand = DelegateCommand.FromSync(SaveImageClick);
      DeviceDiscoveryInfoProperties = new DiscoveryInformationProperties(CameraProxy.DeviceDiscoveryInformation);
      InterfaceDiscoveryInfoProperties = new DiscoveryInformationProperties(CameraProxy.InterfaceDiscoveryInformation);
      #endregion

    }
    private bool _isSelected;
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        // Setting the current value again does nothing, so a camera is never reopened by a
        // repeated set.
        if (_isSelected != value)
        {
          // A camera explicitly unreachable or marked no-access is only flagged as selected and
          // never opened; an unknown (null) reachability still opens.
          if (!(IsReachable == false) && !NoAccess)
          {
              if (value) { 
                // Order is required: InitiateStatItemCollection reads Device.Stream, which exists
                // only after OpenCamera, and StartGrab starts the timer that it creates.
                OpenCamera();
                InitiateStatItemCollection();
                // The returned grab task is not awaited, so grabbing continues in the background
                // after the setter returns.
                StartGrab();
              }
              else { 
                // The stream is aborted before Close disposes the device.
                if (IsGrabbing) StopGrab();
                CloseCamera();
              }
          }
          _isSelected = value;
          NotifyOnPropertyChanged("IsSelected");
        }
      }
    }
    private void OpenCamera()
    {
      CameraProxy.Open();
      // Bindings re-read the image and node map, which become non-null once the device is open and
      // null again after CloseCamera.
      NotifyOnPropertyChanged("DeviceImage");
      NotifyOnPropertyChanged("DeviceNodeMap");
    }
    private void CloseCamera()
    {

      CameraProxy.Close();
      NotifyOnPropertyChanged("DeviceImage");
      NotifyOnPropertyChanged("DeviceNodeMap");
    }

    public string Name { get { return CameraProxy.Name; } }
    public string UserID { get { return CameraProxy.UserID; } }
    public string SerialNumber { get { return CameraProxy.SerialNumber; } }
    public bool? IsReachable { get { return CameraProxy.IsReachable; } }

    public bool NoAccess { get { return CameraProxy.NoAccess; } }


    #region grab control

    #region exposed variables

    public DelegateCommand GrabButton { get; set; }

    private bool _isGrabbing = false;
    public bool IsGrabbing
    {
      get
      {
        return _isGrabbing;
      }
      private set
      {
        // Raises the change notification on every assignment, even when the value is unchanged.
        _isGrabbing = value;
        NotifyOnPropertyChanged("IsGrabbing");
      }
    }

    #endregion

    /// <summary>
    /// When starting, the returned task lasts as long as the whole grab. Stopping is synchronous,
    /// so an already completed task is returned.
    /// </summary>
    private Task GrabButtonClickAsync()
    {
      if (!IsGrabbing) return StartGrab();
      StopGrab();
      return Task.FromResult(true);
    }    

    /// <summary>
    /// Relies on _statsPollingTimer, which exists only after InitiateStatItemCollection has run.
    /// </summary>
    private Task StartGrab()
    {
      IsGrabbing = true;
      _statsPollingTimer.Start();
      return CameraProxy.GrabAsync();
    }

    private void StopGrab()
    {
      IsGrabbing = false;
      _statsPollingTimer.Stop();
      // Aborting the stream ends the loop in CameraProxy.GrabAsync, which then completes its task.
      CameraProxy.StopGrab();
    }
    #endregion // grab control

    #region save image control
    public DelegateCommand SaveImageCommand { get; set; }
    /// <summary>
    /// Cancelling the dialog does nothing. A failed save is shown in an error box instead of
    /// propagating out of the command.
    /// </summary>
    private void SaveImageClick()
    {
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.DefaultExt = "bmp";
      dlg.Filter = ("Bitmap files (*.bmp)|*.bmp|" +
                     "JPG files (*.jpg)|*.jpg|" +
                     "PNG files (*.png)|*.png|" +
                     "TIF files (*.tif)|*.tif|" +
                     "All files (*.*)|*.*");

      bool? result = dlg.ShowDialog();
      if (result == true)
      {
        try
        {
          CameraProxy.SaveCurrentImage(dlg.FileName);
        }
        catch (System.Exception ex)
        {
          MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }
    #endregion // save image control

    #region forceIP control
    public DelegateCommand ForceIPButton { get; }

    private void ForceIP()
    {
      // U3V cameras are skipped. Every other interface type raises the proxy's ForceMyIP event for
      // its subscribers to handle.
      if (CameraProxy.DeviceDiscoveryInformation[DiscoveryProperties.InterfaceType] == "U3V")
      {
        return;
      }
      CameraProxy.FireForceMyIpEvent();
    }
    #endregion // forceIP control

    #region statistic items

    /// <summary>
    /// Value is read live from the stream's statistics each time a binding asks; UpdateValue only
    /// signals that the value should be re-read.
    /// </summary>
    public class StatisticItem : ViewModelBase
    {
      private readonly Evtetix.Cvb.Driver.Stream _stream;
      private readonly Evtetix.Cvb.Driver.StreamInfo _streamInfo;

      public StatisticItem(Evtetix.Cvb.Driver.Stream stream, Evtetix.Cvb.Driver.StreamInfo si)
      {
        _stream = stream;
        _streamInfo = si;

        Name = si.ToString();
      }

      public double Value { get { return _stream.Statistics[_streamInfo]; } }
      public string Name { get; set; }
      public string Description { get; set; }

      public void UpdateValue()
      {
        NotifyOnPropertyChanged("Value");
      }
    }

    public ObservableCollection<StatisticItem> StatItems { get; set; }

    private Timer _statsPollingTimer;
    private Task _pollingTask;

    private void InitiateStatItemCollection()
    {
      // Each selection creates a new timer and a new collection, with one item per statistic the
      // open stream reports.
      _statsPollingTimer = new Timer(500);
      _statsPollingTimer.Elapsed += StatsPollingTimer_Elapsed;
      StatItems = new ObservableCollection<StatisticItem>();
      foreach (var statisticPair in CameraProxy.Device.Stream.Statistics)
      {
        StatItems.Add(new StatisticItem(CameraProxy.Device.Stream, statisticPair.Key));
      }
    }

    /// <summary>
    /// Runs on a timer thread, and the change notifications are raised from a further pool task
    /// that is stored but not awaited.
    /// </summary>
    private void StatsPollingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      _pollingTask = Task.Run(() =>
      {
        foreach (var item in StatItems)
        {
          item.UpdateValue();
        }
      });
    }

    #endregion // statistic items

    #region discovery information popout

    public DiscoveryInformationProperties DeviceDiscoveryInfoProperties { get; private set; }
    public List<DiscoveryInfoViewModel> AvailableDeviceDiscoveryInfoProperties
    {
      get
      {
        // Recomputed on every read from the wrapped discovery data; the interface list below
        // passes false instead of true.
        return DeviceDiscoveryInfoProperties.GetAllAvailable(true);
      }
    }

    public DiscoveryInformationProperties InterfaceDiscoveryInfoProperties { get; private set; }
    public List<DiscoveryInfoViewModel> AvailableInterfaceDiscoveryInfoProperties
    {
      get
      {
        return InterfaceDiscoveryInfoProperties.GetAllAvailable(false);
      }
    }

    #endregion // discovery information popout

  }
  #endregion
}
