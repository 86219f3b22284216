namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Defines the state of a client.
    /// </summary>
    public enum ClientState
    {
        /// <summary>
        /// Connected
        /// </summary>
        Connected = 1,

        /// <summary>
        /// Faulted
        /// </summary>
        Faulted = 2,

        /// <summary>
        /// Error
        /// </summary>
        Error = 3
    }
}
