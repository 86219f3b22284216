namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a string variable node.
    /// </summary>
    public interface IStringNode
    {
        /// <summary>
        /// Value of the node.
        /// </summary>
        string Value { get; set; }
    }
}
