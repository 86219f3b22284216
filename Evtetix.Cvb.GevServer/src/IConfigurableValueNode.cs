using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node that has a value.
    /// </summary>
    public interface IConfigurableValueNode : IConfigurableNode, IValueNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetNode</remarks>
        /// <summary>
        /// Gets or sets whether the node value is streamed.
        /// </summary>
        bool IsStreamable { get; set; }
    }
}
