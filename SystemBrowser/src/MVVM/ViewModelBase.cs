/*
 * Base for view models. NotifyOnPropertyChanged raises PropertyChanged, and CallerMemberName
 * supplies the calling property's name when none is given.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SystemBrowser.MVVM
{
  class ViewModelBase : IViewModel, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
