using System;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A node with a single value.
    /// </summary>
    public interface IValueNode : INode
    {
        /// <summary>
        /// Gets whether the node's value can be streamed.
        /// </summary>
        bool IsStreamable { get; }

        /// <summary>
        /// Gets the polling time of the node.
        /// </summary>
        TimeSpan PollingTime { get; }
    }
}
