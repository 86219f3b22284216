/*
 * Node id whose identifier is an arbitrary byte string. Construction pins the caller's array and
 * passes its pointer and length to the native library. Reading Identifier first asks for the
 * length with a null buffer, then pins a new array of that size and has the library fill it.
 * Equality compares the namespace index and the bytes element by element, and hashing folds the
 * bytes into the namespace index.
 */
using System;
using System.Linq;
using Evtetix.Cvb.Foundation.PInvoke;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public partial class OpaqueNodeId : NodeId
    {
        public OpaqueNodeId(int namespaceIndex, byte[] identifier)
            : base(CreateNodeId(NamespaceHelper.RestrictToCustom(namespaceIndex), identifier))
        {
        }

        internal OpaqueNodeId(IntPtr handle)
            : base(handle)
        {
        }

        private static unsafe IntPtr CreateNodeId(UInt16 namespaceIndex, Byte[] identifier)
        {
            if (identifier == null) { throw new ArgumentNullException("identifier"); }
            // The array stays pinned only for the duration of the create call.
            fixed (byte* ptr = identifier)
			{
           return OpcUaLib.CreateNodeId(namespaceIndex, (IntPtr)ptr, (UIntPtr)((ulong)identifier.Length));
            }
        }

        /// <summary>
        /// The byte-string identifier; the length is queried first, then the bytes are filled in.
        /// </summary>
        public unsafe byte[] Identifier
        {
            get
            {
                // l must be assigned before it can be passed by ref, so it starts at zero.
                var length = this.NativeCall<UIntPtr>((out UIntPtr l) => { l = UIntPtr.Zero; return OpcUaLib.GetOpaqueId(Handle, IntPtr.Zero, ref l); });
                var identifier = new byte[length.ToUInt64()];
                fixed (byte* ptr = identifier)
                {
                    var p = (IntPtr)ptr;
                    // Every read of Identifier makes these two native calls and returns a new
                    // array.
                    this.NativeCall(() => OpcUaLib.GetOpaqueId(Handle, p, ref length));
                }
                return identifier;
            }
        }

        internal override string ToDebugString()
        {
            // Example: namespace 3 with bytes 0x0A and 0xFF reads "3::0A-FF".
            return string.Format("{0}::{1}",
                NamespaceIndex,
                string.Join("-", Identifier.Select(b => b.ToString("X2"))));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = NamespaceIndex.GetHashCode();
                foreach (var b in Identifier)
                {
                    // Example: namespace 1 with bytes 2 and 3 gives 1*31+2 = 33, then 33*31+3 =
                    // 1026. The unchecked block lets long identifiers wrap around instead of
                    // throwing.
                    hash = hash * 31 + b;
                }
                return hash;
            }
        }

        public override bool Equals(NodeId other)
        {
            var oNodeId = other as OpaqueNodeId;

            if (oNodeId != null)
            {
                return NamespaceIndex.Equals(oNodeId.NamespaceIndex) &&
                       Identifier.SequenceEqual(oNodeId.Identifier);
            }
            else
            {
                return false;
            }
        }
    }
}
