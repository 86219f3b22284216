/*
 * Base for value nodes that select other nodes. Each instance holds a NodeCollection bound to its
 * native Selected node list, refreshes it whenever a new NodeMap is assigned, and disposes it
 * together with the node. IsSelector and both interface views read that same collection, and every
 * accessor throws ObjectDisposedException once the node is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Base class for value nodes that can select other nodes.
    /// </summary>
    public abstract class SelectorNode : ValueNode, IConfigurableSelectorNode, ISelectorNode
    {

        #region --- Fields ---

        #region Hide non-browsable fields in debugger

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private NodeCollection<ValueNode> _selectedNodes;

        #endregion Hide non-browsable fields in debugger

        #endregion --- Fields ---

        #region --- Lifecycle ---

        /// <exclude />
        protected SelectorNode(IntPtr handle)
            : base(handle)
        {
            // The collection is tied to this node's Selected list, and the NodeMap setter
            // refreshes it through UpdateCollection.
            _selectedNodes = new NodeCollection<ValueNode>(this, GevServerLib.NodeList.Selected);
        }

        /// <exclude />
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps the collection from being disposed twice, and clearing
            // the field drops the reference. The base Dispose still runs in every case.
            if (disposing && !IsDisposed)
            {
                _selectedNodes.Dispose();
                _selectedNodes = null;
            }

            base.Dispose(disposing);
        }

        #endregion --- Lifecycle ---

        /// <inheritdoc />
        public override NodeMap NodeMap
        {
            get { return base.NodeMap; }
            internal set
            {
                base.NodeMap = value;
                // This runs after the base setter so that the refresh sees the newly assigned map.
                _selectedNodes.UpdateCollection();
            }
        }

        /// <inheritdoc />
        public bool IsSelector
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                // A node with no selected entries is not reported as a selector, even though it
                // derives from SelectorNode.
                return SelectedNodes.Count > 0;
            }
        }

        /// <inheritdoc />
        IEnumerable<IValueNode> ISelectorNode.SelectedNodes
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return SelectedNodes;
            }
        }

        /// <inheritdoc />
        ICollection<IConfigurableValueNode> IConfigurableSelectorNode.SelectedNodes => new CollectionWrapper<IConfigurableValueNode, ValueNode>(SelectedNodes);


        /// <summary>
        /// Gets a read-only collection containing the nodes that are selected by this node.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance is disposed.</exception>
        public ICollection<ValueNode> SelectedNodes
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                // The field itself is returned, not a copy, so callers and both interface views
                // see later updates to the collection.
                return _selectedNodes;
            }
        }
    }
}
