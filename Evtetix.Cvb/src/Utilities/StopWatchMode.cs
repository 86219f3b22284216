namespace Evtetix.Cvb.Utilities
{
  /// <summary>
  /// Selects how a <see cref="StopWatch"/> measures time: with the timer that is safe on
  /// multi-processor systems, or with the single-processor one.
  /// </summary>
  public enum StopWatchMode
  {
    MultiCPU,
    SingleCPU,
  }
}
