namespace Evtetix.Cvb.Manto
{
  /// <summary>
  /// Progress state
  /// </summary>
  public enum LearnStage
  {
    /// <summary>
    /// Unitialized, explicitly in a state unknown
    /// </summary>
    Unknown,
    /// <summary>
    /// Progress is in preprocessing stage
    /// </summary>
    Preprocessing,
    /// <summary>
    /// Progress is in learning stage
    /// </summary>
    Learning
  };
}
