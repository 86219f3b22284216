namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a server method node from the client.
    /// </summary>
    public interface IClientMethodNode : IClientNode, IMethodNode
    {
        /// <summary>
        /// Executes the method.
        /// </summary>
        /// <param name="args">Method arguments.</param>
        object[] Execute(params object[] args);
    }
}
