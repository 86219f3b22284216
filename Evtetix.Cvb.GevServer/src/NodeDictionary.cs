/*
 * Mirrors a named native child list, such as the variables of a swiss knife node, as a dictionary
 * from child name to node. CreateChildDictionary reads a node name and a child name for each
 * native entry and keeps only entries whose node is registered in the parent's node map, using the
 * child name as key. UpdateCollection diffs by key; AddNode and RemoveNode call the native side
 * and then change Nodes. This class never creates node wrappers or disposes nodes itself; every
 * node it holds comes from the parent's map or from the caller.
 */
namespace Evtetix.Cvb.GevServer
{
    using Cvb.Runtime.InteropServices;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class NodeDictionary<TNode> : NodeDictionaryBase<TNode> where TNode : Node
    {
        internal NodeDictionary(Node parent, GevServerLib.NodeList kind)
        {
            // A null parent is rejected here, before any use of it.
            Parent = parent ?? throw new ArgumentNullException(nameof(parent));
            Kind = kind;

            if (parent.NodeMap != null)
            {
                // Without a parent map the dictionary stays empty until the parent's NodeMap
                // setter calls UpdateCollection.
                UpdateCollection();
            }
        }

        public Node Parent { get; private set; }

        internal GevServerLib.NodeList Kind { get; private set; }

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

            var newDict = CreateChildDictionary();

            // Only keys are compared: a key present on both sides keeps its current node even if
            // the native entry now names a different node.
            var toRemove = Nodes.Where(item => !newDict.ContainsKey(item.Key)).ToList();

            foreach (var rNode in toRemove)
            {
                Nodes.Remove(rNode.Key);
            }

            var toAdd = newDict.Where(item => !Nodes.ContainsKey(item.Key));

            foreach (var aNode in toAdd)
            {
                Nodes.Add(aNode.Key, aNode.Value);
            }
        }

        private IDictionary<string, TNode> CreateChildDictionary()
        {
            if (Parent.NodeMap == null)
            {
                throw new InvalidOperationException("Parent node must be set");
            }

            var createdDict = new Dictionary<string, TNode>();

            var count = Native.Call<IntPtr>(Parent, GetNodeListCount);

            for (var i = IntPtr.Zero; i != count; i += 1)
            {
                string nodeName = null, childName = null;
                // Each entry yields two names: the node's name for the map lookup and the child
                // name used as key.
                Native.Call(Parent, handle => GevServerLib.ListNodeNameOnNode(handle, Kind, i, out nodeName, out childName));

                // Entries whose node is not in the parent's map are skipped, so Count can be lower
                // than the native count.
                if (Parent.NodeMap.TryGetValue(nodeName, out TNode node))
                {
                    createdDict.Add(childName, node);
                }
            }

            return createdDict;
        }

        public override bool IsReadOnly
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // A missing parent, map or server makes the chain null, so the dictionary reports
                // itself read-only.
                return Parent?.NodeMap?.Server?.State != GevServerState.Configuration;
            }
        }

        protected override void AddNode(string key, TNode value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // The native add comes first; if it throws, Nodes is left unchanged.
            Native.Call(Parent, handle => StringUtilities.UnmanagedStringCall(() => GevServerLib.AddToNodeW(handle, Kind, key, value.Handle),
                                                                        () => GevServerLib.AddToNode(handle, Kind, key, value.Handle)));

            Nodes.Add(key, value);
        }

        protected override bool RemoveNode(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // A key not held here gets no native call and the method returns false.
            if (Nodes.ContainsKey(key))
            {
                Native.Call(Parent, handle => StringUtilities.UnmanagedStringCall(() => GevServerLib.RemoveFromNodeW(handle, Kind, key),
                                                                            () => GevServerLib.RemoveFromNode(handle, Kind, key)));
            }

            return Nodes.Remove(key);
        }

        /// <summary>
        /// Matches the delegate shape Native.Call expects, binding this dictionary's Kind.
        /// </summary>
        private int GetNodeListCount(IntPtr handle, out IntPtr count) => GevServerLib.NodeListCount(handle, Kind, out count);
    }
}
