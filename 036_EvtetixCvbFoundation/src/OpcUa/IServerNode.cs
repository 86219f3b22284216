namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a node held by a server.
    /// </summary>
    public interface IServerNode : INode
    {
        /// <summary>
        /// Server that owns this node; null until the node is added.
        /// </summary>
        OpcUaServer Server { get; }
    }
}
