/*
 * Wraps one entry of an enumeration: its symbolic value is the node's string form and its numeric
 * value is read as a native integer. Entries are read-only, so FromString throws
 * NotSupportedException.
 */
using System;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Provides the functionality of an enumeration entry node.
    /// </summary>
    public class EnumEntryNode : ValueNode, IEnumEntryNode
    {
        internal EnumEntryNode(NodeMap parent, IntPtr handle) : base(parent, handle) 
        {
        }

        /// <inheritdoc />
        public string SymbolicValue => ToString();

        /// <inheritdoc />
        public long NumericValue => NativeCall<long>(GetNativeNumericValue);

        /// <inheritdoc />
        public override void FromString(string value)
        {
            throw new NotSupportedException(Messages.NotSupported);
        }

        /// <summary>
        /// Out-parameter adapter for NativeCall.
        /// </summary>
        private int GetNativeNumericValue(out long value) => GenApiLib.NGetAsInteger(Handle, out value);
    }
}
