namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Represents a variable type node.
    /// </summary>
    public interface IVariableTypeNode : INode
    {
        /// <summary>
        /// Indicates if the type is abstract.
        /// </summary>
        bool IsAbstract { get; }
    }
}
