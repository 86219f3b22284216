using System;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Node class to handle nodes without a dedicated node type
    /// </summary>
    internal class DefaultNode : Node
    {
        public DefaultNode(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// These nodes have no known access or cache mode, so access-based flags throw
        /// NotSupportedException.
        /// </summary>
        protected override Evtetix.Cvb.GenApi.AccessMode GetAccessMode()
        {
            throw new NotSupportedException();
        }

        protected override Evtetix.Cvb.GenApi.CacheMode GetCacheMode()
        {
            throw new NotSupportedException();
        }
    }
}
