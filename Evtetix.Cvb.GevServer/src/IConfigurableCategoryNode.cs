using System.Collections.Generic;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a category node.
    /// </summary>
    public interface IConfigurableCategoryNode : IConfigurableValueNode, ICategoryNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetNodeNode</remarks>
        /// <summary>
        /// Gets a collection of nodes which are organised in the category.
        /// </summary>
        ICollection<IConfigurableNode> Nodes { get; }
    }
}
