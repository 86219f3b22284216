using System;
using System.Collections.Generic;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a register node.
    /// </summary>
    /// <seealso cref="INodeMap"/>
    /// <seealso cref="INode"/>
    /// <seealso cref="IIntRegNode"/>
    /// <seealso cref="IFloatRegNode"/>
    /// <seealso cref="IStringRegNode"/>
    public interface IConfigurableRegisterNode : IConfigurableValueNode, IRegisterNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetNodeAccessMode</remarks>
        /// <summary>
        /// Gets or sets the access mode of the register node.
        /// </summary>
        AccessMode AccessMode { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetNodeCacheMode</remarks>
        /// <summary>
        /// Gets or sets the cache mode of the register node.
        /// </summary>
        CacheMode CacheMode { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetRegisterNodePollingTime</remarks>
        /// <summary>
        /// Gets or sets the polling time in milliseconds.
        /// </summary>
        TimeSpan PollingTime { get; set; }

        /// <remarks>Generated wrapper for GevServerLib function SetNodeInvalidator</remarks>
        /// <summary>
        /// Gets a collection of selector nodes. If at least one of the
        /// nodes referenced modifies its value, this node becomes invalid.
        /// </summary>
        ICollection<IConfigurableNode> InvalidatorNodes { get; }
        /// <remarks>Generated wrapper for GevServerLib function SetRegisterNodeAddress</remarks>
        /// <summary>
        /// Gets a collection of integer nodes holding address values.
        /// </summary>
        ICollection<IConfigurableIntegerBaseNode> AddressNodes {
            // Implementations may return a new wrapper on each get over a shared collection, so
            // changes made through it affect the node.
            get;
        }

    }
}
