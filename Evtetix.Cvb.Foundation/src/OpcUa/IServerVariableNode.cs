using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a variable node on the server.
    /// </summary>
    public interface IServerVariableNode : IServerNode
    {
        /// <summary>
        /// Occurs when the value of the node is read.
        /// </summary>
        event EventHandler Read;
        /// <summary>
        /// Occurs when the value of the node is written.
        /// </summary>
        event EventHandler Written;
    }
}
