using System;
using System.Diagnostics.CodeAnalysis;

namespace Evtetix.Cvb.Foundation;

/// <summary>
/// Result of the edge detection
/// </summary>
public readonly struct EdgeResult : IPosition, IQualified
{
    /// <summary>
    /// Empty edge result.
    /// </summary>
    public static readonly EdgeResult Empty;

    /// <summary>
    /// Gets the x component of this point.
    /// </summary>
    public double X { get; }

    /// <summary>
    /// Gets the y component of this point.
    /// </summary>
    public double Y { get; }

    /// <summary>
    /// Gets the quality of this point.
    /// </summary>
    public double Quality { get; }

    /// <summary>
    /// Gets the type of the edge.
    /// </summary>
    public EdgeType Type { get; }

    /// <summary>
    /// Checks for not-equality of two edge results
    /// </summary>
    /// <param name="lhs">Edge result on the left-hand side of the inequality operator</param>
    /// <param name="rhs">Edge result on the right-hand side of the inequality operator</param>
    /// <returns><b>true</b> if the edge results do not describe the same edge result, <b>false</b> otherwise.</returns>
    public static bool operator !=(EdgeResult lhs, EdgeResult rhs)
        => lhs.X != rhs.X || lhs.Y != rhs.Y || lhs.Quality != rhs.Quality || lhs.Type != rhs.Type;

    /// <summary>
    /// Checks for equality of two edge results
    /// </summary>
    /// <param name="lhs">Edge result on the left-hand side of the equality operator</param>
    /// <param name="rhs">Edge result on the right-hand side of the equality operator</param>
    /// <returns><b>true</b> if the edge results describe the same point, <b>false</b> otherwise.</returns>
    public static bool operator ==(EdgeResult lhs, EdgeResult rhs)
        => !(lhs != rhs);

    /// <summary>
    /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
    /// </summary>
    /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>. </param>
    /// <returns>
    /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
        // Null or any other type yields false rather than an exception.
        if (!(obj is EdgeResult))
        {
            return false;
        }

        // Equality compares the doubles with the != operator. A NaN in X, Y or Quality makes a
        // value unequal to itself, and 0.0 equals -0.0.
        return this == (EdgeResult)obj;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    public override int GetHashCode()
        => base.GetHashCode();

    /// <summary>
    /// Constructor of the edge result
    /// </summary>
    /// <param name="x">X coordinate of the edge.</param>
    /// <param name="y">Y coordinate of the edge.</param>
    /// <param name="quality">Quality of the edge.</param>
    /// <param name="type">Type of the edge.</param>
    public EdgeResult(double x, double y, double quality, EdgeType type)
    {
        // Values are stored as given, with no range check on quality or coordinates.
        X = x;
        Y = y;
        Quality = quality;
        // Type takes part in equality but is not shown by ToString. For example, two results at
        // [1;2] @ 0.5 with different types print the same text yet compare unequal.
        Type = type;
    }

    /// <summary>
    /// The edge type comes from the caller, not from nativeResult. Only X, Y and Quality are copied
    /// from the native result.
    /// </summary>
    internal EdgeResult(EdgeResultInternal nativeResult, EdgeType type) : this(nativeResult.X, nativeResult.Y, nativeResult.Quality, type)
    {
    }

    /// <summary>
    /// Returns the concatenated coordnates in the form [X;Y] @ Quality
    /// </summary>
    public override string ToString() => string.Format("[{0};{1}] @ {2:g}", X, Y, Quality);
}
