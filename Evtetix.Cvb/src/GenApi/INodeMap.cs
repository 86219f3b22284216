using System.Collections.Generic;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A node map: the nodes of a device keyed by name.
    /// </summary>
    public interface INodeMap : IDictionary<string, INode>
    {
        /// <summary>
        /// Gets the node with the given name.
        /// </summary>
        new INode this[string name] { get; }
    }
}
