using System;
using System.Diagnostics;
using System.Linq;

namespace Evtetix.Cvb.Driver
{
  /// <summary>
  /// Represents the notify dictionary for the debugger.
  /// </summary>
  internal class NotifyDictionaryDebugView
  {
    private readonly NotifyDictionary _dictionary;

    public NotifyDictionaryDebugView(NotifyDictionary dictionary)
    {
      // Debugger proxy for a notify dictionary; the dictionary must not be null.
      _dictionary = dictionary ?? throw new ArgumentNullException("dictionary");
    }

    /// <summary>
    /// Gets the notify observables in this dictionary.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    public INotifyObservable[] Items => _dictionary.Values.ToArray();
  }
}
