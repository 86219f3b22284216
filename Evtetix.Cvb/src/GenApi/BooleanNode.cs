/*
 * Exposes a boolean feature node whose value is read and written through the native GenApi library
 * on every access, with no cached copy.
 */
using System;
using Evtetix.Cvb.Properties;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Represents a boolean node.
    /// </summary>
    public class BooleanNode : ValueNode, IBooleanNode
    {
        internal BooleanNode(NodeMap parent, IntPtr handle) : base(parent, handle)
        {
        }

        /// <inheritdoc />
        public bool Value
        {
            get => NativeCall<bool>(GetNativeValue);
            set => NativeCall(() => GenApiLib.NSetAsBoolean(Handle, value));
        }

        /// <summary>
        /// Adapts the native getter to the out-parameter shape NativeCall expects.
        /// </summary>
        private int GetNativeValue(out bool value) => GenApiLib.NGetAsBoolean(Handle, out value);
    }
}
