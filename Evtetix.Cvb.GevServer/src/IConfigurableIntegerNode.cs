/*
 * Declares an integer node whose bounds, step and value may each be static or refer to another
 * integer node.
 */
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents an integer node.
    /// </summary>
    public interface IConfigurableIntegerNode : IConfigurableIntegerBaseNode
    {
        /// <summary>
        /// Each variant holds either the referred node (T1) or the static long (T2).
        /// </summary>
        ValueVariant<IConfigurableIntegerBaseNode, long> MinConfig { get; set; }
        ValueVariant<IConfigurableIntegerBaseNode, long> MaxConfig { get; set; }
        ValueVariant<IConfigurableIntegerBaseNode, long> IncrementConfig { get; set; }
        ValueVariant<IConfigurableIntegerBaseNode, long> ValueConfig { get; set; }
    }
}
