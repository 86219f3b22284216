using System.Collections.Generic;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// An enumeration node.
    /// </summary>
    public interface IEnumerationNode : ISelectorNode
    {
        /// <summary>
        /// Gets or sets the symbolic value of the node.
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Gets the numeric value of the node.
        /// </summary>
        long NumericValue { get; }

        /// <summary>
        /// Gets the entries of the enumeration.
        /// </summary>
        IEnumerable<IEnumEntryNode> Entries { get; }
    }
}
