using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node.
    /// </summary>
    public interface IConfigurableNode : INode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetNodeToolTip</remarks>
        /// <summary>
        /// Gets or sets a string value representing the tooltip for this node.
        /// </summary>
        string ToolTip { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetNodeDescription</remarks>
        /// <summary>
        /// Gets or sets a string value representing the description for this node.
        /// </summary>
        string Description { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetNode</remarks>
        /// <summary>
        /// Gets the imposed access mode.
        /// </summary>
        AccessMode? ImposedAccessMode { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetNodeVisibility</remarks>
        /// <summary>
        /// Gets the visibility of this node.
        /// </summary>
        Visibility Visibility { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetNodeAlias</remarks>
        /// <summary>
        /// Gets or sets the alias node of this node.
        /// </summary>
        IConfigurableNode AliasNode { get; set; }

        /// <remarks>Generated wrapper for GevServerLib function SetNode</remarks>
        /// <summary>
        /// Gets or sets the node referred to by IsImplemented, or creates a new static BooleanNode
        /// when writing.
        /// </summary>
        IConfigurableIntegerBaseNode IsImplementedConfig { get; set; }

        /// <remarks>Generated wrapper for GevServerLib function SetNode</remarks>
        /// <summary>
        /// Gets or sets the node referred to by IsAvailable, or creates a new static 
        /// BooleanNode  when writing.
        /// </summary>
        IConfigurableIntegerBaseNode IsAvailableConfig { get; set; }

        /// <remarks>Generated wrapper for GevServerLib function SetNodeIsLocked</remarks>
        /// <summary>
        /// Gets or sets the node referred to by IsLocked, or creates a new static 
        /// BooleanNode  when writing.
        /// </summary>
        IConfigurableIntegerBaseNode IsLockedConfig { get; set; }
    }
}
