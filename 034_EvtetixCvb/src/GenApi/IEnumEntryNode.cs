namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// An entry of an enumeration node.
    /// </summary>
    public interface IEnumEntryNode : IValueNode
    {
        /// <summary>
        /// Gets the symbolic value of the entry.
        /// </summary>
        string SymbolicValue { get; }

        /// <summary>
        /// Gets the numeric value of the entry.
        /// </summary>
        long NumericValue { get; }
    }
}
