using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using Evtetix.Cvb;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Collections.Generic {
  /// <summary>
  /// Provides extension methods for collections of results.
  /// </summary>
  public static class CollectionExtensions {
    // PRIVATE MEMBERS

    /// <summary>
    /// Default sort direction for all coordinates that implement INamed.
    /// </summary>
    const SortDirection INamedSortDirectionDefault = SortDirection.Ascending;

    /// <summary>
    /// Default sort direction for all coordinates that implement IQualified.
    /// </summary>
    const SortDirection IQualifiedSortDirectionDefault = SortDirection.Descending;

    /// <summary>
    /// Default sort direction for all coordinates that implement ISized.
    /// </summary>
    const SortDirection ISizedSortDirectionDefault = SortDirection.Descending;

    /// <summary>
    /// Default sort direction for all coordinates that implement IScaled.
    /// </summary>
    const SortDirection IScaledSortDirectionDefault = SortDirection.Descending;

    /// <summary>
    /// Default sort direction for all coordinates that implement IRotated.
    /// </summary>
    const SortDirection IRotatedSortDirectionDefault = SortDirection.Ascending;

    /// <summary>
    /// Default sort direction for the SortByDistance method.
    /// </summary>
    const SortDirection ByDistanceSortDirectionDefault = SortDirection.Ascending;

    /// <summary>
    /// Sorts a collection by the object's names in alphabetical order.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    /// <remarks>
    /// The name of an object is typically set by the indexing engine.
    /// The names are stringified values of a typically increasing indices.
    /// </remarks>
    public static IEnumerable<TObject> SortByName<TObject>(this IEnumerable<TObject> coll, SortDirection direction) where TObject : INamed {
      // Names use the default culture-sensitive string order, so "1", "2", "10" ascending come out
      // as "1", "10", "2". OrderBy is deferred and stable.
      return direction == SortDirection.Ascending ?
        coll.OrderBy((TObject t) => t.Name) :
        coll.OrderByDescending((TObject t) => t.Name);
    }

    /// <summary>
    /// Sorts a collection by the object's names in alphabetical order.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByName<TObject>(this IEnumerable<TObject> coll) where TObject : INamed {
      return SortByName(coll, SortDirection.Ascending);
    }

    /// <summary>
    /// Returns the names of all objects as one string in the given order.
    /// </summary>
    /// <returns>Concatenated string of the objects' names.</returns>
    public static string AsString<TObject>(this IEnumerable<TObject> coll) where TObject : INamed {
      var outputString = string.Empty;
      foreach (var t in coll) {
        // Names are joined without a separator: "1", "2", "10" give "1210"; an empty collection
        // gives an empty string.
        outputString += t.Name;
      }
      return outputString;
    }

    /// <summary>
    /// Returns all objects with a quality higher than a specific threshold. Negative qualities are treated as inverse.
    /// </summary>
    /// <returns>Threshold filtered collection.</returns>
    public static IEnumerable<TObject> Threshold<TObject>(this IEnumerable<TObject> coll, double threshold) where TObject : IQualified {
      // The threshold is inclusive and the signed quality is compared, so a quality of -0.9 fails
      // a threshold of 0.5. Evaluation is deferred.
      return coll.Where((TObject x) => x.Quality >= threshold);
    }

    /// <summary>
    /// Returns all objects with an absolute quality higher than a specific threshold.
    /// Negative qualities are treated as inverse.
    /// </summary>
    /// <returns>Threshold filtered collection.</returns>
    public static IEnumerable<TObject> ThresholdAbsolute<TObject>(this IEnumerable<TObject> coll, double threshold) where TObject : IQualified {
      // With absolute values a quality of -0.9 passes a threshold of 0.5.
      return coll.Where((TObject x) => Math.Abs(x.Quality) >= threshold);
    }

    /// <summary>
    /// Sorts a collection by the object's qualities. Negative qualities are treated as inverse.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByQuality<TObject>(this IEnumerable<TObject> coll, SortDirection direction) where TObject : IQualified {
      // The sort is stable: equal qualities keep their input order.
      return direction == SortDirection.Ascending ?
        coll.OrderBy((TObject t) => t.Quality) :
        coll.OrderByDescending((TObject t) => t.Quality);
    }

    /// <summary>
    /// Sorts a collection by the objects' qualities. Negative qualities are treated as inverse.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByQuality<TObject>(this IEnumerable<TObject> coll) where TObject : IQualified {
      // Without a direction the highest quality comes first.
      return SortByQuality(coll, SortDirection.Descending);
    }

    /// <summary>
    /// Sorts a collection by the objects' absolute qualities. Negative qualities are treated as inverse.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByAbsoluteQuality<TObject>(this IEnumerable<TObject> coll, SortDirection direction) where TObject : IQualified {
      return direction == SortDirection.Ascending ?
        coll.OrderBy((TObject t) => Math.Abs(t.Quality)) :
        coll.OrderByDescending((TObject t) => Math.Abs(t.Quality));
    }

    /// <summary>
    /// Sorts a collection by the objects' absolute qualities. Negative qualities are treated as inverse.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByAbsoluteQuality<TObject>(this IEnumerable<TObject> coll) where TObject : IQualified {
      return SortByAbsoluteQuality(coll, SortDirection.Descending);
    }

    /// <summary>
    /// Sorts a collection by the objects' sizes.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortBySize<TObject>(this IEnumerable<TObject> coll, SortDirection direction) where TObject : ISized {
      return direction == SortDirection.Ascending ?
        coll.OrderBy((TObject t) => t.Size) :
        coll.OrderByDescending((TObject t) => t.Size);
    }

    /// <summary>
    /// Sorts a collection by the objects' sizes in descending order.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortBySize<TObject>(this IEnumerable<TObject> coll) where TObject : ISized {
      // Without a direction the largest size comes first.
      return SortBySize(coll, SortDirection.Descending);
    }

    /// <summary>
    /// Sorts a collection by the objects' rotations.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByRotation<TObject>(this IEnumerable<TObject> coll, SortDirection direction) where TObject : IRotated {
      return direction == SortDirection.Ascending ?
        coll.OrderBy((TObject t) => t.Rotation) :
        coll.OrderByDescending((TObject t) => t.Rotation);
    }

    /// <summary>
    /// Sorts a collection by the objects' rotations.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByRotation<TObject>(this IEnumerable<TObject> coll) where TObject : IRotated {
      // Rotation defaults to ascending, unlike quality, size and scale.
      return SortByRotation(coll, SortDirection.Ascending);
    }

    /// <summary>
    /// Sorts a collection by the objects' scales.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByScale<TObject>(this IEnumerable<TObject> coll, SortDirection direction) where TObject : IScaled {
      return direction == SortDirection.Ascending ?
        coll.OrderBy((TObject t) => t.Scale) :
        coll.OrderByDescending((TObject t) => t.Scale);
    }

    /// <summary>
    /// Sorts a collection by the objects' scales.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByScale<TObject>(this IEnumerable<TObject> coll) where TObject : IScaled {
      // Without a direction the largest scale comes first.
      return SortByScale(coll, SortDirection.Descending);
    }

    /// <summary>
    /// Gets the center position of all objects in collection.
    /// </summary>
    /// <returns>Center position.</returns>
    public static Point2Dd GetCenter<TObject>(this IEnumerable<TObject> list) where TObject : IPosition {
      var cx = 0.0;
      var cy = 0.0;
      var count = 0;
      foreach (var item in list) {
        var p = (IPosition)item;
        cx += p.X;
        cy += p.Y;
        ++count;
      }
      // An empty list leaves count at 0, and 0.0 / 0 makes both coordinates NaN.
      cx /= count;
      cy /= count;
      return new Point2Dd(cx, cy);
    }

    /// <summary>
    /// Sorts a collection by a given direction.
    /// </summary>
    /// <param name="sortDirection">A vector describing the direction of sorting the position. e.g. if sortDirection is (1,0), the items will be sorted
    ///                             increasingly by their x position</param>
    /// <returns>Sorted collection.</returns>
    /// <remarks>
    /// <paramref name="sortDirection"/> may be one of the predefined values <see cref="CompareByPosition.LeftToRight"/>,
    /// <see cref="CompareByPosition.RightToLeft"/>, <see cref="CompareByPosition.TopToBottom"/>, or
    /// <see cref="CompareByPosition.BottomToTop"/>.
    /// </remarks>
    public static IEnumerable<TObject> SortByPosition<TObject>(this IEnumerable<TObject> list, IPosition sortDirection) where TObject : IPosition {
      // Positions are ordered by their projection onto the direction vector; only its orientation
      // matters, so (2, 0) sorts like (1, 0). Equal projections keep input order.
      return list.OrderBy((TObject t) => (IPosition)t, new CompareByPosition(sortDirection));
    }

    /// <summary>
    /// Sorts a collection by the distance to a given position.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByDistance<TObject>(this IEnumerable<TObject> coll, IPosition sortCenter, SortDirection sortDirection) where TObject : IPosition {
      // Squared distance gives the same order as true distance without a square root; e.g. center
      // (0, 0) and point (3, 4) give key 25.
      return sortDirection == SortDirection.Ascending ?
        coll.OrderBy((t) => (((t.X - sortCenter.X) * (t.X - sortCenter.X)) + ((t.Y - sortCenter.Y) * (t.Y - sortCenter.Y)))) :
        coll.OrderByDescending((t) => (((t.X - sortCenter.X) * (t.X - sortCenter.X)) + ((t.Y - sortCenter.Y) * (t.Y - sortCenter.Y))));
    }

    /// <summary>
    /// Sorts a collection by the distance to a given position.
    /// </summary>
    /// <returns>Sorted collection.</returns>
    public static IEnumerable<TObject> SortByDistance<TObject>(this IEnumerable<TObject> coll, IPosition sortCenter) where TObject : IPosition {
      // Always ascending, nearest first.
      return coll.OrderBy((t) => (((t.X - sortCenter.X) * (t.X - sortCenter.X)) + ((t.Y - sortCenter.Y) * (t.Y - sortCenter.Y))));
    }

    /// <summary>
    /// All elements in the collection are sorted by their qualities and other elements
    /// are removed if they are too close to them.
    /// </summary>
    public static IEnumerable<TObject> SeparateByQuality<TObject>(this IEnumerable<TObject> coll, double locality) where TObject : IPosition, IQualified {
      // Locality must be positive; zero or negative throws before the source is touched.
      if (locality <= 0) {
        throw new ArgumentException(string.Format(Messages.ValueOutOfRange, ">0", locality, double.PositiveInfinity));
      }
      // Count() enumerates the source once; with zero or one element the source itself is returned
      // unchanged. Otherwise it is enumerated again for sorting.
      if (coll.Count() <= 1) {
        return coll;
      }
      // Best quality first, so of two close elements the stronger survives, because
      // SeparatePositions keeps the earlier one.
      coll = coll.SortByQuality(SortDirection.Descending);
      return coll.SeparatePositions(locality);
    }

    /// <summary>
    /// Removes all elements that are closer than <paramref name="locality"/> to a preceding element.
    /// </summary>
    public static IEnumerable<TObject> SeparatePositions<TObject>(this IEnumerable<TObject> coll, double locality) where TObject : IPosition {

      // let's suppose center and outer information of a board marking is separated since the search model is large enough

      /*              3. separated result
       *    center        outer
       *    -------       -------
       *    |o    |       |o    |
       *    |     |       |     |
       *    | ... |  +1   | ... |
       *    | ... |  +2   | ... |
       *    -------       -------
       *    1. result    2. result
       *    
      */

      var l = coll.ToList<TObject>();
      // Every pair is compared, so the cost grows quadratically with the count.
      for (var i = 0; i < l.Count; ++i) {
        for (var j = i + 1; j < l.Count; ++j) {
          // Closeness uses the larger of the x and y gaps with a strict comparison: with locality
          // 5, (0, 0) removes (4, -3) but keeps (5, 0).
          if (Math.Max(Math.Abs(l[i].X - l[j].X), Math.Abs(l[i].Y - l[j].Y)) < locality) {
            // The later element is always dropped, so input order decides which one survives;
            // decrementing j rechecks the element that moved into slot j.
            l.RemoveAt(j);
            --j;
          }
        }
      }
      // The result is materialised, so later changes to the source do not affect it.
      return l.ToArray();
    }

    /// <summary>
    /// All elements in the collection are sorted by their sizes and other elements
    /// are removed if they are too close to them.
    /// </summary>
    public static IEnumerable<TObject> SeparateBySize<TObject>(this IEnumerable<TObject> coll, double locality) where TObject : IPosition, ISized {
      if (locality <= 0) {
        throw new ArgumentException(string.Format(Messages.ValueOutOfRange, ">0", locality, double.PositiveInfinity));
      }
      if (coll.Count() <= 1) {
        return coll;
      }
      // Largest size first, so of two close elements the larger survives.
      coll = coll.SortBySize(SortDirection.Descending);
      return coll.SeparatePositions(locality);
    }

    /// <summary>
    /// Calculate the quantil corresponding to the specified list and probability using linear interpolation theory.
    /// </summary>
    /// <param name="en">The enumeration to process.</param>
    /// <param name="p">The probability [0...1].</param>
    /// <returns>Quantil corresponding to input parameters.</returns>
    /// <remarks>The values will be sorted by this method.</remarks>
    public static double FindQuantil(this IEnumerable<double> en, double p) {
      // Copies the input to a list and always sorts it.
      return FindQuantil(en.ToList(), p, SortStatus.Unsorted);
    }

    /// <summary>
    /// Calculate the quantil corresponding to the specified list and probability using linear interpolation theory.
    /// </summary>
    /// <param name="en">The enumeration to process.</param>
    /// <param name="p">The probability [0...1].</param>
    /// <param name="sorted">Is the input sorted or not? If the input is not sorted the process will be noticeably slower.</param>
    /// <returns>Quantil corresponding to input parameters.</returns>
    public static double FindQuantil(this IEnumerable<double> en, double p, SortStatus sorted = SortStatus.Unsorted) {
      // Empty input throws InvalidOperationException.
      if (en.Count() < 1) {
        throw new InvalidOperationException();
      }
      if (p < 0 || p > 1) {
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, p, 1.0));
      }
      // With SortStatus.Sorted the input is taken as ascending without any check.
      if (sorted == SortStatus.Unsorted) {
        en = en.OrderBy(x => x);
      }
      var values = en.ToArray();
      // n is the rank position, count times p.
      var n = values.Length * p;
      // A whole-numbered n averages the elements at n - 1 and n, clamped into range: for 1, 2, 3,
      // 4 and p = 0.5, n = 2 and the result is (2 + 3) / 2 = 2.5; p = 0 gives the first element
      // and p = 1 the last.
      if (n % 1 == 0) {
        var n1 = (int)n;
        var n2 = n1 - 1;
        if (n2 < 0) {
          n2 = 0;
        }
        if (n1 < 0) {
          n1 = 0;
        }
        if (n2 >= values.Length) {
          n2 = values.Length - 1;
        }
        if (n1 >= values.Length) {
          n1 = values.Length - 1;
        }
        return (values[n2] + values[n1]) / 2;
      }
      else {
        // Otherwise the element at ceil(n) - 1 is taken: for 1 to 5 and p = 0.5, n = 2.5 and index
        // 2 gives 3.
        var n1 = (int)Math.Ceiling(n) - 1;
        if (n1 < 0) {
          n1 = 0;
        }
        if (n1 >= values.Length) {
          n1 = values.Length;
        }
        return values[n1];
      }
    }

    // swap two members of a generic array - helper for searchedge - MaskCollection.cs

    /// <summary>
    /// Swaps two elements within an array.
    /// </summary>
    /// <typeparam name="TValue">The element type of the array and both values.</typeparam>
    /// <param name="arr">The array to modify.</param>
    /// <param name="index1">The index of the first element.</param>
    /// <param name="index2">The index of the second element..</param>
    public static void Swap<TValue>(this TValue[] arr, int index1, int index2) {

      // check parameters
      if (index1 < 0 || index1 >= arr.Length) {
        // Both indices are checked before anything is written, so a bad index leaves the array
        // untouched.
        throw new ArgumentOutOfRangeException(nameof(index1), string.Format(Messages.ValueOutOfRange, 0, nameof(index1), arr.Length));
      }
      if (index2 < 0 || index2 >= arr.Length) {
        throw new ArgumentOutOfRangeException(nameof(index2), string.Format(Messages.ValueOutOfRange, 0, nameof(index2), arr.Length));
      }
      // Equal indices return after validation, leaving the array unchanged.
      if (index1 == index2) {
        return;
      }

      // swap
      var v = arr[index1];
      arr[index1] = arr[index2];
      arr[index2] = v;
    }
  }

  /// <summary>
  /// Compares two positions based on a given sort direction.
  /// </summary>
  internal class CompareByPosition : IComparer<IPosition> {
    /// <summary>
    /// Construct a comparer directing by a given direction.
    /// </summary>
    /// <param name="sortDirection">The direction to sort, or to say: the reference direction to compare the positions with.
    ///                             If the sortDirection is e.g. (1, 0) -> the positions will be compared by using the dot product: (position1.X, position1.Y) * (1, 0)
    ///                             -> compare the values increasingly by their x coordinates.</param>
    public CompareByPosition(IPosition sortDirection) {
      this.sortDirection_ = sortDirection;
    }

    /// <summary>
    /// Left-to-right sort direction.
    /// </summary>
    public static readonly Point2Dd LeftToRight = new Point2Dd(1.0, 0.0);

    /// <summary>
    /// Right-to-left sort direction.
    /// </summary>
    public static readonly Point2Dd RightToLeft = new Point2Dd(-1.0, 0.0);

    /// <summary>
    /// Top-to-bottom sort direction.
    /// </summary>
    public static readonly Point2Dd TopToBottom = new Point2Dd(0.0, 1.0);

    /// <summary>
    /// Bottom-to-top sort direction.
    /// </summary>
    public static readonly Point2Dd BottomToTop = new Point2Dd(0.0, -1.0);

    /// <summary>
    /// Gets the sorting direction vector. This will be compared to the positions.
    /// </summary>
    public IPosition SortDirection => this.sortDirection_;

    /// <summary>
    /// Compares two positions.
    /// </summary>
    /// <param name="a">The position 1.</param>
    /// <param name="b">The position 2.</param>
    /// <returns>1 if <paramref name="a"/> is greater than <paramref name="b"/>, -1 if <paramref name="a"/> is smaller than <paramref name="b"/>
    /// and 0 if <paramref name="a"/> is equal to <paramref name="b"/> according to the specified sort direction <see cref="sortDirection_"/>.</returns>
    public int Compare(IPosition a, IPosition b) {
      // Sign of the difference projected onto the direction: with direction (1, 0), a = (5, 2) and
      // b = (3, 9) give v = 2, so a sorts after b. Only the sign is returned, so the vector length
      // has no effect.
      var v = ((a.X - b.X) * this.sortDirection_.X) + ((a.Y - b.Y) * this.sortDirection_.Y);
      if (v > 0) {
        return 1;
      }
      else if (v < 0) {
        return -1;
      }
      return 0;
    }

    /// <summary>
    /// Specified sort direction.
    /// </summary>
    private readonly IPosition sortDirection_;
  }
}
