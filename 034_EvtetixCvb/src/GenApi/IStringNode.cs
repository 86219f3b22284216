namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A string node.
    /// </summary>
    public interface IStringNode : IValueNode
    {
        /// <summary>
        /// Gets or sets the value of the node.
        /// </summary>
        string Value { get; set; }
    }
}
