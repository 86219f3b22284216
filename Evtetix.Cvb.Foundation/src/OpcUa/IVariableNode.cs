namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a variable node.
    /// </summary>
    public interface IVariableNode : INode
    {
    }
}
