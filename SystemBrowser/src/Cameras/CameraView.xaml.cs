using System.Windows.Controls;

namespace SystemBrowser.Cameras
{
  /// <summary>
  /// Interaction logic for CameraView.xaml
  /// </summary>
  public partial class CameraView : UserControl
  {
    public CameraView()
    {
      InitializeComponent();
    }
  }
}
