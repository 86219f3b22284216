namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Reference types; the values are the namespace 0 node ids of the OPC UA standard.
    /// </summary>
    public enum ReferenceType
    {
        References = 31,
        NonHierarchical = 32,
        Hierarchical = 33,
        HasChild = 34,
        Organizes = 35,
        HasTypeDefinition = 40,
        HasSubtype = 45,
        HasProperty = 46,
        HasComponent = 47
    }
}
