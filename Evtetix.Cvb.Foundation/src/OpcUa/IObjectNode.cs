namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Represents an object node.
    /// </summary>
    public interface IObjectNode : INode
    {
    }
}
