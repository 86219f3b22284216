namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Built-in data types; the values are the namespace 0 node ids of the OPC UA standard.
    /// </summary>
    public enum DataType
    {
        Unknown = 0,
        Boolean = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Int64 = 8,
        UInt64 = 9,
        Float = 10,
        Double = 11,
        String = 12,
        DateTime = 13,
        Guid = 14,
        ByteString = 15,
        XMLElement = 16,
        NodeId = 17
    }
}
