namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a integer variable node.
    /// </summary>
    public interface IIntegerNode : IVariableNode
    {
        /// <summary>
        /// Value of the node.
        /// </summary>
        long Value { get; set; }
    }
}
