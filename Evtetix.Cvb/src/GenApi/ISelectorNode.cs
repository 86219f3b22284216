using System.Collections.Generic;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A value node that other nodes may depend on as their selector.
    /// </summary>
    public interface ISelectorNode : IValueNode
    {
        /// <summary>
        /// Gets the nodes selected by this node.
        /// </summary>
        IEnumerable<IValueNode> SelectedNodes { get; }
    }
}
