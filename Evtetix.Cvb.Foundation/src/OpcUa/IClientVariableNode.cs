namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a server variable node from a client.
    /// </summary>
    public interface IClientVariableNode : IClientNode, IVariableNode
    {
    }
}
