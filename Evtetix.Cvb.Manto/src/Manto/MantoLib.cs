/*
 * Option enums for the classifier: a decision boundary level, combinable symmetry flags and an
 * instance generation mode.
 */
using System;
using System.Security;


namespace Evtetix.Cvb.Manto {
  #region Enums

  public enum DecisionBoundary {
    Soft,
    Medium,
    Hard
  }

  [Flags]
  public enum Symmetries {
    None = 0,
    Identity = 1,
    MirrorX = 2,
    MirrorY = 4,
    MirrorXY = 8,
    /// <summary>
    /// Union of the four single bits: 1 | 2 | 4 | 8 = 15.
    /// </summary>
    All = 15
  }
  public enum InstanceGeneration {
    Random,
    Deterministic
  }
  #endregion

}
