using System;

namespace Evtetix.Cvb.Foundation {

  /// <summary>
  ///  Represents a single blob.
  /// </summary>
  public struct BlobResult: IPosition, ISized
  {

    /// <summary>
    ///  Initializes a new blob with specified index from the given
    ///  analyzer.
    /// </summary>
    internal BlobResult(BlobAnalyzer analyzer, int index)
    {
      Double x_, y_;
      // Each property is read from the analyzer by index, so the analyzer must still be alive and
      // must have run before this constructor is called.
      FoundationLib.FBlobGetCenterEx(analyzer.Handle, index, out x_, out y_);
      this.Center = new Point2Dd(x_, y_);
      int size;
      // The native call returns the size as an integer; it is stored in a double property.
      FoundationLib.FBlobGetSize(analyzer.Handle, index, out size);
      this.Size = size;
      int x, y, width, height;
      FoundationLib.FBlobGetBoundingBoxEx(analyzer.Handle, index, out x, out y, out width, out height);
      // The native call gives the box's width and height, so they go to Size2D as they are.
      this.BoundingBox = new Rect() {Location = new Point2D(x, y), Size = new Size2D(width, height)};
      double min, max, ratio, angle;
      FoundationLib.FBlobGetMoments(analyzer.Handle, index, out min, out max, out ratio, out angle);
      this.MinimumMoment = min;
      this.MaximumMoment = max;
      this.MomentRatio = ratio;
      // The moment angle comes from the native call in radians.
      this.MomentAngle = Angle.FromRadians(angle, true);
      int x0, y0, x1, y1;
      FoundationLib.FBlobGetMinMomentPointsEx(analyzer.Handle, index, out x0, out y0, out x1, out y1);
      // Stored as a read-only list of the two points, so callers cannot replace them.
      this.MinimumMomentPoints = Array.AsReadOnly(new[] { new Point2D(x0, y0), new Point2D(x1, y1)});
    }
    
    /// <summary>
    ///  Gets the blob's position.
    /// </summary>
    public readonly Point2Dd Center;

    /// <summary>
    ///  Gets the blob's horizontal position in pixel coordinates.
    /// </summary>
    public Double X { get { return this.Center.X; } }

    /// <summary>
    ///  Gets the blob's vertical position in pixel coordinates.
    /// </summary>
    public Double Y { get { return this.Center.Y; } }

    /// <summary>
    ///  Gets the blob's size.
    /// </summary>
    public double Size { get; private set; }

    /// <summary>
    ///  Gets the blob's bounding box.
    /// </summary>
    public Rect BoundingBox { get; private set; }

    /// <summary>
    ///  Gets the blob's minimum moment.
    /// </summary>
    public double MinimumMoment { get; private set; }

    /// <summary>
    ///  Gets the blob's maximum moment.
    /// </summary>
    public double MaximumMoment { get; private set; }

    /// <summary>
    ///  Gets the blob's moment ratio.
    /// </summary>
    public double MomentRatio { get; private set; }

    /// <summary>
    ///  Gets the blob's moment angle.
    /// </summary>
    public Angle MomentAngle { get; private set; }

    /// <summary>
    ///  Gets the blob's minimum moment points.
    /// </summary>
    public System.Collections.Generic.IList<Point2D> MinimumMomentPoints { get; private set; }
    
    /// <inheritdoc/>
    public override string ToString()
    {
      return string.Format("[Size {0} @ {1}]", Size, Center);
    }    
  }
}
