namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Represents an object type node.
    /// </summary>
    public interface IObjectTypeNode : INode
    {
        /// <summary>
        /// Indicates if the type is abstract.
        /// </summary>
        bool IsAbstract { get; }
    }
}
