namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a node held by a server.
    /// </summary>
    public interface IServerNode : INode
    {
    }
}
