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
        /// Gets the node this node aliases or <c>null</c>.
        /// </summary>
        INode AliasNode { get; }
    }
}
