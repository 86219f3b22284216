using System;

namespace Evtetix.Cvb.Foundation
{
  /// <summary>
  /// Represents a pixel value of a <see cref="Image"/>.
  /// </summary>
  public struct ProjectionValue
  {
    /// <summary>
    /// Gets or sets the abscissa of the pixel value.
    /// </summary>
    public double X { get; set; }

    /// <summary>
    /// Gets or sets the ordinate of the pixel value.
    /// </summary>
    public double Y { get; set; }

    /// <summary>
    /// Gets or sets the intensity of the pixel.
    /// </summary>
    public double Value { get; set; }

    /// <summary>
    /// Returns a string representation of this ProjectionValue.
    /// </summary>
    /// <returns>
    /// A string that represents this ProjectionValue.
    /// </returns>
    public override String ToString()
    {
      // The string has the form "(x, y): value" and uses the current culture's number format.
      return string.Format("({0}, {1}): {2}", X, Y, Value);
    }
  }
}
