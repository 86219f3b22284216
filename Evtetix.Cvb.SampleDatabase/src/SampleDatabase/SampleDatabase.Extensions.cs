using System;
using System.Diagnostics;
using Evtetix.Cvb.SampleDatabase.Properties;

namespace Evtetix.Cvb.SampleDatabase {
  /// <summary>
  /// Formatting and comparison helpers for label vectors, as used in messages and in the ToString
  /// of label infos.
  /// </summary>
  public static class SampleDatabaseExtensions {
    /// <summary>
    /// Factor rounding up the initial string buffer length.
    /// </summary>
    private const int StringBuilderFactor = 10;

    /// <summary>
    /// Left bracket for label vectors.
    /// </summary>
    private const char LeftBracketDefault = '(';

    /// <summary>
    /// Right bracket for label vectors.
    /// </summary>
    private const char RightBracketDefault = ')';

    /// <summary>
    /// Default Separator.
    /// </summary>
    private const string SeparatorDefault = " ";

    /// <summary>
    /// Formats every element with the given numeric format before joining, so that, for example,
    /// {1.5, 2} with "F2" and "; " gives "(1.50; 2.00)".
    /// </summary>
    public static string ToLabelString(this float[] arr,
      string format, string separator, char openingBracket, char closingBracket) {
      var arrAsString = new string[arr.Length];
      for (var i = 0; i < arr.Length; i++)
        arrAsString[i] = arr[i].ToString(format);
      return ToLabelString(arrAsString, separator, openingBracket, closingBracket);
    }

    /// <summary>
    /// Formats the array as a string, separating the elements with a custom separator.
    /// </summary>
    public static string ToLabelString<TValue>(this TValue[] arr,
      string separator, char openingBracket, char closingBracket) {
      // Kept for generic callers, although a TValue[] parameter is always one-dimensional.
      if (arr.Rank > 1)
        throw new InvalidOperationException(Messages.InvalidRank);

      // The capacity is only a sizing hint of ten characters per element, so a 3-element label
      // reserves 30 characters; longer text still grows the builder.
      var sb = new System.Text.StringBuilder(arr.Length * StringBuilderFactor);
      sb.Append(openingBracket);

      // Writes a separator after every element but the last, so no trailing separator appears
      // before the closing bracket.
      for (var i = 0; i < arr.Length - 1; i++) {
        sb.Append(arr[i]);
        sb.Append(separator);
      }
      // An empty array throws IndexOutOfRangeException here, so callers must pass at least one
      // element.
      sb.Append(arr[arr.Length - 1]);
      sb.Append(closingBracket);

      return sb.ToString();
    }

    /// <summary>
    /// Formats the array as a string, separating the elements with a custom separator.
    /// </summary>
    public static string ToLabelString<TValue>(this TValue[] arr,
      string separator) {
      // Uses the default round brackets, so {1, 2} with ", " gives "(1, 2)".
      return ToLabelString(arr, separator, LeftBracketDefault, RightBracketDefault);
    }

    /// <summary>
    /// Applies the numeric format per element and uses the default round brackets.
    /// </summary>
    public static string ToLabelString(this float[] arr,
      string format, string separator) {
      return ToLabelString(arr, format, separator, LeftBracketDefault, RightBracketDefault);
    }

    /// <summary>
    /// Formats the array as a string, separating the elements with a space.
    /// </summary>
    public static string ToLabelString<TValue>(this TValue[] arr) {
      // Uses the default space separator and round brackets, so {1, 2} gives "(1 2)".
      return ToLabelString(arr, SeparatorDefault);
    }

    /// <summary>
    /// Compares a 1D float array to see if they have the same content.
    /// </summary>
    public static bool HasSameValues(this float[] a, float[] b) {
      // Two null arrays count as equal, while one null array never equals a non-null one.
      if (a == null && b == null) {
        return true;
      }

      if (a == null) {
        return false;
      }

      if (b == null) {
        return false;
      }

      if (a.Rank != 1) {
        return false;
      }

      if (a.Rank != b.Rank) {
        return false;
      }

      if (a.Length != b.Length) {
        return false;
      }

      // Compares element by element with float equality, so NaN never matches, even itself, and 0
      // matches -0.
      for (int i = 0; i < a.Length; i++) {
        if (a[i] != b[i]) {
          return false;
        }
      }

      return true;
    }
  }

  /// <summary>
  /// Stores fringe information.
  /// </summary>
  public class Fringes {
    /// <summary>
    /// Initializer.
    /// </summary>
    /// <param name="left"></param>
    /// <param name="top"></param>
    /// <param name="right"></param>
    /// <param name="bottom"></param>
    internal Fringes(int left, int top, int right, int bottom) {
      // Fringe widths are stored as given, without range checks.
      Left = left;
      Top = top;
      Right = right;
      Bottom = bottom;
    }

    /// <summary>
    /// Left fringe.
    /// </summary>
    public int Left { get; private set; }

    /// <summary>
    /// Top fringe.
    /// </summary>
    public int Top { get; private set; }

    /// <summary>
    /// Right fringe.
    /// </summary>
    public int Right { get; private set; }

    /// <summary>
    /// Bottom fringe.
    /// </summary>
    public int Bottom { get; private set; }

    /// <summary>
    /// Debug, nicht ins yaml-Template übernehmen
    /// </summary>
    public override string ToString() {
      // Prints the fringes in left, top, right, bottom order.
      return string.Format("LTRB = ({0}; {1}; {2}; {3})", this.Left, this.Top, this.Right, this.Bottom);
    }
  }
}
