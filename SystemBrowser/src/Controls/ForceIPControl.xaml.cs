using System.Windows.Controls;

namespace SystemBrowser.Controls
{
    /// <summary>
    /// Interaction logic for ForceIPControl.xaml
    /// </summary>
    public partial class ForceIPControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout.
        /// </summary>
        public ForceIPControl()
        {
            this.InitializeComponent();
        }
    }
}
