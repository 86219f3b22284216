namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a float variable node.
    /// </summary>
    public interface IFloatNode : IVariableNode
    {
        /// <summary>
        /// Value of the node.
        /// </summary>
        double Value { get; set; }
    }
}
