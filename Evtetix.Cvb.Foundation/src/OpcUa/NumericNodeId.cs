/*
 * Node id with an unsigned 32-bit numeric identifier. The public constructor checks the namespace
 * index against 0..65535 and the identifier against 0..4294967295 before creating the native id.
 * Unlike the Guid and opaque ids, namespace 0 is accepted. Identifier is read natively as a UInt32
 * and widened to Int64.
 */
using System;
using Evtetix.Cvb.Foundation.PInvoke;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public class NumericNodeId : NodeId
    {
        /// <summary>
        /// Builds the id from the enum value cast to int.
        /// </summary>
        internal NumericNodeId(NativeNamespace0NodeIDs identifier)
            : base(OpcUaLib.CreateNodeId((int)identifier))
        {
        }

        public NumericNodeId(int namespaceIndex, long identifier)
            : base(OpcUaLib.CreateNodeId(EnsureU16Range(namespaceIndex),
                EnsureU32Range(identifier)))
        {
        }

        private static UInt16 EnsureU16Range(int namespaceIndex)
        {
            if (namespaceIndex < 0 || namespaceIndex > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("namespaceIndex");
            }
            return (UInt16)namespaceIndex;
        }

        private static UInt32 EnsureU32Range(long identifier)
        {
            // Example: -1 and 4294967296 throw, while 4294967295 is accepted.
            if (identifier < 0 || identifier > UInt32.MaxValue)
            {
                throw new ArgumentOutOfRangeException("identifier");
            }
            return (UInt32)identifier;
        }

        internal NumericNodeId(IntPtr handle)
            : base(handle)
        {
        }

        public override int GetHashCode()
        {
            // Example: namespace 2 with identifier 5 gives 2 ^ 5 = 7; both values come from native
            // calls.
            return NamespaceIndex.GetHashCode() ^ Identifier.GetHashCode();
        }

        public override bool Equals(NodeId other)
        {
            var nNodeId = other as NumericNodeId;
            return nNodeId != null
                && this.NamespaceIndex == nNodeId.NamespaceIndex
                && this.Identifier == nNodeId.Identifier;
        }

        public Int64 Identifier
        {
            get { return this.NativeCall<UInt32>(handle_opcIdTypeValue); }
        }

        int handle_opcIdTypeValue(out UInt32 id)
        {
            { return OpcUaLib.GetId(this.Handle, out id); }
        }

        internal override string ToDebugString()
        {
            // Namespace 0 ids print as "0::" followed by the NativeNamespace0NodeIDs name. Other
            // ids print as, for example, "2.5" for namespace 2 and identifier 5.
            if (NamespaceIndex == 0)
            {
                return string.Format("0::{0}", (NativeNamespace0NodeIDs)Identifier);
            }
            else
            {
                return string.Format("{0}.{1}", NamespaceIndex, Identifier);
            }
        }

    }
}
