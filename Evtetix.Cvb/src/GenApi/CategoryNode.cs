/*
 * Wraps a category node, a container whose child nodes are fetched from the native node map each
 * time they are enumerated. A debugger proxy shows the node's own info and its children at top
 * level. FromString is rejected because a category holds no settable value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.GenApi
{
    internal class CategoryNodeDebugView
    {
        private readonly CategoryNode _node;

        /// <summary>
        /// RootHidden shows the members of the wrapped NodeRef directly instead of nesting them
        /// under Info.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Node Info => new NodeRef(_node);

        /// <summary>
        /// ToArray takes one snapshot of the children for the debugger view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Node[] Items => _node.Nodes.ToArray();

        public CategoryNodeDebugView(CategoryNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            _node = node;
        }
    }

    /// <summary>
    /// Provides the functionality of a category node. Category nodes act as
    /// containers for dependent nodes. These dependent nodes may as well be
    /// category nodes.
    /// </summary>
    [DebuggerTypeProxy(typeof(CategoryNodeDebugView))]
    [DebuggerDisplay("{Name} : Count = {NodeCount}", Name = "{Name}")]
    public class CategoryNode : ValueNode, ICategoryNode, IEnumerable<Node>
    {
        internal CategoryNode(NodeMap parent, IntPtr handle) : base(parent, handle) { }

        /// <summary>
        /// Counts by enumerating all children, so each evaluation of the debugger display queries
        /// them anew; it yields zero if Nodes is null.
        /// </summary>
        private int NodeCount => Nodes?.Count() ?? 0;

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <inheritdoc />
        public IEnumerator<Node> GetEnumerator() => Nodes.GetEnumerator();

        IEnumerable<INode> ICategoryNode.Nodes => Nodes;


        /// <inheritdoc />
        public IEnumerable<Node> Nodes => GetDependentNodes<Node>(NodeList.ChildNode);

        /// <inheritdoc />
        public override void FromString(string value)
        {
            throw new NotSupportedException(Messages.NotSupported);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Falls back to an empty string when there is no alias node.
            return AliasNode?.ToString() ?? string.Empty;
        }
    }
}
