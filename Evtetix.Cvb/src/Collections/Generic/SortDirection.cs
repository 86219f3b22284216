namespace Evtetix.Cvb.Collections.Generic {
  /// <summary>
  /// Direction of a sort.
  /// </summary>
  public enum SortDirection {
    Ascending,
    Descending,
  }
}
