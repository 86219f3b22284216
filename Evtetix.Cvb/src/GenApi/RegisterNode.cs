using System;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Provides the functionality of a register node.
    /// </summary>
    public class RegisterNode : ValueNode, IRegisterNode
    {
        /// <summary>
        /// Address and Length are read from node info on every access, not cached.
        /// </summary>
        internal RegisterNode(NodeMap parent, IntPtr handle) : base(parent, handle) 
        {
        }

        /// <inheritdoc />
        public long Address => GetInfoAsInt(NodeInfo.RegisterAddress);

        /// <inheritdoc />
        public long Length => GetInfoAsInt(NodeInfo.RegisterLength);
    }
}
