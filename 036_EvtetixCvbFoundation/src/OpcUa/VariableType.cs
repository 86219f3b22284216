namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Type of a created variable; the values are the namespace 0 node ids of the OPC UA standard.
    /// </summary>
    public enum VariableType
    {
        BaseDataVariable = 63,
        Property = 68
    }
}
