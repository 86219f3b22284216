using System.Collections.Generic;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a selector node.
    /// </summary>
    public interface IConfigurableSelectorNode : IConfigurableValueNode, ISelectorNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetNodeSelectedNode</remarks>
        /// <summary>
        /// Gets a collection of selector nodes.
        /// </summary>
        ICollection<IConfigurableValueNode> SelectedNodes { get; }
    }
}
