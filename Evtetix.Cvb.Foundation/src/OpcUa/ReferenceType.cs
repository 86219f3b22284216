namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Reference types; the values are the namespace 0 node ids of the OPC UA standard.
    /// </summary>
    public enum ReferenceType
    {
        Hierarchical = 33
    }
}
