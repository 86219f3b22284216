using System;

namespace Evtetix.Cvb.Minos {
  /// <summary>Event args for the <see cref="TrainingSet.InstanceRemoved"/> event.</summary>
  public class InstanceRemovedEventArgs : EventArgs {
    /// <summary>
    /// Fields are copied out at construction, so handlers see values captured when removal was
    /// reported.
    /// </summary>
    internal InstanceRemovedEventArgs(TrainingSet.InstanceInfo inst) {
      Image = inst.SourceImage;
      // Location is converted to a Point2D here rather than exposing the instance's own location
      // type.
      Location = inst.Location.ToPoint2D();
      Model = inst.Model;
    }

    /// <summary>The image from which the removed instance originated.</summary>
    public TrainingSet.ImageInfo Image { get; private set; }

    /// <summary>The location of the removed instance.</summary>
    public Point2D Location { get; private set; }

    /// <summary>The model to which the removed instance belonged (if any).</summary>
    public TrainingSet.ModelInfo Model { get; private set; }
  }
}
