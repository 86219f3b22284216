/*
 * Holds one name and value pair for display; both are set only by the constructor.
 */
using SystemBrowser.MVVM;
using Evtetix.Cvb.Driver;

namespace SystemBrowser.Cameras
{
    class DiscoveryInfoViewModel : ViewModelBase
    {
        public DiscoveryInfoViewModel(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
