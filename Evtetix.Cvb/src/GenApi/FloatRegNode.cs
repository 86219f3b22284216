using System;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Provides the functionality of a floating point register node.
    /// </summary>
    public class FloatRegNode : FloatNode, IRegisterNode 
    {
        /// <summary>
        /// Internal, so instances come only from a NodeMap and a native handle within this
        /// assembly.
        /// </summary>
        internal FloatRegNode(NodeMap parent, IntPtr handle) : base(parent, handle)
        {
        }

        /// <inheritdoc />
        public long Address => GetInfoAsInt(Node.NodeInfo.RegisterAddress);

        /// <inheritdoc />
        public long Length => GetInfoAsInt(Node.NodeInfo.RegisterLength);
    }
}
