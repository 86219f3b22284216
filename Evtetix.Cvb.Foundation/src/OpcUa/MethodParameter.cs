namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Describes an OPC UA method parameter
    /// </summary>
    public class MethodParameter : IMethodParameter
    {
        /// <summary>
        /// The OPC UA parameter's browse name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The OPC UA parameter's data type
        /// </summary>
        public DataType DataType { get; set; }
    }
}
