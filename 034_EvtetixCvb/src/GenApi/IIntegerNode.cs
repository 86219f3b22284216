namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// An integer node.
    /// </summary>
    public interface IIntegerNode : ISelectorNode
    {
        /// <summary>
        /// Gets or sets the value of the node.
        /// </summary>
        long Value { get; set; }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        long Min { get; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        long Max { get; }

        /// <summary>
        /// Gets the increment.
        /// </summary>
        long Increment { get; }

        /// <summary>
        /// Gets how the value should be shown.
        /// </summary>
        NumberRepresentation Representation { get; }

        /// <summary>
        /// Gets the unit of the value.
        /// </summary>
        string Unit { get; }
    }
}
