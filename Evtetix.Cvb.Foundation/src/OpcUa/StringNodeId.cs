using System;
using System.Text;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// NodeId with string identifier.
    /// <example>
    /// (Id,ns=#1;s=#2)
    /// </example>
    /// </summary>
    public class StringNodeId : NodeId
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="namespaceIndex">The index of the name space</param>
        /// <param name="identifier">String identifier</param>
        public StringNodeId(int namespaceIndex, string identifier)
            : base(StringUtilities.UnmanagedStringCall(
                () => OpcUaLib.CreateNodeIdW(NamespaceHelper.RestrictToCustom(namespaceIndex), EnsureNonNull(identifier)),
                () => OpcUaLib.CreateNodeId(NamespaceHelper.RestrictToCustom(namespaceIndex), EnsureNonNull(identifier))))
        {
        }

        /// <summary>
        /// This runs inside whichever native-call delegate executes, so a null identifier throws
        /// before the native library sees it.
        /// </summary>
        private static string EnsureNonNull(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            return identifier;
        }

        /// <summary>
        /// Wraps an existing native handle without validating namespace or identifier.
        /// </summary>
        internal StringNodeId(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Returns the hash code of this Node ID.
        /// Two nodeId are identical if NamespaceIndex and Identifier are identical.
        /// </summary>
        public override int GetHashCode()
        {
            // This matches Equals: both use only the namespace index and identifier. The
            // identifier is read from native memory on every call.
            return NamespaceIndex.GetHashCode() ^ Identifier.GetHashCode();
        }

        /// <summary>
        /// Compares the namespace index and identifier of the node ID
        /// </summary>
        /// <param name="other">The other node to compare to</param>
        public override bool Equals(NodeId other)
        {
            // Only another StringNodeId can be equal, so a numeric id in the same namespace never
            // is. The namespace is compared first, which skips the native string read on a
            // mismatch.
            if (other is StringNodeId && NamespaceIndex.Equals(other.NamespaceIndex))
            {
                return Identifier.Equals(((StringNodeId)other).Identifier);
            }

            return false;
        }

        /// <inheritdoc />
        public string Identifier
        {
            get
            {
                // The text is read into a StringBuilder in wide or narrow form. Negative results
                // throw with the native error text.
                return StringUtilities.GetUnmanagedString(new StringUtilities.StringQuery<int, UIntPtr>[] {
                    (StringBuilder s, ref UIntPtr l) => OpcUaLib.GetIdW(Handle, s, ref l),
                    (StringBuilder s, ref UIntPtr l) => OpcUaLib.GetId(Handle, s, ref l) },
                    x => x >= 0,
                    res => { throw CvbException.FromCvbResult(res, OpcUaLib.GetLastErrorText()); });
            }
        }

        /// <summary>
        /// For example, namespace 2 with identifier "Camera" gives "2::Camera".
        /// </summary>
        internal override string ToDebugString() { return $"{NamespaceIndex}::{Identifier}"; }
    }
}
