namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A boolean node.
    /// </summary>
    public interface IBooleanNode : IValueNode
    {
        /// <summary>
        /// Gets or sets the value of the node.
        /// </summary>
        bool Value { get; set; }
    }
}
