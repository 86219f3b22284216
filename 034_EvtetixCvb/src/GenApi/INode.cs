namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Common members of all nodes of a node map.
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// Gets the node map this node belongs to.
        /// </summary>
        INodeMap NodeMap { get; }

        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the tool tip of the node.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// Gets the description of the node.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the access mode of the node.
        /// </summary>
        AccessMode AccessMode { get; }

        /// <summary>
        /// Gets the caching mode of the node.
        /// </summary>
        CacheMode CacheMode { get; }

        /// <summary>
        /// Gets the visibility of the node.
        /// </summary>
        Visibility Visibility { get; }

        /// <summary>
        /// Gets the node this node aliases or <c>null</c>.
        /// </summary>
        INode AliasNode { get; }
    }
}
