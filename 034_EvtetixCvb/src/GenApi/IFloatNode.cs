namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A floating point node.
    /// </summary>
    public interface IFloatNode : IValueNode
    {
        /// <summary>
        /// Gets or sets the value of the node.
        /// </summary>
        double Value { get; set; }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        double Min { get; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        double Max { get; }

        /// <summary>
        /// Gets the increment, or NaN if the node has none.
        /// </summary>
        double Increment { get; }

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
