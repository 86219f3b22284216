/*
 * Wraps an integer node that is also a selector. Value reads and writes a native 64-bit integer on
 * each access. Min, Max, Increment, Representation and Unit are each a separate node info query
 * made on every read.
 */
using System;
using Evtetix.Cvb.Properties;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Represents the functionality of an integer node.
    /// </summary>
    public class IntegerNode : SelectorNode, IIntegerNode
    {
        internal IntegerNode(NodeMap parent, IntPtr handle) : base(parent, handle)
        {
        }

        /// <inheritdoc />
        public long Value
        {
            get => NativeCall<long>(GetNativeValue);

            // Min, Max and Increment are not checked here before the write.
            set => NativeCall(() => GenApiLib.NSetAsInteger(Handle, value));
        }

        /// <inheritdoc />
        public long Min => GetInfoAsInt(NodeInfo.Min);

        /// <inheritdoc />
        public long Max => GetInfoAsInt(NodeInfo.Max);

        /// <inheritdoc />
        public long Increment => GetInfoAsInt(NodeInfo.Increment);

        /// <inheritdoc />
        public NumberRepresentation Representation => (NumberRepresentation)GetInfoAsInt(NodeInfo.Representation);

        /// <inheritdoc />
        public string Unit => GetInfoAsString(NodeInfo.Unit);

        /// <summary>
        /// Out-parameter adapter used by the Value getter.
        /// </summary>
        private int GetNativeValue(out long value) => GenApiLib.NGetAsInteger(Handle, out value);
    }
}
