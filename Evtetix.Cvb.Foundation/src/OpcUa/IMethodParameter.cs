namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Represents a method parameter.
    /// </summary>
    public interface IMethodParameter
    {
        /// <summary>
        /// Name of the parameter.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Data type of the parameter.
        /// </summary>
        DataType DataType { get; }
    }
}
