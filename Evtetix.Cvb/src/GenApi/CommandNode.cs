/*
 * Wraps a command node. Executing writes true through the boolean setter, and IsDone reads the
 * same boolean back from the native node.
 */
using System;
using System.Diagnostics;
using Evtetix.Cvb.Properties;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Provides the functionality of a command node.
    /// </summary>
    [DebuggerDisplay("{Name}", Name = "{Name}")]
    public class CommandNode : ValueNode, ICommandNode 
    {
        internal CommandNode(NodeMap parent, IntPtr handle) : base(parent, handle) 
        {
        }

        /// <inheritdoc />
        public void Execute()
        {
            // Writing true is what triggers the command; the caller passes no value.
            NativeCall(() => GenApiLib.NSetAsBoolean(Handle, true));
        }

        /// <inheritdoc />
        public bool IsDone => NativeCall<bool>(GetNativeIsDone);

        private int GetNativeIsDone(out bool value) => GenApiLib.NGetAsBoolean(Handle, out value);
    }
}
