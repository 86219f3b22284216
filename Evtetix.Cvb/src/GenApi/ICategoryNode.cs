using System.Collections.Generic;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A category node holding dependent nodes.
    /// </summary>
    public interface ICategoryNode : IValueNode
    {
        /// <summary>
        /// Gets the child nodes of the category.
        /// </summary>
        IEnumerable<INode> Nodes { get; }
    }
}
