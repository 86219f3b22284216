namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// State of a server, as the native server reports it (values of the OPC UA standard).
    /// </summary>
    public enum ServerState
    {
    }
}
