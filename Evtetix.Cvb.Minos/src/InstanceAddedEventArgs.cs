using System;

namespace Evtetix.Cvb.Minos {
  /// <summary>Event args for the <see cref="TrainingSet.InstanceAdded"/> event.</summary>
  public class InstanceAddedEventArgs : EventArgs {
    /// <summary>
    /// The constructor is internal, so only code in this assembly raises the event; the instance is
    /// passed through as given.
    /// </summary>
    internal InstanceAddedEventArgs(TrainingSet.InstanceInfo mdl) {
      NewInstance = mdl;
    }

    /// <summary>The new <see cref="TrainingSet.InstanceInfo"/>.</summary>
    public TrainingSet.InstanceInfo NewInstance { get; private set; }
  }
}
