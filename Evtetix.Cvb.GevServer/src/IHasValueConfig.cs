namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Represents a node whose value may be static or refer to another node.
    /// </summary>
    /// <typeparam name="TNode">Type of the referred node.</typeparam>
    /// <typeparam name="TValue">Type of the static value.</typeparam>
    interface IHasValueConfig<TNode, TValue> : IConfigurableNode
        where TNode : ValueNode
    {
        /// <summary>
        /// Gets or sets the referred node or the static value.
        /// </summary>
        ValueVariant<TNode, TValue> ValueConfig { get; set; }
    }
}
