namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Identifier type of a node id, as encoded by the OPC UA standard.
    /// </summary>
    public enum NodeIdType
    {
        Numeric = 0,
        String = 1,
        Guid = 2,
        ByteString = 3
    }
}
