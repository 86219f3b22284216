/*
 * Presents the nodes of a GevServer as a name-keyed dictionary that also serves the GenApi
 * INodeMap and IConfigurableNodeMap interfaces. On construction it lists every node the native
 * server reports and sets each node's NodeMap to this map. Later adds and removes update the
 * native server first and then the managed dictionary, and AddNode refuses nodes that another map
 * already owns. The many explicit interface members convert between Node, INode and
 * IConfigurableNode and reject any other implementation. Map-wide data such as vendor, model and
 * XML version comes from nodes or from native server info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Runtime.InteropServices;

using GenApiVersion = Evtetix.Cvb.GenApi.GenApiVersion;
using INode = Evtetix.Cvb.GenApi.INode;
using INodeMap = Evtetix.Cvb.GenApi.INodeMap;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// The debugger uses this proxy for NodeMap, showing map-wide data and a snapshot array of the
    /// nodes in place of the raw dictionary fields.
    /// </summary>
    internal sealed class NodeMapDebugView
    {
        /// <summary>
        /// RootHidden lifts the Info properties and the node array to the top level of the debugger
        /// view, so no extra level needs expanding.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Info Information { get; private set; }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Node[] Items
        {
            get
            {
                return Information.Dictionary.Values.ToArray();
            }
        }

        public NodeMapDebugView(NodeMap dictionary)
        {
            Information = new Info(dictionary);
        }

        public class Info
        {
            public Info(NodeMap dictionary)
            {
                Dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
            }

            public string ModuleName
            {
                get { return Dictionary.ModuleName; }
            }

            public string ModelName
            {
                get { return Dictionary.ModelName; }
            }

            public string VendorName
            {
                get { return Dictionary.VendorName; }
            }

            public string TransportLayerNamespace
            {
                get { return Dictionary.TransportLayerNamespace; }
            }

            public GenApiVersion XMLFileSchemaVersion
            {
                get { return Dictionary.XmlFileSchemaVersion; }
            }

            public GenApiVersion XMLFileVersion
            {
                get { return Dictionary.XmlFileVersion; }
            }

            /// <summary>
            /// The raw map reference is hidden in the debugger, so the view does not nest the whole
            /// map inside itself.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public readonly NodeMap Dictionary;
        }
    }

    [DebuggerTypeProxy(typeof(NodeMapDebugView))]
    [DebuggerDisplay("Count = {Count}", Name = "{ModuleName}")]
    public class NodeMap : NodeDictionaryBase<Node>, IConfigurableNodeMap
    {
        /// <summary>
        /// The server must be set before FillDictionary runs, because every native call there goes
        /// through Server.
        /// </summary>
        internal NodeMap(GevServer server)
        {
            Server = server;

            FillDictionary();
        }

        private void FillDictionary()
        {
            // The native node count comes back as an IntPtr and serves as the loop bound; with a
            // count of zero the map starts empty.
            var count = Native.Call<IntPtr>(Server, GevServerLib.NodeCount);

            for (var i = IntPtr.Zero; i != count; i += 1)
            {
                // Each index is turned into a node name first, and the name is then used to fetch
                // the node handle.
                var nodeName = Native.Call<string>(Server, delegate (IntPtr handle, out string name)
                {
                    return GevServerLib.NodeListName(handle, i, out name);
                });

                // Both the GetNodeW and GetNode lookups are passed to UnmanagedStringCall, which
                // picks which one to run, and the returned handle is wrapped with Node.FromHandle.
                var node = Node.FromHandle(StringUtilities.UnmanagedStringCall<IntPtr>(
                    () => Native.Call<IntPtr>(Server, delegate (IntPtr handle, out IntPtr hNode)
                    {
                        return GevServerLib.GetNodeW(handle, nodeName, out hNode);
                    }),
                    () => Native.Call<IntPtr>(Server, delegate (IntPtr handle, out IntPtr hNode)
                    {
                        return GevServerLib.GetNode(handle, nodeName, out hNode);
                    })));

                // Nodes are keyed by their own Name, the same rule AddNode enforces with its
                // key-equals-name check. A duplicate name makes the dictionary Add throw.
                Nodes.Add(node.Name, node);
            }

            // These nodes already exist on the native server, so ownership is set directly rather
            // than through AddNode, which would register them natively a second time.
            foreach (var node in Nodes.Values)
            {
                Node.GetNodeType(node.Handle);

                node.GetType();

                node.NodeMap = this;
            }
        }

        /// <summary>
        /// See <see cref="NodeDictionaryBase{TNode}.Dispose(bool)"/> for information.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The !IsDisposed check matters because Values throws once Nodes is null, so a second
            // Dispose call skips the loop. Each node is disposed before the base class drops the
            // dictionary.
            if (disposing && !IsDisposed)
            {
                foreach (Node node in Values)
                {
                    if (node != null && !node.IsDisposed)
                    {
                        node.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the <see cref="GevServer"/> instance that this object belongs to.
        /// </summary>
        public GevServer Server { get; private set; }

        /// <summary>
        /// Gets the node indexed by <paramref name="name"/>.
        /// </summary>
        /// <typeparam name="TNode">
        /// The type of node to attempt to get.
        /// </typeparam>
        /// <param name="name">
        /// The node's name.
        /// </param>
        /// <param name="node">
        /// On return, contains the node, or <see langword="null"/> if the dictionary does not contain
        /// the node or it is not of type <typeparamref name="TNode"/>.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the node was successfully retrieved, otherwise <see langword="false"/>.
        /// </returns>
        public bool TryGetValue<TNode>(string name, out TNode node) where TNode : INode
        {
            // TryGetNode also tries the Cust::, Std:: and Priv:: prefixes, so "Width" can return a
            // node named "Std::Width". A node that exists but is not a TNode gives false.
            if (TryGetNode(name, out Node n) && n is TNode)
            {
                // Node cannot be cast directly to an open TNode, so the cast goes through INode.
                node = (TNode)(INode)n;
                return true;
            }

            node = default(TNode);
            return false;
        }

        #region IConfigurableNodeMap Members

        void IConfigurableNodeMap.Add(IConfigurableNode node)
        {
            // Only the library's own Node type can be added, because adding needs its native
            // Handle.
            if (node is Node)
            {
                Add(node as Node);
            }
            else
            {
                throw new ArgumentException("Only Nodes supported");
            }
        }

        /// <summary>
        /// Adds a node to the dictionary.
        /// </summary>
        /// <param name="node">
        /// The node to add.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="node"/> is <see langword="null"/>.
        /// </exception>
        public void Add(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            AddNode(node.Name, node);
        }

        /// <summary>
        /// See <see cref="NodeDictionaryBase{TNode}.AddNode(string, TNode)"/> for information.
        /// </summary>
        protected override void AddNode(string key, Node value)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Both the map and its server must be alive, since adding registers the node natively.
            if (Server.IsDisposed)
            {
                throw new ObjectDisposedException(Server.GetType().Name);
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Keys must equal node names exactly. Prefixed lookups such as "Cust::" rely on the
            // stored key and the node's Name agreeing.
            if (key != value.Name)
            {
                throw new ArgumentException("key and value.Name must be equal");
            }

            if (value.NodeMap != null)
            {
                // Adding a node this map already owns returns silently, so repeated adds are
                // harmless. A node owned by another map throws.
                if (value.NodeMap == this) { return; }
                throw new InvalidOperationException("Nodes can only belong to one NodeMap");
            }

            // The node is registered with the native server before the managed state changes:
            // ownership is set first, then the dictionary entry.
            Native.Call(Server, handle => GevServerLib.AddNode(handle, value.Handle));

            value.NodeMap = this;

            Nodes.Add(key, value);
        }

        bool IConfigurableNodeMap.Remove(IConfigurableNode node)
        {
            if (node is Node)
            {
                return Remove(node as Node);
            }
            else
            {
                throw new ArgumentException("Only Nodes supported");
            }
        }

        /// <summary>
        /// Removes a node from the dictionary.
        /// </summary>
        /// <param name="node">
        /// The node to remove.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the node was successfully removed,
        /// otherwise <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// This method also returns <see langword="false"/> if the dictionary
        /// does not contain the specified node.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="node"/> is <see langword="null"/>.
        /// </exception>
        public bool Remove(Node node)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (Server.IsDisposed)
            {
                throw new ObjectDisposedException(Server.GetType().Name);
            }

            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // A node this map does not own, including one that was never added, returns false
            // without any native call.
            if (node.NodeMap != this)
            {
                return false;
            }

            // The native removal runs before the managed one. The node's NodeMap reference is
            // cleared afterwards, so it can be added to this or another map again.
            Native.Call(Server, handle => GevServerLib.RemoveNode(handle, node.Handle));

            node.NodeMap = null;

            return Nodes.Remove(node.Name);
        }

        /// <summary>
        /// See <see cref="NodeDictionaryBase{TNode}.RemoveNode(string)"/> for information.
        /// </summary>
        protected override bool RemoveNode(string key)
        {
            // The key is first resolved with the prefix fallback, so Remove("Width") can remove a
            // node stored as "Priv::Width".
            return TryGetNode(key, out Node node) && Remove(node);
        }

        /// <summary>
        /// See <see cref="NodeDictionaryBase{TNode}.IsReadOnly"/> for information.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // The map accepts structural changes only while the server is in the Configuration
                // state; in every other state it reports read-only.
                return Server.State != GevServerState.Configuration;
            }
        }

        /// <summary>
        /// Gets the name of the model.
        /// </summary>
        public string ModelName
        {
            get
            {
                // TryGetNode throws on a disposed map. Otherwise a missing DeviceModelName node,
                // tried with the usual prefixes, gives a fixed fallback name.
                TryGetNode("DeviceModelName", out Node deviceModelName);

                return deviceModelName?.ToString() ?? "CVGevServer";
            }
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        public string ModuleName
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // The module name and transport layer namespace are constants that do not depend
                // on the nodes.
                return "Device";
            }
        }

        /// <summary>
        /// Gets the name of the transport layer.
        /// </summary>
        public string TransportLayerNamespace
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return "GEV";
            }
        }

        /// <summary>
        /// Gets the name of the vendor.
        /// </summary>
        public string VendorName
        {
            get
            {
                // A missing DeviceVendorName node, tried with the usual prefixes, gives a fixed
                // fallback vendor string.
                TryGetNode("DeviceVendorName", out Node vendorName);

                return vendorName?.ToString() ?? "QUARORO";
            }
        }

        /// <summary>
        /// Gets the version of the XML schema.
        /// </summary>
        public GenApiVersion XmlFileSchemaVersion
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // The schema version is fixed at 1.0.1 and does not depend on the server.
                return new GenApiVersion { Major = 1, Minor = 0, SubMinor = 1 };
            }
        }

        /// <summary>
        /// Gets the version of the XML file.
        /// </summary>
        public GenApiVersion XmlFileVersion
        {
            get
            {
                // Each part is read by a separate native call and cut from Int64 to short.
                return new GenApiVersion
                {
                    Major = (short)GetInfoAsInteger(GevServerLib.Info.XMLVersionMajor),
                    Minor = (short)GetInfoAsInteger(GevServerLib.Info.XMLVersionMinor),
                    SubMinor = (short)GetInfoAsInteger(GevServerLib.Info.XMLVersionSubMinor)
                };
            }
            set
            {
                // The three parts are written one at a time in order, major first. If a later
                // write fails, the earlier parts stay changed.
                SetInfoAsInteger(GevServerLib.Info.XMLVersionMajor, value.Major);
                SetInfoAsInteger(GevServerLib.Info.XMLVersionMinor, value.Minor);
                SetInfoAsInteger(GevServerLib.Info.XMLVersionSubMinor, value.SubMinor);
            }
        }

        internal Int64 GetInfoAsInteger(GevServerLib.Info info)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (Server.IsDisposed)
            {
                throw new ObjectDisposedException(Server.GetType().Name);
            }

            // The native call writes the value through an out parameter, which Native.Call returns
            // as its result.
            return Native.Call<Int64>(Server, delegate (IntPtr handle, out Int64 value)
            {
                return GevServerLib.GetInfoAsInteger(handle, info, out value);
            });
        }

        internal void SetInfoAsInteger(GevServerLib.Info info, Int64 value)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (Server.IsDisposed)
            {
                throw new ObjectDisposedException(Server.GetType().Name);
            }

            Native.Call(Server, delegate (IntPtr handle)
            {
                return GevServerLib.SetInfoAsInteger(handle, info, value);
            });
        }

        #endregion IConfigurableNodeMap Members

        #region Explicit Interface Implementations

        INode Evtetix.Cvb.GenApi.INodeMap.this[string key]
        {
            // All explicit indexers reuse the base indexer, so reads use the same prefix fallback
            // and throw KeyNotFoundException when a key is missing.
            get { return this[key]; }
        }

        IConfigurableNode IConfigurableNodeMap.this[string name]
        {
            get { return this[name]; }
            set
            {
                if (value is Node)
                {
                    this[name] = value as Node;
                }
                else
                {
                    throw new ArgumentException("Only Nodes supported");
                }
            }
        }

        IConfigurableNode IDictionary<string, IConfigurableNode>.this[string key]
        {
            get { return this[key]; }
            // This setter goes through the INode setter, so the Node-only check and AddNode's
            // rules apply here too.
            set { ((IDictionary<string, INode>)this)[key] = value; }
        }

        INode IDictionary<string, INode>.this[string key]
        {
            get { return this[key]; }
            set
            {
                if (value is Node)
                {
                    // Setting through the indexer adds the node: the key must equal value.Name,
                    // and a node this map already owns is ignored.
                    this[key] = value as Node;
                }
                else
                {
                    throw new ArgumentException("Only Nodes supported");
                }
            }
        }

        ICollection<IConfigurableNode> IDictionary<string, IConfigurableNode>.Values
        {
            // These return a new array on each call, so later adds or removes do not change a
            // collection already returned.
            get { return Values.Select(n => (IConfigurableNode)n).ToArray(); }
        }

        ICollection<INode> IDictionary<string, INode>.Values
        {
            get { return Values.Select(n => (INode)n).ToArray(); }
        }

        void ICollection<KeyValuePair<string, IConfigurableNode>>.Add(KeyValuePair<string, IConfigurableNode> item)
        {
            ((IDictionary<string, INode>)this).Add(item.Key, item.Value);
        }

        void ICollection<KeyValuePair<string, INode>>.Add(KeyValuePair<string, INode> item)
        {
            ((IDictionary<string, INode>)this).Add(item.Key, item.Value);
        }

        void IDictionary<string, IConfigurableNode>.Add(string key, IConfigurableNode value)
        {
            ((IDictionary<string, INode>)this).Add(key, value);
        }

        void IDictionary<string, INode>.Add(string key, INode value)
        {
            if (value is Node)
            {
                // Every Add overload for INode and IConfigurableNode ends here, so all of them
                // follow AddNode's ownership and name rules.
                AddNode(key, value as Node);
            }
            else
            {
                throw new ArgumentException("Only Nodes supported");
            }
        }

        void ICollection<KeyValuePair<string, IConfigurableNode>>.Clear()
        {
            ((ICollection<KeyValuePair<string, INode>>)this).Clear();
        }

        /// <summary>
        /// This forwards to the base Clear, which removes each key through RemoveNode, so each node
        /// is also removed from the native server.
        /// </summary>
        void ICollection<KeyValuePair<string, INode>>.Clear()
        {
            ((ICollection<KeyValuePair<string, Node>>)this).Clear();
        }

        bool ICollection<KeyValuePair<string, IConfigurableNode>>.Contains(KeyValuePair<string, IConfigurableNode> item)
        {
            return ((ICollection<KeyValuePair<string, INode>>)this).Contains(new KeyValuePair<string, INode>(item.Key, item.Value));
        }

        bool ICollection<KeyValuePair<string, INode>>.Contains(KeyValuePair<string, INode> item)
        {
            // Both ContainsKey and the indexer apply the prefix fallback, so the pair ("Width",
            // node named "Std::Width") counts as present. The value must be that same instance.
            return ContainsKey(item.Key) ? ReferenceEquals(item.Value, this[item.Key]) : false;
        }

        void ICollection<KeyValuePair<string, IConfigurableNode>>.CopyTo(KeyValuePair<string, IConfigurableNode>[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        void ICollection<KeyValuePair<string, INode>>.CopyTo(KeyValuePair<string, INode>[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        private void CopyTo<TNode>(KeyValuePair<string, TNode>[] array, int arrayIndex) where TNode : INode
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            // The array must have room for every node past arrayIndex; for example, length 10,
            // index 4 and Count 7 gives 6 < 7 and throws.
            if (array.Length - arrayIndex < Count)
            {
                throw new ArgumentException("arrayIndex out of range", nameof(arrayIndex));
            }

            foreach (INode node in Values)
            {
                // Each node is cast to TNode, which can be INode or IConfigurableNode, and stored
                // with its own Name as the key.
                array[arrayIndex++] = new KeyValuePair<string, TNode>(node.Name, (TNode)node);
            }
        }

        bool IDictionary<string, IConfigurableNode>.TryGetValue(string key, out IConfigurableNode value)
        {
            // These reuse the typed TryGetValue, so a node that does not implement the requested
            // interface gives false.
            return TryGetValue<IConfigurableNode>(key, out value);
        }

        bool IDictionary<string, INode>.TryGetValue(string key, out INode value)
        {
            return TryGetValue<INode>(key, out value);
        }

        bool ICollection<KeyValuePair<string, IConfigurableNode>>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<KeyValuePair<string, INode>>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<KeyValuePair<string, IConfigurableNode>>.Remove(KeyValuePair<string, IConfigurableNode> item)
        {
            return ((ICollection<KeyValuePair<string, INode>>)this).Remove(new KeyValuePair<string, INode>(item.Key, item.Value));
        }

        bool ICollection<KeyValuePair<string, INode>>.Remove(KeyValuePair<string, INode> item)
        {
            if (item.Key == null || item.Value == null)
            {
                return false;
            }

            // Unlike Contains, Remove needs the pair's key to equal the node name exactly, so a
            // short key such as "Width" for a node named "Std::Width" gives false here.
            if (item.Key != item.Value.Name)
            {
                return false;
            }

            if (item.Value is Node)
            {
                return Remove(item.Value as Node);
            }
            else
            {
                throw new ArgumentException("Only Nodes supported");
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator reuses the INode enumerator.
            return ((IEnumerable<KeyValuePair<string, INode>>)this).GetEnumerator();
        }

        IEnumerator<KeyValuePair<string, IConfigurableNode>> IEnumerable<KeyValuePair<string, IConfigurableNode>>.GetEnumerator()
        {
            // Keys are read from the live dictionary, and each value is fetched again through the
            // indexer, so changing the map while enumerating follows the Dictionary's own rules.
            foreach (string key in Keys)
            {
                yield return new KeyValuePair<string, IConfigurableNode>(key, (IConfigurableNode)this[key]);
            }
        }

        IEnumerator<KeyValuePair<string, INode>> IEnumerable<KeyValuePair<string, INode>>.GetEnumerator()
        {
            foreach (string key in Keys)
            {
                yield return new KeyValuePair<string, INode>(key, (INode)this[key]);
            }
        }

        #endregion Implementations
    }
}
