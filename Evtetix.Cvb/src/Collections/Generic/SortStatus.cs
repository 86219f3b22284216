namespace Evtetix.Cvb.Collections.Generic {
  /// <summary>
  /// Whether an input is already sorted in ascending order.
  /// </summary>
  public enum SortStatus {
    Unsorted,
    Sorted,
  }
}
