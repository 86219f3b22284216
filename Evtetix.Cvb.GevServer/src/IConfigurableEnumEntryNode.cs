using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents an entry of an EnumerationNode.
    /// </summary>
    public interface IConfigurableEnumEntryNode : IConfigurableValueNode, IEnumEntryNode
    {
        /// <summary>
        /// Gets or sets the symbolic value of this entry.
        /// </summary>
        string SymbolicValue { get; set; }
        /// <summary>
        /// Gets or sets the numeric value of this entry.
        /// </summary>
        long NumericValue { get; set; }
    }
}
