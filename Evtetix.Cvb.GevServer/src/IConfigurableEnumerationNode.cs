using System.Collections.Generic;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents an EnumerationNode, a node that has a number of EnumEntry nodes as its children.
    /// </summary>
    interface IConfigurableEnumerationNode : IConfigurableSelectorNode, IEnumerationNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetNodeEntry</remarks>
        /// <summary>
        /// Gets a collection of entry nodes.
        /// </summary>
        ICollection<IConfigurableEnumEntryNode> Entries { get; }
        /// <summary>
        /// Holds either a referred integer node or a static long value.
        /// </summary>
        ValueVariant<IConfigurableIntegerBaseNode, long> ValueConfig { get; set; }
    }
}
