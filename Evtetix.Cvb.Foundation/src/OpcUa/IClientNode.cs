using System.Collections.Generic;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a server node from a client.
    /// </summary>
    public interface IClientNode : INode
    {
        /// <summary>
        /// Browses the children of this node.
        /// </summary>
        IEnumerable<IClientNode> BrowseChildren();

        /// <summary>
        /// Browses the children of this node.
        /// </summary>
        /// <param name="filter">Browse filter.</param>
        IEnumerable<IClientNode> Browse(BrowseFilter filter);
    }
}
