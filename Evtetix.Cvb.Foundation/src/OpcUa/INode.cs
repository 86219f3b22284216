using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides access to a node.
    /// </summary>
    public interface INode : IDisposable
    {
        /// <summary>
        /// Node id.
        /// </summary>
        NodeId NodeId { get; }

        /// <summary>
        /// Browse name.
        /// </summary>
        string BrowseName { get; }

        /// <summary>
        /// Display name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Description.
        /// </summary>
        string Description { get; }
    }
}
