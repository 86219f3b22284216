using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
  /// <summary>
  /// Provides methods for searching edges in images.
  /// </summary>
  public static class Edge
  {
    /// <summary>
    /// Searches for the first edge of a specified type in the entire image.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <returns>
    /// The first edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult FindFirst(ImagePlane plane, EdgeSearchMode mode, EdgeType type, double threshold)
    {
      return FindFirst(plane, mode, type, threshold, 1.0);
    }

    /// <summary>
    /// Searches for the first edge of a specified type in the entire image.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <param name="density">The image density with which the search is to take place.</param>
    /// <returns>
    /// The first edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="density"/> or <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult FindFirst(ImagePlane plane, EdgeSearchMode mode, EdgeType type, double threshold, double density)
    {
      return FindFirst(plane, new Area2D(plane.Parent.Bounds), mode, type, threshold, density);
    }

    /// <summary>
    /// Searches for the first edge of a specified type in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <returns>
    /// The first edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult FindFirst(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type, double threshold)
    {
      return FindFirst(plane, aoi, mode, type, threshold, 1.0);
    }

    /// <summary>
    /// Searches for the first edge of a specified type in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// The first edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="density"/> or <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult FindFirst(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type, double threshold, double density)
    {
      // Stepwise edges are supported only by the second-derivative search, so any other mode is
      // rejected before the native library is called.
      if ((type == EdgeType.Stepwise) && (mode != EdgeSearchMode.SecondDerivativeSubPixel))
        throw new InvalidOperationException(string.Format(Messages.InvalidCombination, type.ToString(), EdgeSearchMode.SecondDerivativeSubPixel.ToString()));
      // The density is checked here because the native calls take it as a whole number of
      // thousandths, and the cast below does not clamp it.
      if ((density < 0.0) || (density > 1.0))
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, nameof(density), 1.0));

      // Starts as Empty so that an enum value not covered by the switch returns Empty instead of
      // an unset result.
      EdgeResult result = EdgeResult.Empty;
      switch (mode)
      {
        case EdgeSearchMode.Contrast:
          // The density is passed in thousandths and truncated toward zero: 0.5 becomes 500, and
          // 0.9999 becomes 999 rather than 1000. The non-derivative searches take polarity only as
          // a positive-or-not flag, so every type other than Positive is searched as a negative
          // edge.
          result = EdgeProcessing(plane, (out EdgeResult x) => EdgeLib.CFindFirstEdge(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, out x));
          break;
        case EdgeSearchMode.ContrastSubPixel:
          result = EdgeProcessing(plane, (out EdgeResult x) => EdgeLib.CSFindFirstEdge(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, out x));
          break;
        case EdgeSearchMode.Intensity:
          result = EdgeProcessing(plane, (out EdgeResult x) => EdgeLib.TFindFirstEdge(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, out x));
          break;
        case EdgeSearchMode.IntensitySubPixel:
          result = EdgeProcessing(plane, (out EdgeResult x) => EdgeLib.TSFindFirstEdge(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, out x));
          break;
        case EdgeSearchMode.SecondDerivativeSubPixel:
          // The second-derivative search takes the full edge type as an integer, because it must
          // tell Stepwise apart from the other polarities.
          result = EdgeProcessing(plane, (out EdgeResult x) => EdgeLib.OSFindFirstEdge(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, (int)type, out x));
          break;
      }

      // the native library does not set the edge polarity; do it here if an edge was found
      if (result != EdgeResult.Empty)
        result = new EdgeResult(result.X, result.Y, result.Quality, type);
      // A found edge carries the requested type, and Empty is returned unchanged so that callers
      // can still compare it against EdgeResult.Empty.
      return result;
    }

    /// <summary>
    /// Searches for a pair of edges in the entire image.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, EdgeSearchMode mode, EdgeType type1, EdgeType type2, double threshold)
    {
      // The single threshold is used for both edges of the pair.
      return FindPair(plane, mode, type1, threshold, type2, threshold, 1.0);
    }

    /// <summary>
    /// Searches for a pair of edges in the entire image.
    /// </summary>
    /// <remarks>
    /// Uses distinct thresholds for the search of the first and second edge.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="threshold1">The minimum filter quality for the search of the first edge.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold2">The minimum filter quality for the search of the second edge.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// One or both of the specified thresholds are not within the allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, EdgeSearchMode mode, EdgeType type1, double threshold1, EdgeType type2, double threshold2)
    {
      return FindPair(plane, mode, type1, threshold1, type2, threshold2, 1.0);
    }

    /// <summary>
    /// Searches for a pair of edges in the entire image.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <param name="density">The image density with which the search is to take place.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="density"/> or <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, EdgeSearchMode mode, EdgeType type1, EdgeType type2, double threshold, double density)
    {
      // The whole image bounds become the search area, so the pair search covers every pixel row
      // and column.
      return FindPair(plane, new Area2D(plane.Parent.Bounds), mode, type1, threshold, type2, threshold, density);
    }

    /// <summary>
    /// Searches for a pair of edges in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type1, EdgeType type2, double threshold)
    {
      // Density defaults to 1.0 through the overload with separate thresholds.
      return FindPair(plane, aoi, mode, type1, threshold, type2, threshold);
    }

    /// <summary>
    /// Searches for a pair of edges in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="density"/> or <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type1, EdgeType type2, double threshold, double density)
    {
      // The same threshold is applied to the first and the second edge.
      return FindPair(plane, aoi, mode, type1, threshold, type2, threshold, density);
    }

    /// <summary>
    /// Searches for a pair of edges in the entire image.
    /// </summary>
    /// <remarks>
    /// Uses distinct thresholds for the search of the first and second edge.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="threshold1">The minimum filter quality for the search of the first edge.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold2">The minimum filter quality for the search of the second edge.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// One or both of the specified thresholds or the specified <paramref name="density"/> is not within the
    /// allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, EdgeSearchMode mode, EdgeType type1, double threshold1, EdgeType type2, double threshold2, double density)
    {
      // The image bounds are wrapped as an Area2D, so the region overloads and this one share one
      // validation path.
      return FindPair(plane, new Area2D(plane.Parent.Bounds), mode, type1, threshold1, type2, threshold2, density);
    }

    /// <summary>
    /// Searches for a pair of edges in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="threshold1">The minimum filter quality for the search of the first edge.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold2">The minimum filter quality for the search of the second edge.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// One or both of the specified thresholds are not within the allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type1, double threshold1, EdgeType type2, double threshold2)
    {
      // Full resolution is used, and both thresholds are passed through unchanged.
      return FindPair(plane, aoi, mode, type1, threshold1, type2, threshold2, 1.0);
    }

    /// <summary>
    /// Searches for a pair of edges in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// Uses distinct thresholds for the search of the first and second edge.
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="mode">The search mode for the edges.</param>
    /// <param name="type1">The type of the first edge to search.</param>
    /// <param name="threshold1">The minimum filter quality for the search of the first edge.</param>
    /// <param name="type2">The type of the second edge to search.</param>
    /// <param name="threshold2">The minimum filter quality for the search of the second edge.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// A pair of <see cref="EdgeResult"/> objects that represent the edges that were found or a pair of
    /// <see cref="EdgeResult"/> objects that equal <see cref="EdgeResult.Empty"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combinations of <paramref name="mode"/> and <paramref name="type1"/> or <paramref name="mode"/> and
    /// <paramref name="type2"/> are not valid. Whenever used, both edge types must be
    /// <see cref="Foundation.EdgeType.Stepwise"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// One or both of the specified thresholds or the specified <paramref name="density"/> is not within the
    /// allowed range.
    /// </exception>
    public static EdgeResultPair FindPair(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type1, double threshold1, EdgeType type2, double threshold2, double density)
    {
      // Each edge type is checked on its own, so one Stepwise type with a non-derivative mode is
      // enough to throw.
      if ((type1 == EdgeType.Stepwise) && (mode != EdgeSearchMode.SecondDerivativeSubPixel))
        throw new InvalidOperationException(string.Format(Messages.InvalidCombination, type1.ToString(), EdgeSearchMode.SecondDerivativeSubPixel.ToString()));
      if ((type2 == EdgeType.Stepwise) && (mode != EdgeSearchMode.SecondDerivativeSubPixel))
        throw new InvalidOperationException(string.Format(Messages.InvalidCombination, type2.ToString(), EdgeSearchMode.SecondDerivativeSubPixel.ToString()));
      // The same [0, 1] range rule applies as for single-edge searches. The value is sent as
      // thousandths, so 0.25 becomes 250.
      if ((density < 0.0) || (density > 1.0))
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, nameof(density), 1.0));

      // Both edges start as Empty, so a mode outside the switch yields an all-Empty pair.
      EdgeResultPair result = new EdgeResultPair() { First = EdgeResult.Empty, Second = EdgeResult.Empty };
      switch (mode)
      {
        case EdgeSearchMode.Contrast:
          // The lambda writes straight into the fields of the local pair through out parameters;
          // EdgeResultPair must keep First and Second as fields for this to compile. The bool
          // returned by the native call is discarded.
          EdgeProcessing(plane, () => EdgeLib.CFindEdgePair(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold1, type1 == EdgeType.Positive, out result.First, threshold2, type2 == EdgeType.Positive, out result.Second));
          break;
        case EdgeSearchMode.ContrastSubPixel:
          EdgeProcessing(plane, () => EdgeLib.CSFindEdgePair(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold1, type1 == EdgeType.Positive, out result.First, threshold2, type2 == EdgeType.Positive, out result.Second));
          break;
        case EdgeSearchMode.Intensity:
          EdgeProcessing(plane, () => EdgeLib.TFindEdgePair(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold1, type1 == EdgeType.Positive, out result.First, threshold2, type2 == EdgeType.Positive, out result.Second));
          break;
        case EdgeSearchMode.IntensitySubPixel:
          EdgeProcessing(plane, () => EdgeLib.TSFindEdgePair(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold1, type1 == EdgeType.Positive, out result.First, threshold2, type2 == EdgeType.Positive, out result.Second));
          break;
        case EdgeSearchMode.SecondDerivativeSubPixel:
          // Only the second-derivative pair search passes the full edge type, which Stepwise
          // needs.
          EdgeProcessing(plane, () => EdgeLib.OSFindEdgePair(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold1, (int)type1, out result.First, threshold2, (int)type2, out result.Second));
          break;
      }

      // the native library does not set the edge polarity; do it here if an edge was found
      EdgeResult first = result.First;
      // Each edge gets its own requested type, and only if it was found; an Empty half of the pair
      // stays Empty.
      if (first != EdgeResult.Empty)
        result.First = new EdgeResult(first.X, first.Y, first.Quality, type1);
      EdgeResult second = result.Second;
      if (result.Second != EdgeResult.Empty)
        result.Second = new EdgeResult(second.X, second.Y, second.Quality, type2);
      return result;
    }

    /// <summary>
    /// Searches for all edges of a specified type in the entire image.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edges are searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <returns>
    /// A collection of <see cref="EdgeResult"/> objects that represent the found edges or an empty collection.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult[] FindAll(ImagePlane plane, EdgeSearchMode mode, EdgeType type, double threshold)
    {
      // Density defaults to 1.0, which is passed on as 1000 thousandths.
      return FindAll(plane, mode, type, threshold, 1.0);
    }

    /// <summary>
    /// Searches for all edges of a specified type in the entire image.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edges are searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// A collection of <see cref="EdgeResult"/> objects that represent the found edges or an empty collection.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="density"/> or <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult[] FindAll(ImagePlane plane, EdgeSearchMode mode, EdgeType type, double threshold, double density)
    {
      // The whole image bounds serve as the search region.
      return FindAll(plane, new Area2D(plane.Parent.Bounds), mode, type, threshold, density);
    }

    /// <summary>
    /// Searches for all edges of a specified type in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edges are searched.</param>
    /// <param name="aoi">The region in which the edges are searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <returns>
    /// A collection of <see cref="EdgeResult"/> objects that represent the found edges or an empty collection.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="threshold"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult[] FindAll(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type, double threshold)
    {
      // Full resolution is used for the region search.
      return FindAll(plane, aoi, mode, type, threshold, 1.0);
    }

    /// <summary>
    /// Searches for all edges of a specified type in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edges are searched.</param>
    /// <param name="aoi">The region in which the edges are searched.</param>
    /// <param name="mode">The search mode for the edge.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="threshold">The minimum filter quality in gray values.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// A collection of <see cref="EdgeResult"/> objects that represent the found edges or an empty collection.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// The combination of <paramref name="mode"/> and <paramref name="type"/> is not valid. If <paramref name="type"/> is
    /// <see cref="Foundation.EdgeType.Stepwise"/>, then <paramref name="mode"/> must be
    /// <see cref="Foundation.EdgeSearchMode.SecondDerivativeSubPixel"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="threshold"/> or <paramref name="density"/> is not within the allowed range.
    /// </exception>
    public static unsafe EdgeResult[] FindAll(ImagePlane plane, Area2D aoi, EdgeSearchMode mode, EdgeType type, double threshold, double density)
    {
      // The same Stepwise rule applies as for the single and pair searches, and it is checked
      // before any buffer is allocated.
      if ((type == EdgeType.Stepwise) && (mode != EdgeSearchMode.SecondDerivativeSubPixel))
        throw new InvalidOperationException(string.Format(Messages.InvalidCombination, type.ToString(), EdgeSearchMode.SecondDerivativeSubPixel.ToString()));
      if ((density < 0.0) || (density > 1.0))
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, nameof(density), 1.0));

      // The second-derivative path returns a native list handle whose size the native side
      // decides. The other modes instead fill a buffer that is allocated here.
      if (mode == EdgeSearchMode.SecondDerivativeSubPixel)
      {
        // use the "new" OS search since it does not have a maximum edge count
        IntPtr results = EdgeProcessing(plane, (out IntPtr x) => EdgeLib.OSFindAllEdges(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, (int)type, out x));
        // The native list must be released even if the conversion throws, so the release sits in a
        // finally block.
        try
        {
          return EdgeResultsToArray(results, type);
        }
        finally { EdgeLib.ReleaseEdgeResults(results); }
      }
      else
      {
        // set the maximum number of edges; set it to twice the expected number of edges
        Size2Dd size = aoi.Size;
        // The capacity is twice the area's width, rounded: an area 320.4 wide gives 641 slots.
        // Edges beyond this capacity cannot be reported.
        EdgeResultInternal[] results = new EdgeResultInternal[(int)Math.Round(size.Width * 2.0)];
        int count = 0;
        // The array is pinned so that the native search can write into it; the pointer is valid
        // only inside this block.
        fixed (EdgeResultInternal* resPtr = &results[0])
        {
          // The capacity is passed as an IntPtr, which is the size the native signature expects
          // for this count.
          IntPtr maxEdges = new IntPtr(results.Length);
          IntPtr edgeCount = IntPtr.Zero;
          IntPtr resultsPtr = new IntPtr(resPtr);
          // Stepwise cannot reach this switch, because the guard above allows Stepwise only in the
          // second-derivative mode.
          switch (mode)
          {
            case EdgeSearchMode.Contrast:
              EdgeProcessing(plane, () => EdgeLib.CFindAllEdges(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, maxEdges, resultsPtr, out edgeCount));
              break;
            case EdgeSearchMode.ContrastSubPixel:
              EdgeProcessing(plane, () => EdgeLib.CSFindAllEdges(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, maxEdges, resultsPtr, out edgeCount));
              break;
            case EdgeSearchMode.Intensity:
              EdgeProcessing(plane, () => EdgeLib.TFindAllEdges(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, maxEdges, resultsPtr, out edgeCount));
              break;
            case EdgeSearchMode.IntensitySubPixel:
              EdgeProcessing(plane, () => EdgeLib.TSFindAllEdges(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, threshold, type == EdgeType.Positive, maxEdges, resultsPtr, out edgeCount));
              break;
          }
          // The count is read while still inside the fixed block, and only that many entries of
          // the buffer are copied below.
          count = edgeCount.ToInt32();
        }
        // A count of zero gives an empty array, never null.
        EdgeResult[] internalResults = new EdgeResult[count];
        for (int i = 0; i < count; i++)
          internalResults[i] = new EdgeResult(results[i], type);
        return internalResults;
      }
    }

    #region privates

    /// <summary>
    /// A delegate type is needed because the built-in Func and Action cannot declare an out
    /// parameter, and the native wrappers return their result through one.
    /// </summary>
    internal delegate void OutAction<TOut>(out TOut x);

    /// <summary>
    /// This validates the plane before the native call and returns whatever the call writes. The
    /// native call's own return value is discarded.
    /// </summary>
    internal static TOut EdgeProcessing<TOut>(ImagePlane plane, OutAction<TOut> fn)
    {
      // The check must come before the delegate runs, so the native code never receives a disposed
      // handle or a float plane.
      ThrowOnInvalidInput(plane);
      fn(out TOut result);
      return result;
    }

    /// <summary>
    /// This overload is for native calls that fill caller-owned storage, such as the pair fields or
    /// the pinned buffer, and report only success.
    /// </summary>
    private static bool EdgeProcessing(ImagePlane plane, Func<bool> fn)
    {
      ThrowOnInvalidInput(plane);
      return fn();
    }

    private static void ThrowOnInvalidInput(ImagePlane plane)
    {
      // Only the parent image's disposal is checked; the plane index is passed through as it is.
      if (plane.Parent.IsDisposed)
        throw new ObjectDisposedException(plane.Parent.GetType().Name);
      // Floating-point planes are rejected here, and the exception is built from a native result
      // code.
      if (plane.DataType.IsFloat)
        throw CvbException.FromCvbResult(ErrorCodes.InvalidDatatype);
    }

    /// <summary>
    /// This copies a native edge list into managed results without taking ownership; the caller
    /// must still release the handle.
    /// </summary>
    internal static EdgeResult[] EdgeResultsToArray(IntPtr p, EdgeType type)
    {
      // The array size is taken from the native count, so an empty list gives an empty array.
      EdgeResult[] internalResults = new EdgeResult[EdgeLib.EdgeResultsCount(p)];
      for (int i = 0; i < internalResults.Length; i++)
      {
        EdgeLib.EdgeResult(p, i, out double x, out double y, out double quality);
        // Each edge is routed through EdgeResultInternal so that it is built the same way as
        // results from the fixed-buffer path.
        internalResults[i] = new EdgeResult(new EdgeResultInternal() { X = x, Y = y, Quality = quality }, type);
      }
      return internalResults;
    }

    #endregion

    #region API V4 (deprecated)

    /// <summary>
    /// Searches for the best edge of a specified type in the entire image.
    /// </summary>
    /// <remarks>
    /// Always uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="type">The type of the edge.</param>
    /// <returns>
    /// The best edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    public static EdgeResult FindBest(ImagePlane plane, EdgeType type)
    {
      // Full resolution is used for the best-edge search.
      return FindBest(plane, type, 1.0);
    }

    /// <summary>
    /// Searches for the best edge of a specified type in the entire image.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// The best edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="density"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult FindBest(ImagePlane plane, EdgeType type, double density)
    {
      // The whole image bounds become the search area.
      return FindBest(plane, new Area2D(plane.Parent.Bounds), type, density);
    }

    /// <summary>
    /// Searches for the best edge of a specified type in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="type">The type of the edge.</param>
    /// <returns>
    /// The best edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    public static EdgeResult FindBest(ImagePlane plane, Area2D aoi, EdgeType type)
    {
      return FindBest(plane, aoi, type, 1.0);
    }

    /// <summary>
    /// Searches for the best edge of a specified type in the specified region of interest.
    /// </summary>
    /// <remarks>
    /// A lower density factor may be used to speed up the search. It must be in the range [0, 1], where 0 corresponds
    /// to the lowest and 1 to the highest possible resolution.
    /// </remarks>
    /// <param name="plane">The plane in which the edge is searched.</param>
    /// <param name="aoi">The region in which the edge is searched.</param>
    /// <param name="type">The type of the edge.</param>
    /// <param name="density">The image density with which the edge search is to take place.</param>
    /// <returns>
    /// The best edge found in the search region or <see cref="EdgeResult.Empty"/> if no edge was found.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The parent image of <paramref name="plane"/> is disposed.
    /// </exception>
    /// <exception cref="ArgumentNullException">
    /// The specified <paramref name="aoi"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The specified <paramref name="density"/> is not within the allowed range.
    /// </exception>
    public static EdgeResult FindBest(ImagePlane plane, Area2D aoi, EdgeType type, double density)
    {
      // Only density is validated here. The type is passed to the native call as an integer with
      // no mode check, because this search has no mode.
      if ((density < 0.0) || (density > 1.0))
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, nameof(density), 1.0));

      // Unlike the newer searches, the result is returned as the native call leaves it, with no
      // polarity restamped.
      return EdgeProcessing(plane, (out EdgeResult x) => EdgeLib.OSFindBestEdge(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi, (int)type, out x));
    }

    /// <summary>
    /// Projects (by averaging) a region from a plane onto an internal pixmap.
    /// </summary>
    /// <remarks>
    /// Uses a density factor of 1.0, which corresponds to full resolution.
    /// </remarks>
    /// <param name="plane">The plane from which the image will be projected.</param>
    /// <param name="aoi">The region of the image that will be projected.</param>
    /// <exception cref="ObjectDisposedException">
    /// One of the following applies:
    /// <list type="bullet">
    /// <item><description>The specified <paramref name="aoi"/> is null.</description></item>
    /// <item><description>The parent image of <paramref name="plane"/> is disposed.</description></item>
    /// </list>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    public static void WriteProjection(ImagePlane plane, Area2D aoi)
    {
      // Density defaults to 1.0.
      WriteProjection(plane, aoi, 1.0);
    }

    /// <summary>
    /// Projects (by averaging) a region from a plane onto an internal pixmap.
    /// </summary>
    /// <param name="plane">The plane from which the image will be projected.</param>
    /// <param name="aoi">The region of the image that will be projected.</param>
    /// <param name="density">The density.</param>
    /// <exception cref="ObjectDisposedException">
    /// One of the following applies:
    /// <list type="bullet">
    /// <item><description>The specified <paramref name="aoi"/> is null.</description></item>
    /// <item><description>The parent image of <paramref name="plane"/> is disposed.</description></item>
    /// </list>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="plane"/> is a floating point image.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="density"/> is not within the allowed range.
    /// </exception>
    public static void WriteProjection(ImagePlane plane, Area2D aoi, double density)
    {
      // The same [0, 1] rule applies, and the value is sent as thousandths.
      if ((density < 0.0) || (density > 1.0))
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, nameof(density), 1.0));

      // The projection is written into state held by the native library. No value is returned, and
      // the native call's success flag is discarded.
      EdgeProcessing(plane, () => EdgeLib.WriteProjection(plane.Parent.Handle, plane.Plane, (int)(density * 1000.0), aoi));
    }

    #endregion
  }
}
