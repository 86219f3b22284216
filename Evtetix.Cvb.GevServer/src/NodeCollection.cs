/*
 * Keeps a managed list of node wrappers that mirrors one kind of child list on a native parent
 * node, and forwards Add and Remove to the native side. UpdateCollection builds the expected list
 * from the native side through CreateChildList, then diffs it against Nodes, so wrappers already
 * held keep their identity. Children not registered in the parent's node map are treated as owned
 * here and are disposed when they leave the collection or when it is disposed; children found in
 * the map are only referenced. The collection counts as disposed once Parent is cleared or the
 * parent itself is disposed, and every ICollection member then throws ObjectDisposedException.
 */
namespace Evtetix.Cvb.GevServer
{
    using Cvb.Runtime.InteropServices;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal class NodeCollection<TNode> : ICollection<TNode>, IDisposable where TNode : Node
    {
        /// <summary>
        /// Filled in native list order by UpdateCollection; Add and a failed Remove append at the
        /// end.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<TNode> Nodes { get; } = new List<TNode>();

        /// <summary>
        /// If the parent already sits in a node map the list is filled at once; otherwise it stays
        /// empty until the parent's NodeMap setter calls UpdateCollection, as IntRegNode does.
        /// </summary>
        internal NodeCollection(Node parent, GevServerLib.NodeList kind)
        {
            Parent = parent;
            Kind = kind;

            if (parent.NodeMap != null)
            {
                UpdateCollection();
            }
        }

        /// <summary>
        /// The finalizer passes false, and Dispose(bool) does nothing in that case, so child nodes
        /// are never touched from finalization.
        /// </summary>
        ~NodeCollection() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                // Inline children can only be told apart while the parent still has a map, because
                // DisposeInlineNodes reads its values; without a map the list is just dropped.
                if (Parent.NodeMap != null)
                {
                    DisposeInlineNodes(Nodes);
                }

                Nodes.Clear();

                // Clearing Parent is what makes IsDisposed true, so a second Dispose call skips
                // this block.
                Parent = null;
            }
        }

        /// <summary>
        /// True when Parent has been cleared or when the parent node reports itself disposed.
        /// </summary>
        public bool IsDisposed => Parent?.IsDisposed ?? true;

        public void UpdateCollection()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // A node removed from its map keeps its children until it joins a map again.
            if (Parent.NodeMap == null)
            {
                return;
            }

            // Example: Nodes holds A and B, the native list now holds B and C; A is removed, C is
            // appended, and B stays the same wrapper instance.
            var newList = CreateChildList();

            // Remove nodes
            var toRemove = Nodes.Where(node => !newList.Contains(node)).ToList();
            foreach (var rNode in toRemove)
            {
                Nodes.Remove(rNode);
            }

            // Add nodes
            var toAdd = newList.Where(node => !Nodes.Contains(node));
            foreach (var aNode in toAdd)
            {
                Nodes.Add(aNode);
            }

            // Runs after the list is updated and disposes only removed nodes that are not in the
            // parent's map.
            DisposeInlineNodes(toRemove);
        }

        private IEnumerable<TNode> CreateChildList()
        {
            if (Parent.NodeMap == null)
            {
                throw new InvalidOperationException("Parent node must be set");
            }

            var createdList = new List<TNode>();

            // The native count comes back as IntPtr, so the loop index is an IntPtr too and is
            // passed unchanged to the per-index name lookup.
            var count = Native.Call<IntPtr>(Parent, GetNodeListCount);

            for (var i = IntPtr.Zero; i != count; i += 1)
            {
                var nodeName = Native.Call(Parent, (IntPtr handle, out string name) => GevServerLib.ListNodeNameOnNode(handle, Kind, i, out name));

                // Add irrespective of whether it exists in the parents node map or not
                var hChild = StringUtilities.UnmanagedStringCall(() => Native.Call(Parent, (IntPtr handle, out IntPtr childHandle) => GevServerLib.GetFromNodeW(handle, Kind, nodeName, out childHandle)),
                                                              () => Native.Call(Parent, (IntPtr handle, out IntPtr childHandle) => GevServerLib.GetFromNode(handle, Kind, nodeName, out childHandle)));

                // Ensure not to create duplicate node instances
                if (Parent.NodeMap.TryGetValue(nodeName, out TNode node) && (hChild == IntPtr.Zero || hChild == node.Handle))
                {
                    // When the map already holds a node of this name and the native side returned
                    // no handle or the same handle, that map node is reused; the fresh handle is
                    // wrapped in a throwaway DefaultNode and disposed at once so no second wrapper
                    // lives on.
                    new DefaultNode(hChild).Dispose();
                    createdList.Add(node);
                }
                else
                {
                    // Otherwise a new wrapper is built for the handle and given the parent's map;
                    // the cast throws InvalidCastException if the child is not a TNode.
                    var newNode = Node.FromHandle(hChild);
                    newNode.NodeMap = Parent.NodeMap;
                    createdList.Add((TNode)newNode);
                }
            }

            return createdList;
        }

        /// <summary>
        /// A node counts as inline when it is not among the map's values; only those are disposed,
        /// since the map keeps the others.
        /// </summary>
        private void DisposeInlineNodes(IEnumerable<TNode> toRemove)
        {
            var nodeMapNodes = Parent.NodeMap.Values;

            foreach (var mNode in toRemove.Where(node => !nodeMapNodes.Contains(node)))
            {
                (mNode as Node)?.Dispose();
            }
        }

        public Node Parent { get; private set; }

        internal GevServerLib.NodeList Kind { get; private set; }

        public int Count
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return Nodes.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // Writable only while the server is in the Configuration state; with no parent map
                // the comparison is against null and the result is read-only.
                return Parent.NodeMap?.Server.State != GevServerState.Configuration;
            }
        }

        public void Add(TNode item)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (Parent.NodeMap == null)
            {
                throw new ArgumentNullException(nameof(Parent));
            }

            // Inline node added to register
            var inlineNodeAdded = false;

            // Only an exact EnumerationNode parent, not a subclass, accepts a node that is not yet
            // in its map.
            if (Parent.GetType() == typeof(EnumerationNode))
            {
                inlineNodeAdded = true;
            }

            // Every other parent requires the item to belong to the very same node map.
            if (!inlineNodeAdded && (item.NodeMap == null || Parent.NodeMap != item.NodeMap))
            {
                throw new ArgumentException("The node being added must be in the parent's node map", nameof(item));
            }

            // The native add runs first, so if it throws, Nodes and the item's map are left
            // unchanged.
            Native.Call(Parent, handle => StringUtilities.UnmanagedStringCall(() => GevServerLib.AddToNodeW(handle, Kind, item.Name, item.Handle),
                                                                        () => GevServerLib.AddToNode(handle, Kind, item.Name, item.Handle)));

            if (inlineNodeAdded)
            {
                // An inline node joins the parent's map only after the native side has accepted
                // it.
                item.NodeMap = Parent.NodeMap;
            }

            Nodes.Add(item);
        }

        public void Clear()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // A snapshot is needed because Remove changes Nodes while the loop runs.
            var nodes = Nodes.ToList();
            foreach (var node in nodes)
            {
                Remove(node);
            }

            // Nodes is already empty here; the snapshot is what lets the inline nodes among the
            // removed ones be disposed.
            DisposeInlineNodes(nodes);
            Nodes.Clear();
        }

        public bool Contains(TNode item)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            return Nodes.Contains(item);
        }

        public void CopyTo(TNode[] array, int arrayIndex)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            Nodes.CopyTo(array, arrayIndex);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerator<TNode> GetEnumerator()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            return Nodes.GetEnumerator();
        }

        public bool Remove(TNode item)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // The managed entry is dropped first and put back at the end of the list if the native
            // removal throws, so both sides stay in step.
            if (Nodes.Remove(item))
            {
                try
                {
                    Remove(item.Name);
                    return true;
                }
                catch
                {
                    Nodes.Add(item);
                    throw;
                }
            }

            return false;
        }

        private void Remove(string name)
        {
            Native.Call(Parent, handle => StringUtilities.UnmanagedStringCall(() => GevServerLib.RemoveFromNodeW(handle, Kind, name),
                                                                        () => GevServerLib.RemoveFromNode(handle, Kind, name)));
        }

        /// <summary>
        /// Matches the delegate shape Native.Call expects, binding the collection's Kind.
        /// </summary>
        private int GetNodeListCount(IntPtr handle, out IntPtr count) => GevServerLib.NodeListCount(handle, Kind, out count);
    }
}
