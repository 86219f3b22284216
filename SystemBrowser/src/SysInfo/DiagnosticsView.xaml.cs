using System.Windows.Controls;

namespace SystemBrowser.SysInfo
{
  /// <summary>
  /// Interaction logic for DiagnosticsView.xaml
  /// </summary>
  public partial class DiagnosticsView : UserControl
  {
    public DiagnosticsView()
    {
      InitializeComponent();
    }
  }
}
