using System.Collections.Generic;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a method node.
    /// </summary>
    public interface IMethodNode : INode
    {
        /// <summary>
        /// Input parameters.
        /// </summary>
        ICollection<IMethodParameter> InputParameters { get; }
        /// <summary>
        /// Output parameters.
        /// </summary>
        ICollection<IMethodParameter> OutputParameters { get; }
    }
}
