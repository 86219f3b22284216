namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Type of a created variable: a namespace 0 variable type node id of the OPC UA standard.
    /// </summary>
    public enum VariableType
    {
    }
}
