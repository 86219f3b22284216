/*
 * Code-behind for a WPF user control that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SystemBrowser.SysInfo
{
  public partial class SysInfoView : UserControl
  {
    public SysInfoView()
    {
      InitializeComponent();
    }
  }
}
