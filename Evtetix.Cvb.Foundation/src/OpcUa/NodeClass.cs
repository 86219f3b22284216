using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Node classes; the values are the bit masks of the OPC UA standard.
    /// </summary>
    [Flags]
    public enum NodeClass
    {
        Unspecified = 0,
        Object = 1,
        Variable = 2,
        Method = 4,
        ObjectType = 8,
        VariableType = 16
    }
}
