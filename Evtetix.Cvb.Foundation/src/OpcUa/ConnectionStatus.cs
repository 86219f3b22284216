namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// The current connection status to the service.
    /// </summary>
    internal enum ConnectionStatus
    {
        /// <summary>
        /// Connection is not available.
        /// </summary>
        NotConnected = 0,

        /// <summary>
        /// Connection to the server is open.
        /// </summary>
        ConnectedToServer = 1,

        /// <summary>
        /// Connection to the client is open.
        /// </summary>
        ConnectedToClient = 2
    }
}
