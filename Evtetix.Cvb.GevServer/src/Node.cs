/*
 * Wraps a native GevServer node handle in a disposable managed object, and builds the matching
 * subclass for a handle by asking the native library for its node type (and, for register nodes,
 * its register length). Metadata properties such as tooltip, visibility, alias and imposed access
 * mode are read and written through the typed GetInfo/SetInfo helpers, each of which checks for
 * disposal and then calls the native library through Native.Call. Node-valued metadata is resolved
 * by wrapping the returned handle briefly to read its name, then looking that name up in NodeMap,
 * so those properties only work once NodeMap has been set. The access flags depend on the
 * subclass's GetAccessMode, and disposal raises ObjectDisposing before the native handle is
 * released.
 */
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Diagnostics;
using System.Linq;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Base node class
    /// </summary>
    [DebuggerDisplay("{Name} = {ToDebugString()}", Name = "{Name}")]
    public abstract class Node : INativeHandle, IConfigurableNode
    {
        /// <summary>
        /// Owns the native node handle; Handle, IsDisposed and Dispose all go through this object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// A zero handle is rejected with a CvbException carrying the generic Error code and the
        /// library's last error message, so every constructed node has a non-zero handle.
        /// </summary>
        protected Node(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                throw CvbException.FromCvbResult(ErrorCodes.Error, GevServerLib.GetLastErrorMessage());

            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// Chooses the managed wrapper class from the native node type; an Invalid type throws
        /// ArgumentException with the last native error message.
        /// </summary>
        internal static Node FromHandle(IntPtr handle)
        {
            var type = GetNodeType(handle);
            switch (type)
            {
                case GevServerLib.NodeType.Invalid:
                    throw new ArgumentException(GevServerLib.GetLastErrorMessage());

                case GevServerLib.NodeType.Category:
                    {
                        return new CategoryNode(handle);
                    }

                case GevServerLib.NodeType.IntReg:
                    {
                        long length;
                        // The register length in bytes picks the width-specific class: 4 gives
                        // Int32RegNode, 8 gives Int64RegNode, and any other length, for example 2,
                        // falls back to the generic IntRegNode.
                        GevServerLib.GetNodeInfo(handle, GevServerLib.NodeInfo.RegisterLength, out length);
                        switch (length)
                        {
                            case 4:
                                return new Int32RegNode(handle);
                            case 8:
                                return new Int64RegNode(handle);
                            default:
                                return new IntRegNode(handle);
                        }
                    }

                case GevServerLib.NodeType.FloatReg:
                    {
                        long length;
                        // Same choice as for integer registers: 4 bytes gives Float32RegNode, 8
                        // gives Float64RegNode, anything else gives FloatRegNode.
                        GevServerLib.GetNodeInfo(handle, GevServerLib.NodeInfo.RegisterLength, out length);
                        switch (length)
                        {
                            case 4:
                                return new Float32RegNode(handle);
                            case 8:
                                return new Float64RegNode(handle);
                            default:
                                return new FloatRegNode(handle);
                        }
                    }

                case GevServerLib.NodeType.StringReg:
                    {
                        return new StringRegNode(handle);
                    }
                
                case GevServerLib.NodeType.Integer:
                    {
                        return new IntegerNode(handle);
                    }
                
                case GevServerLib.NodeType.Float:
                    {
                        return new FloatNode(handle);
                    }
                
                case GevServerLib.NodeType.Boolean:
                    {
                        return new BooleanNode(handle);
                    }
                
                case GevServerLib.NodeType.Command:
                    {
                        return new CommandNode(handle);
                    }
                
                case GevServerLib.NodeType.Enumeration:
                    {
                        return new EnumerationNode(handle);
                    }
                
                case GevServerLib.NodeType.EnumEntry:
                    {
                        return new EnumEntryNode(handle);
                    }

                case GevServerLib.NodeType.IntSwissKnife:
                    {
                        return new IntSwissKnifeNode(handle);
                    }

                // Types without a dedicated class get a DefaultNode, whose AccessMode and
                // CacheMode throw NotSupportedException, so IsReadable and the other access flags
                // throw for such nodes.
                default:
                    return new DefaultNode(handle);
            }
        }

        /// <summary>
        /// A negative result code from the native call is turned into a CvbException that includes
        /// the last error message; otherwise the type written by the call is returned.
        /// </summary>
        internal static GevServerLib.NodeType GetNodeType(IntPtr handle)
        {
            GevServerLib.NodeType type;
            int result = GevServerLib.GetNodeType(handle, out type);

            if (result < 0)
                throw CvbException.FromCvbResult(result, GevServerLib.GetLastErrorMessage());

            return type;
        }

        /// <summary>
        /// Dispose(false) does nothing in this class, so finalization leaves the handle object
        /// untouched.
        /// </summary>
        ~Node()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the node's native handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                // Returns IntPtr.Zero instead of throwing when there is no handle object.
                return _handle != null ? _handle.NativeHandle : IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the node is disposed of.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                // A node counts as disposed once its handle object is closed, which is what every
                // disposal check in this class tests.
                return _handle == null || _handle.IsClosed;
            }
        }

        /// <summary>
        /// Event occurring when the node is being disposed of.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Releases all resources used by this <see cref="Node"/> object.
        /// </summary>
        public void Dispose()
        {
            // Subscribers are notified before the handle is released, so they can still use
            // Handle; any exception they throw is swallowed so that disposal always goes ahead.
            try
            {
                var handler = ObjectDisposing;
                if (handler != null) handler(this);
            }
            catch { /* Ignore */ }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The handle is only released on an explicit Dispose, and only while not yet closed,
            // so calling Dispose again does not dispose it twice.
            if (disposing && !IsDisposed)
                _handle.Dispose();
        }

        // ReSharper disable once InconsistentNaming
        INodeMap INode.NodeMap { get { return NodeMap; } }
        
        /// <summary>
        /// Stays null until the node has been added to a map; while it is null, GetInfoAs and
        /// SetInfo with a node argument throw InvalidOperationException.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual NodeMap NodeMap { get; internal set; }

        /// <summary>
        /// Null is rejected before the string overload of SetInfo is reached.
        /// </summary>
        public string ToolTip
        {
            get
            {
                return GetInfoAsString(GevServerLib.NodeInfo.Tooltip);
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("ToolTip");

                SetInfo(GevServerLib.NodeInfo.Tooltip, value);
            }
        }

        public string Description
        {
            get
            {
                return GetInfoAsString(GevServerLib.NodeInfo.Description);
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Description");

                SetInfo(GevServerLib.NodeInfo.Description, value);
            }
        }
         
        public AccessMode AccessMode
        {
            get
            {
                return GetAccessMode();
            }
        }

        /// <summary>
        /// The native side stores a negative number when no mode is imposed: any negative read
        /// becomes null, and writing null stores -1, so setting null and reading back gives null
        /// again.
        /// </summary>
        public AccessMode? ImposedAccessMode
        {
            get
            {
                var value = GetInfoAsInteger(GevServerLib.NodeInfo.ImposedAccessMode);
                if (value < 0)
                    return null;
                return (AccessMode) value;
            }
            set
            {
                SetInfo(GevServerLib.NodeInfo.ImposedAccessMode, value.HasValue ? (long)value : -1);
            }
        }

        /// <summary>
        /// Only IntegerBaseNode values get through this interface setter; null also fails the type
        /// test and throws, while the public property below accepts null and clears the reference.
        /// </summary>
        IConfigurableIntegerBaseNode IConfigurableNode.IsImplementedConfig { get { return IsImplementedConfig; } set { if (value is IntegerBaseNode) IsImplementedConfig = value as IntegerBaseNode; else throw new ArgumentException("Only IntegerNodes supported"); } }
        /// <summary>
        /// Returns null when the native side holds no node for this info, otherwise the NodeMap
        /// instance with the same name.
        /// </summary>
        public IntegerBaseNode IsImplementedConfig
        {
            get
            {
                return GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.IsImplemented);
            }
            set
            {
                SetInfo(GevServerLib.NodeInfo.IsImplemented, value);
            }
        }

        IConfigurableIntegerBaseNode IConfigurableNode.IsAvailableConfig { get { return IsAvailableConfig; } set { if (value is IntegerBaseNode) IsAvailableConfig = value as IntegerBaseNode; else throw new ArgumentException("Only IntegerNodes supported"); } }
        public IntegerBaseNode IsAvailableConfig
        {
            get
            {
                return GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.IsAvailable);
            }
            set
            {
                SetInfo(GevServerLib.NodeInfo.IsAvailable, value);
            }
        }

        IConfigurableIntegerBaseNode IConfigurableNode.IsLockedConfig { get { return IsLockedConfig; } set { if (value is IntegerBaseNode) IsLockedConfig = value as IntegerBaseNode; else throw new ArgumentException("Only IntegerNodes supported"); } }
        public IntegerBaseNode IsLockedConfig
        {
            get
            {
                return GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.IsLocked);
            }
            set
            {
                SetInfo(GevServerLib.NodeInfo.IsLocked, value);
            }
        }

        /// <summary>
        /// Supplied by the subclass; DefaultNode throws NotSupportedException here.
        /// </summary>
        public CacheMode CacheMode
        {
            get
            {
                return GetCacheMode();
            }
        }

        /// <summary>
        /// The native integer is cast directly to Visibility and back, with no range check.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return (Visibility) GetInfoAsInteger(GevServerLib.NodeInfo.Visibility);
            }
            set
            {
                SetInfo(GevServerLib.NodeInfo.Visibility, (long)value);
            }
        }

        // ReSharper disable once InconsistentNaming
        INode INode.AliasNode { get { return AliasNode; } }
        /// <summary>
        /// Accepts only Node instances; as with the config setters, null throws here.
        /// </summary>
        IConfigurableNode IConfigurableNode.AliasNode { get { return AliasNode; } set { if (value is Node) AliasNode = value as Node; else throw new ArgumentException("Only Nodes supported"); } }
        /// <summary>
        /// Reading needs the node to be in a NodeMap, because the alias is resolved by name through
        /// that map.
        /// </summary>
        public Node AliasNode
        {
            get
            {
                return GetInfoAs<Node>(GevServerLib.NodeInfo.Alias);
            }
            set
            {
                SetInfo(GevServerLib.NodeInfo.Alias, value);
            }
        }

        /// <summary>
        /// Builds the qualified name from the namespace: Custom gives "Cust::", Standard gives
        /// "Std::", and every other value, including Private, gives "Priv::". For example, a
        /// Standard node named Width reads as "Std::Width", the same form GetInfoAs uses as the
        /// NodeMap key.
        /// </summary>
        public string Name
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                var name = GetInfoAsString(GevServerLib.NodeInfo.Name);
                switch (Namespace)
                {
                    default: return "Priv::" + name;
                    case Namespace.Custom: return "Cust::" + name;
                    case Namespace.Standard: return "Std::" + name;
                }
            }
        }

        public Namespace Namespace
        {
            get
            {
                return (Namespace) GetInfoAsInteger(GevServerLib.NodeInfo.Namespace);
            }
        }

        /// <summary>
        /// Splits on "::": a name with no separator counts as Custom, and a prefix is trimmed and
        /// matched case-insensitively. For example, "Std::Gain" gives Standard, "Gain" gives
        /// Custom, and "a::b::c" throws because it has three parts.
        /// </summary>
        protected static Namespace ParseNamespace(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            var parts = name.Split(new[] {"::"}, StringSplitOptions.None);
            if (parts.Length == 0 || parts.Length > 2)
                throw new ArgumentException("Invalid node name", "name");

            if (parts.Length == 1)
                return Namespace.Custom;

            switch (parts[0].Trim().ToLower())
            {
                case "cust":
                    return Namespace.Custom;

                case "std":
                    return Namespace.Standard;

                case "priv":
                    return Namespace.Private;

                default:
                    throw new ArgumentException("Unknown namespace " + parts[0], "name");
            }
        }

        /// <summary>
        /// Keeps only the text after the last "::", trimmed, so "Std:: Gain " gives "Gain"; an
        /// empty or blank last part, as in "Std::", throws. The number of parts is not checked
        /// here.
        /// </summary>
        protected static string ParseName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            name = name.Split(new[] { "::" }, StringSplitOptions.None).LastOrDefault();

            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Invalid node name", "name");

            return name.Trim();
        }

        /// <summary>
        /// Returns the name unchanged if it has no "::" prefix; otherwise throws.
        /// </summary>
        protected static string EnsureNodeNameOnly(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (name.Contains("::"))
                throw new ArgumentException("No namespace prefix allowed");

            return name;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsImplemented
        {
            get
            {
                // Every access flag below calls GetAccessMode again instead of caching the result,
                // so it reflects the subclass's current answer.
                return AccessMode != AccessMode.NotImplemented;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsAvailable
        {
            get
            {
                // Both NotImplemented and NotAvailable count as unavailable.
                return AccessMode != AccessMode.NotImplemented && AccessMode != AccessMode.NotAvailable;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsReadable
        {
            get
            {
                // Only RO and RW count as readable, so WO, NotAvailable and NotImplemented all
                // give false.
                return AccessMode == AccessMode.RO || AccessMode == AccessMode.RW;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsWritable
        {
            get
            {
                return AccessMode== AccessMode.WO || AccessMode == AccessMode.RW;
            }
        }

        public string EventID
        {
            get
            {
                long id;
                // Returns null when the native call fails or the id is negative; otherwise
                // uppercase hex, so an id of 255 reads as "FF".
                if (GevServerLib.GetNodeInfo(Handle, GevServerLib.NodeInfo.EventID, out id) < 0 || id < 0)
                    return null;
                return id.ToString("X");
            }
        }

        /// <summary>
        /// Gets whether the node is part of its parent category's <b>Features</b> property
        /// </summary>
        public bool IsFeature
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                CategoryNode root;
                // Without a category named "Root" in the map, no node counts as a feature; the
                // root itself always does.
                if (!NodeMap.TryGetValue("Root", out root))
                    return false;

                return root == this || IsFeatureIter(root);
            }
        }

        /// <summary>
        /// Depth-first search: first this category's direct children, then each child category in
        /// turn, stopping at the first match.
        /// </summary>
        private bool IsFeatureIter(IConfigurableCategoryNode parent)
        {
            if (parent.Nodes.Contains(this))
                return true;

            foreach (IConfigurableCategoryNode node in parent.Nodes.OfType<IConfigurableCategoryNode>())
            {
                if (IsFeatureIter(node))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets whether the node is deprecated or not.
        /// </summary>
        public bool IsDeprecated
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                // Only checks for disposal; it never reports a node as deprecated.
                return false;
            }
        }

        /// <summary>
        /// Used by the DebuggerDisplay attribute: only readable nodes are shown via ToString, and
        /// any exception, including NotSupportedException from a DefaultNode's access mode, gives
        /// "&lt;n/a&gt;".
        /// </summary>
        internal virtual string ToDebugString()
        {
            try
            {
                if (IsReadable)
                    return ToString();
            }
            catch { /* Ignore */ }

            return "<n/a>";
        }

        protected abstract AccessMode GetAccessMode();
        protected abstract CacheMode GetCacheMode();

        internal long GetInfoAsInteger(GevServerLib.NodeInfo info)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            // The lambda captures info so that Native.Call can supply the handle and receive the
            // out value.
            return Native.Call<long>(this, (IntPtr handle, out long value) => GevServerLib.GetNodeInfo(handle, info, out value));
        }

        internal void SetInfo(GevServerLib.NodeInfo info, long value)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            Native.Call(this, handle => GevServerLib.SetNodeInfo(handle, info, value));
        }

        internal double GetInfoAsFloat(GevServerLib.NodeInfo info)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            return Native.Call<double>(this, (IntPtr handle, out double value) => GevServerLib.GetNodeInfo(handle, info, out value));
        }

        internal void SetInfo(GevServerLib.NodeInfo info, double value)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            Native.Call(this, handle => GevServerLib.SetNodeInfo(handle, info, value));
        }

        /// <summary>
        /// Reads a node handle from the native side; a zero handle gives default(TNode), which is
        /// null for reference types.
        /// </summary>
        internal TNode GetInfoAs<TNode>(GevServerLib.NodeInfo info) where TNode : IConfigurableNode
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            if (NodeMap == null)
                throw new InvalidOperationException("Operation only allowed on added nodes");
            
            var nodeHandle = Native.Call<IntPtr>(this, (IntPtr handle, out IntPtr value) => GevServerLib.GetNodeInfo(handle, info, out value));
            if (nodeHandle == IntPtr.Zero)
                return default(TNode);

            // The temporary DefaultNode only serves to read the referenced node's qualified name
            // and is disposed right away; the instance already held by NodeMap under that name is
            // returned, so callers get the same object as the rest of the map.
            using (var node = new DefaultNode(nodeHandle))
                return (TNode)(object)NodeMap[node.Name];
        }

        /// <summary>
        /// Only Node instances can be stored, because their native handle is what gets passed; null
        /// stores a zero handle, which clears the reference.
        /// </summary>
        internal void SetInfo<TNode>(GevServerLib.NodeInfo info, TNode node) where TNode : IConfigurableNode
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            if (NodeMap == null)
                throw new InvalidOperationException("Operation only allowed on added nodes");

            var nodeHandle = IntPtr.Zero;
            if (node is Node)
            {
                var realNode = (Node) (object) node;
                nodeHandle = realNode.Handle;
            }
            else if (node != null)
                throw new ArgumentException("Only Nodes supported");

            Native.Call(this, handle => GevServerLib.SetNodeInfo(handle, info, nodeHandle));
        }

        internal string GetInfoAsString(GevServerLib.NodeInfo info)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            return Native.Call<string>(this, (IntPtr handle, out string value) => GevServerLib.GetNodeInfo(handle, info, out value));
        }

        internal void SetInfo(GevServerLib.NodeInfo info, string value)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            if (value == null)
                throw new ArgumentNullException("value");

            // Both the wide-character and the narrow native setter are handed to
            // StringUtilities.UnmanagedStringCall, which chooses between them.
            Native.Call(this, handle => StringUtilities.UnmanagedStringCall(() => GevServerLib.SetNodeInfoW(handle, info, value), () => GevServerLib.SetNodeInfo(handle, info, value)));
        }
    }
}
