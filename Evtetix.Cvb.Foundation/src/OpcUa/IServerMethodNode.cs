using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a server method node.
    /// </summary>
    public interface IServerMethodNode : IServerNode, IMethodNode
    {
        /// <summary>
        /// Occurs when the method is called.
        /// </summary>
        event EventHandler<MethodCalledEventArgs> Called;

        /// <summary>
        /// Input parameters.
        /// </summary>
        new IServerMethodParameterCollection InputParameters { get; }
        /// <summary>
        /// Output parameters.
        /// </summary>
        new IServerMethodParameterCollection OutputParameters { get; }
    }
}
