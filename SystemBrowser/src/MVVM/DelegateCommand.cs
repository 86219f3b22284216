/*
 * Wraps a synchronous or asynchronous delegate as a WPF ICommand. Both factories reject null and
 * store a Func<Task>. The synchronous factory returns an already completed task after the action
 * runs. CanExecute is true for every parameter.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SystemBrowser.MVVM
{
  class DelegateCommand : ICommand 
  {
    private readonly Func<Task> _action;

    public static DelegateCommand FromSync(Action action)
    {
      if (action == null)
        throw new ArgumentNullException(nameof(action));

      return new DelegateCommand(() =>
      {
        action();
        return Task.FromResult(true);
      });
    }
    
    public static DelegateCommand FromAsync(Func<Task> action)
    {
      if (action == null)
        throw new ArgumentNullException(nameof(action));

      return new DelegateCommand(action);
    }

    private DelegateCommand(Func<Task> action)
    {
      _action = action;
    }

    /// <summary>
    /// The task from the delegate is not awaited, so Execute returns at the delegate's first await;
    /// a FromSync action has already finished by then.
    /// </summary>
    public void Execute(object parameter) 
    {
      _action();
    }
    event EventHandler ICommand.CanExecuteChanged 
    { 
      add { _canExecuteChanged += value; } 
      remove { _canExecuteChanged -= value; } 
    }
    private event EventHandler _canExecuteChanged;
    bool ICommand.CanExecute(object parameter) { return true; }
  }
}
