using System;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Provides the functionality of an integer register node.
    /// </summary>
    public class IntRegNode : IntegerNode, IRegisterNode 
    {
        /// <summary>
        /// Register variant of IntegerNode; Address and Length come from node info like the other
        /// register nodes.
        /// </summary>
        internal IntRegNode(NodeMap parent, IntPtr handle) : base(parent, handle)
        {
        }

        /// <inheritdoc />
        public long Address => GetInfoAsInt(NodeInfo.RegisterAddress);

        /// <inheritdoc />
        public long Length => GetInfoAsInt(NodeInfo.RegisterLength);
    }
}
