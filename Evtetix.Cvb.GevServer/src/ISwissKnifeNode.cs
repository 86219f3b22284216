using System.Collections.Generic;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Represents a node that calculates its value from a formula.
    /// </summary>
    /// <typeparam name="TNode">Type of the variable nodes.</typeparam>
    public interface ISwissKnifeNode<TNode> : IConfigurableValueNode
        where TNode : IConfigurableValueNode
    {
        /// <summary>
        /// Gets the variables used in the formula, by name.
        /// </summary>
        IDictionary<string, TNode> Variables { get; }

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        string Formula { get; set; }
    }
}
