namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Direction of a method parameter.
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// Input parameter.
        /// </summary>
        Input = 0,
        /// <summary>
        /// Output parameter.
        /// </summary>
        Output = 1
    }
}
