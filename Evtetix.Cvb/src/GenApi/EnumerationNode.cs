/*
 * Wraps an enumeration node whose Value reads and writes the symbolic string through ToString and
 * FromString, while NumericValue reads the native integer. Its entries are fetched as dependent
 * nodes each time Entries is enumerated, and a debugger proxy lists them next to the selector
 * info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.GenApi
{
    internal class EnumerationNodeDebugView
    {
        private readonly EnumerationNode _node;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public SelectorNode Info => new SelectorNodeRef(_node);

        /// <summary>
        /// Unlike Info, this is not RootHidden, so the entries appear under their own expandable
        /// member.
        /// </summary>
        public EnumEntryNode[] Entries => _node.Entries.ToArray();

        public EnumerationNodeDebugView(EnumerationNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            _node = node;
        }
    }

    /// <summary>
    /// Provides the functionality of an enumeration node.
    /// </summary>
    [DebuggerTypeProxy(typeof(EnumerationNodeDebugView))]
    public class EnumerationNode : SelectorNode, IEnumerationNode
    {
        internal EnumerationNode(NodeMap parent, IntPtr handle) : base(parent, handle) { }

        /// <inheritdoc />
        public string Value
        {
            get => ToString();
            // Setting goes through FromString, so validation and errors are those of the base
            // string conversion.
            set => FromString(value);
        }

        /// <inheritdoc />
        public long NumericValue => NativeCall<long>(GetNativeNumericValue);

        IEnumerable<IEnumEntryNode> IEnumerationNode.Entries => Entries;

        /// <inheritdoc />
        public IEnumerable<EnumEntryNode> Entries => GetDependentNodes<EnumEntryNode>(NodeList.EnumEntry);

        private int GetNativeNumericValue(out long value) => GenApiLib.NGetAsInteger(Handle, out value);
    }
}
