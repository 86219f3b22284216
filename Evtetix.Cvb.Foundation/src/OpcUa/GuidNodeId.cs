/*
 * Node id whose identifier is a Guid. The public constructor checks that the namespace index lies
 * in 1..65535 before creating the native id. Identifier queries the native id on every access.
 * Equality and hashing combine the namespace index with the Guid, and only another GuidNodeId can
 * compare equal.
 */
using System;
using Evtetix.Cvb.Foundation.PInvoke;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public class GuidNodeId : NodeId
    {
        public GuidNodeId(int namespaceIndex, Guid identifier)
            : base(OpcUaLib.CreateNodeId(NamespaceHelper.RestrictToCustom(namespaceIndex),
                identifier))
        {
        }

        internal GuidNodeId(IntPtr handle)
            : base(handle)
        {
        }

        public override int GetHashCode()
        {
            return NamespaceIndex.GetHashCode() ^ Identifier.GetHashCode();
        }

        public override bool Equals(NodeId other)
        {
            var gNodeId = other as GuidNodeId;
            return gNodeId != null && NamespaceIndex.Equals(gNodeId.NamespaceIndex) && Identifier.Equals(gNodeId.Identifier);
        }

        public Guid Identifier
        {
            get
            {
                return this.NativeCall<Guid>(p_opcIdTypeValue);
            }
        }

        /// <summary>
        /// Adapter with the out-parameter shape that NativeCall expects.
        /// </summary>
        int p_opcIdTypeValue(out Guid guid)
        {
            return OpcUaLib.GetId(Handle, out guid);
        }

        internal override string ToDebugString()
        {
            return string.Format("{0}::{1}",
                NamespaceIndex,
                Identifier);
        }
    }
}
