namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Node attributes; the values are the attribute ids of the OPC UA standard.
    /// </summary>
    public enum AttributeId
    {
        BrowseName = 3,
        DisplayName = 4,
        Description = 5,
        IsAbstract = 8,
        Value = 13,
        DataType = 14
    }
}
