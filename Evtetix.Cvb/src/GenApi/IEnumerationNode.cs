using System.Collections.Generic;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// An enumeration node.
    /// </summary>
    public interface IEnumerationNode : ISelectorNode
    {
        /// <summary>
        /// Gets the entries of the enumeration.
        /// </summary>
        IEnumerable<IEnumEntryNode> Entries { get; }
    }
}
