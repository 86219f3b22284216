using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Base class for all node types
    /// </summary>
    [DebuggerDisplay("{Name} = {ToDebugString()}", Name = "{Name}")]
    public class Node
        : INativeHandle, INode
    {
        #region Types

        /// <summary>
        /// The numeric values are cast to int and passed unchanged to the native list functions, so
        /// renumbering a member changes which list is queried.
        /// </summary>
        internal enum NodeList
            : int
        {
            /// <summary>
            /// Gets a list of all child nodes
            /// </summary>
            ChildNode = 0,

            /// <summary>
            /// Gets a list of all child nodes which are marked as "Selected" in the XML Document of the node map
            /// </summary>
            Selected = 1,

            /// <summary>
            /// Gets a list of all "EnumEntry" nodes
            /// </summary>
            EnumEntry = 2,

            /// <summary>
            /// Gets a list of all nodes which are marked as "Selecting" in the XML Document of the node map
            /// </summary>
            Selecting = 3
        }

        /// <summary>
        /// Each value is cast to int and passed as the info selector to the native NInfoAs* calls,
        /// so the numbers must stay as they are.
        /// </summary>
        internal enum NodeInfo
            : int
        {
            /// <summary>
            /// binary name of the node except for commands.
            /// </summary>
            Name = 0,

            /// <summary>
            /// Displayed name of the node except for commands.
            /// </summary>
            DisplayName = 1,

            /// <summary>
            /// Access mode of this node.
            /// </summary>
            AccessMode = 2,

            /// <summary>
            /// Maximum of an integer or float node.
            /// </summary>
            Max = 3,

            /// <summary>
            /// Minimum of an integer or float node.
            /// </summary>
            Min = 4,

            /// <summary>
            /// Increment of an integer or float node.
            /// </summary>
            Increment = 5,

            /// <summary>
            /// Gets the number of EnumEntry nodes of an enumeration.
            /// </summary>
            NumEnumEntries = 6,

            /// <summary>
            /// Is a string node streamable.
            /// </summary>
            Streamable = 7,

            /// <summary>
            /// Caching mode of this node.
            /// The default value for cachable nodes is CacheMode::WriteThrough.
            /// Some nodes for example bootstrap nodes are not cachable these 
            /// nodes will return CacheMode::NoCache for the cache mode.
            /// </summary>
            CachingMode = 8,

            /// <summary>
            /// Tooltip of the node or <c>null</c>.
            /// </summary>
            ToolTip = 9,

            /// <summary>
            /// Description of the node or <c>null</c>.
            /// </summary>
            Description = 10,

            /// <summary>
            /// Node visibility.
            ///
            /// <remarks>
            /// If node visibility is set to Invisible, IsAccessible, IsVisible, and DisplayNotAvailable
            /// functions will return false for given node.
            /// </remarks>
            /// </summary>
            Visibility = 11,

            /// <summary>
            /// Gets polling time of the node. The NodMap class guarantees that updates of 
            /// nodes are at least done after this time interval. Node updates can happen 
            /// faster, if node map or the controlled device is polled by another thread.
            /// </summary>
            PollingTime = 12,

            /// <summary>
            /// Gets the event ID, if the node implements an event.
            /// </summary>
            EventID = 13,

            /// <summary>
            /// Gets the address of the register the Node should map to.
            /// </summary>
            RegisterAddress = 14,

            /// <summary>
            /// Gets the length of the register the Node should map to. If an
            /// unmapped Node does not support register mapping the returned
            /// length value is equal to 0.
            /// </summary>
            RegisterLength = 15,

            /// <summary>
            /// Gets the representation type of a numeric node.
            /// </summary>
            Representation = 16,

            /// <summary>
            /// Gets the unit string of the node or <c>null</c>.
            /// </summary>
            Unit = 17,

            /// <summary>
            /// Gets the alternative name of the node or <c>null</c>.
            /// </summary>
            AliasName = 18,

            /// <summary>
            /// Gets the deprecation state of the node.
            /// </summary>
            Deprecated = 19,

            /// <summary>
            /// Gets the featurelevel of the node.
            /// </summary>
            Feature = 20
        }

        /// <summary>
        /// FromHandle casts the native type code directly to this enum: Invalid is -1, Unknown is
        /// 0, and the rest count up from Boolean = 1 to Node = 10.
        /// </summary>
        internal enum NodeType
            : int
        {
            Invalid = -1,
            Unknown = 0,
            Boolean,
            Category,
            Command,
            Enumeration,
            EnumEntry,
            Float,
            Integer,
            String,
            Port,
            Node
        }

        #endregion

        #region Private Members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// A weak reference, so a node does not keep its node map alive; NodeMap returns null once
        /// the map has been collected.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WeakReference _nodeMap;

        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable as long as this
        /// node does; a delegate created inline at registration could be collected while native
        /// code still calls it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeCallback _updatedCallback;

        /// <summary>
        /// Zero means no native update callback is registered yet; it is set once by the first
        /// Updated subscriber and used by Dispose to deregister.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected IntPtr UpdatedCallbackID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler _updated;

        /// <summary>
        /// Guards the one-time native registration together with changes to the _updated handler
        /// list.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _updatedLock = new object();

        /// <summary>
        /// Set while RaiseNativeCallException reads Name for its message on this thread.
        /// </summary>
        [ThreadStatic]
        private static bool _readingNameForException;

        #endregion

        #region Construction

        /// <summary>
        /// The handle is wrapped here and disposed together with this node.
        /// </summary>
        internal Node(NodeMap parent, IntPtr handle)
        {
            _handle = new SafeCvbObjectHandle(handle);
            _nodeMap = new WeakReference(parent);
            _updatedCallback = OnUpdated;
        }

        /// <summary>
        /// A node counts as a register node only if the RegisterLength query succeeds and returns a
        /// length above 0; a failed query or a length of 0 means it is not one.
        /// </summary>
        private static bool IsRegisterNode(IntPtr handle)
        {
            long value;
            int result = GenApiLib.NInfoAsInteger(handle, (int)NodeInfo.RegisterLength, out value);
            return result >= 0 && value > 0;
        }

        /// <summary>
        /// A failed lookup returns false with the native result and a null node; exceptions from
        /// FromHandle for an unreadable or unsupported type still propagate.
        /// </summary>
        internal static bool TryFromName(NodeMap parent, string name, 
                                         out Node node, out int nativeResult)
        {
            var nodeHandle = IntPtr.Zero;
            var result =
                StringUtilities.UnmanagedStringCall(
                    () => GenApiLib.NMGetNodeW(parent.Handle, name, out nodeHandle),
                    () => GenApiLib.NMGetNode(parent.Handle, name, out nodeHandle)
                );
            if (result < 0)
            {
                node = null;
                nativeResult = result;
                return false;
            }
            node = FromHandle(parent, name, nodeHandle);
            nativeResult = result;
            return true;
        }

        internal static Node FromName(NodeMap parent, string name)
        {
            Node node;
            int result;
            if (TryFromName(parent, name, out node, out result))
                return node;
            throw CvbException.FromCvbResult(result, SystemInfo.GetLastErrorMessage());
        }

        /// <summary>
        /// On every throwing path the handle is released before the exception, because no node
        /// exists yet to own it; on success ownership passes to the created node.
        /// </summary>
        private static Node FromHandle(NodeMap parent, string name, IntPtr nodeHandle)
        {
            int nodeType;
            var result = GenApiLib.NType(nodeHandle, out nodeType);
            if (result < 0)
            {
                ImgLib.ReleaseObject(ref nodeHandle);
                throw CvbException.FromCvbResult(result, SystemInfo.GetLastErrorMessage());
            }
            switch ((NodeType)nodeType)
            {
                // Invalid and Unknown types are rejected rather than wrapped as a plain Node.
                case NodeType.Invalid:
                case NodeType.Unknown:
                    ImgLib.ReleaseObject(ref nodeHandle);
                    throw new NotSupportedException(
                        string.Format(Messages.UnsupportedValue, name, "..."));
                case NodeType.Boolean:
                    return new BooleanNode(parent, nodeHandle);
                case NodeType.Category:
                    return new CategoryNode(parent, nodeHandle);
                case NodeType.Command:
                    return new CommandNode(parent, nodeHandle);
                case NodeType.Enumeration:
                    return new EnumerationNode(parent, nodeHandle);
                case NodeType.EnumEntry:
                    return new EnumEntryNode(parent, nodeHandle);
                case NodeType.Float:
                    // Float, Integer, String and plain nodes get their register variant when
                    // IsRegisterNode holds.
                    if (IsRegisterNode(nodeHandle))
                        return new FloatRegNode(parent, nodeHandle);
                    return new FloatNode(parent, nodeHandle);
                case NodeType.Integer:
                    if (IsRegisterNode(nodeHandle))
                        return new IntRegNode(parent, nodeHandle);
                    return new IntegerNode(parent, nodeHandle);
                case NodeType.String:
                    if (IsRegisterNode(nodeHandle))
                        return new StringRegNode(parent, nodeHandle);
                    return new StringNode(parent, nodeHandle);
                case NodeType.Port:
                    return new PortNode(parent, nodeHandle);
                // Also catches any type code above Node that this enum does not name.
                case NodeType.Node:
                default:
                    if (IsRegisterNode(nodeHandle))
                        return new RegisterNode(parent, nodeHandle);
                    return new Node(parent, nodeHandle);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        /// <remarks>
        /// Cleans up unmanaged resources
        /// </remarks>
        ~Node()
        {
            // The finalizer passes false and does not raise ObjectDisposing.
            Dispose(false);
        }

        /// <summary>
        /// Gets a value that indicates whether or not this instance has been disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _handle == null || _handle.IsClosed; }
        }

        #endregion

        #region INativeHandle Members

        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Throws if already disposed. NodeRef calls this before base disposal, because its handle
        /// belongs to another node.
        /// </summary>
        protected void Detach()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (_handle != null)
                _handle.SetHandleAsInvalid();
        }

        /// <summary>
        /// ObjectDisposing is raised while the handle is still open, so subscribers can still use
        /// Handle; their exceptions are swallowed so disposal always goes ahead.
        /// </summary>
        public void Dispose()
        {
            try
            {
                var disposing = ObjectDisposing;
                if (disposing != null)
                    disposing(this);
            }
            catch
            {
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object, freeing all managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">[in] <c>true</c> to release both managed and unmanaged resources; 
        /// <c>false</c> to release only unmanaged resources.</param>
        /// <remarks>
        /// When overridden in a derived class, disposes of the resources (other than memory) used by 
        /// the current instance of the class.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Only acts while the handle is open, so calls after the first do nothing here. The
            // update callback is deregistered before the handle is disposed because deregistration
            // needs the native node pointer.
            if (_handle != null && !_handle.IsClosed)
            {
                var nodePtr = Handle;
                var updatedHandler = UpdatedCallbackID;
                if (updatedHandler != IntPtr.Zero)
                    GenApiLib.NDeregisterUpdate(nodePtr, updatedHandler);
                _handle.Dispose();
            }
        }

        /// <summary>
        /// Releases the node.
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        #endregion

        #region Native Handle

        /// <summary>
        /// Gets the native handle of the object in the underlying native library.
        /// </summary>
        public IntPtr Handle
        {
            get { var h = _handle; return h == null? IntPtr.Zero : h.NativeHandle; }
        }

        #endregion

        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public NodeMap NodeMap
        {
            get { return (NodeMap)_nodeMap.Target; }
        }

        INodeMap INode.NodeMap
        {
            get { return NodeMap; }
        }

        public string Name
        {
            get { return GetInfoAsString(NodeInfo.Name); }
        }

        public string ToolTip
        {
            get { return GetInfoAsString(NodeInfo.ToolTip); }
        }

        public string Description
        {
            get { return GetInfoAsString(NodeInfo.Description); }
        }

        /// <summary>
        /// Get the access property of this node.
        /// </summary>
        public AccessMode AccessMode
        {
            // The native info arrives as a long and is narrowed to int before the enum cast.
            get { return (AccessMode)(int)GetInfoAsInt(NodeInfo.AccessMode); }
        }

        /// <summary>
        /// Gets a value that indicates whether the node is being implemented in current hardware revision
        /// of the device (alias AccessMode is different from NI).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsImplemented
        {
            get { return AccessMode != AccessMode.NI; }
        }

        /// <summary>
        /// Get whether a node is available in the current operating conditions (e.g. current camera mode, subset selection, etc.).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsAvailable
        {
            // Each check reads AccessMode from native code again, so two checks in a row can see
            // different modes.
            get { return AccessMode != AccessMode.NI && AccessMode != AccessMode.NA; }
        }

        /// <summary>
        /// Gets a value that indicates whether the node can be read
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsReadable
        {
            get { return AccessMode == AccessMode.RO || AccessMode == AccessMode.RW; }
        }

        /// <summary>
        /// Gets a value that indicates whether the node can be modified
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsWritable
        {
            get { return AccessMode == AccessMode.WO || AccessMode == AccessMode.RW; }
        }

        /// <summary>
        /// Get the cache property.
        /// </summary>
        public CacheMode CacheMode
        {
            get { return (CacheMode)(int)GetInfoAsInt(NodeInfo.CachingMode); }
        }

        /// <summary>
        /// Gets the ID of the event that is associated with this camera event node.
        /// </summary>
        public string EventID
        {
            get { return GetInfoAsString(NodeInfo.EventID); }
        }

        public bool IsFeature
        {
            get { return GetInfoAsBool(NodeInfo.Feature); }
        }

        public bool IsDeprecated
        {
            get { return GetInfoAsBool(NodeInfo.Deprecated); }
        }

        public Visibility Visibility
        {
            get { return (Visibility) (int) GetInfoAsInt(NodeInfo.Visibility); }
        }

        /// <summary>
        /// Gets the node object this node aliases.
        /// </summary>
        /// <remarks>
        /// <para>The result is <c>null</c> if the current node has no alias node.</para>
        /// </remarks>
        public Node AliasNode
        {
            get
            {
                // A null or empty alias name yields null; otherwise the alias is looked up by name
                // in the node map.
                var name = GetInfoAsString(NodeInfo.AliasName);
                return string.IsNullOrEmpty(name)? null : NodeMap[name];
            }
        }

        INode INode.AliasNode
        {
            get { return AliasNode; }
        }
        #endregion

        #region Events

        public event EventHandler Updated
        {
            // Null handlers are ignored. The native callback is registered only on the first
            // subscription, under the lock, and removing handlers never deregisters it; it stays
            // registered until Dispose.
            add
            {
                if (value == null)
                    return;
                lock (_updatedLock)
                {
                    if (UpdatedCallbackID == IntPtr.Zero)
                        NativeCall(() => GenApiLib.NRegisterUpdate(Handle, _updatedCallback, IntPtr.Zero, out UpdatedCallbackID));
                    _updated += value;
                }
            }
            remove
            {
                lock (_updatedLock)
                {
                    _updated -= value;
                }
            }
        }

        /// <summary>
        /// Called from native code. _updated is read once into a local, so a concurrent remove
        /// cannot null it between the check and the call. Handler exceptions are swallowed so none
        /// reach the native caller.
        /// </summary>
        private void OnUpdated(IntPtr nodePtr, IntPtr privatePtr)
        {
            var handler = _updated;
            if (handler != null)
            {
                try { handler(this, EventArgs.Empty); } catch { }
            }
        }

        #endregion

        #region Private & Internal Members

        /// <summary>
        /// The value is read only for readable nodes, and any exception gives "&lt;n/a&gt;", so the
        /// debugger display never throws.
        /// </summary>
        internal virtual string ToDebugString()
        {
            try
            {
                if (IsReadable)
                    return ToString();
            }
            catch
            {
            }
            return "<n/a>";
        }

        /// <summary>
        /// The disposed check runs before the native function is called; a negative result is
        /// turned into an exception.
        /// </summary>
        internal void NativeCall(StandardProcessingFunctionVoid fn)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            var result = fn();
            RaiseNativeCallException(result);
        }

        /// <summary>
        /// Negative results are failures; zero and positive are success. The message is prefixed
        /// with type and node name, e.g. "IntegerNode[Width]: Error" when no native message is
        /// available. Reading Name here is itself a native call.
        /// </summary>
        internal void RaiseNativeCallException(int result)
        {
            if (result < 0)
            {
                var message = SystemInfo.GetLastErrorMessage();
                if (string.IsNullOrEmpty(message))
                    message = "Error";
                if (_readingNameForException)
                    throw CvbException.FromCvbResult(result, GetType().Name + ": " + message);
                string name;
                _readingNameForException = true;
                try { name = Name; }
                catch { name = string.Empty; }
                finally { _readingNameForException = false; }
                throw CvbException.FromCvbResult(result, GetType().Name + "[" + name + "]" + ": " + message);
            }
        }

        internal TOut NativeCall<TOut>(StandardProcessingFunction1<TOut> fn)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            TOut value;
            var result = fn(out value);
            RaiseNativeCallException(result);
            return value;
        }

        internal bool GetInfoAsBool(NodeInfo command)
        {
            return NativeCall(
                (out bool value) => GenApiLib.NInfoAsBoolean(Handle, (int)command, out value)
                );
        }

        internal long GetInfoAsInt(NodeInfo command)
        {
            return NativeCall(
                (out long value) => GenApiLib.NInfoAsInteger(Handle, (int)command, out value)
            );
        }

        /// <summary>
        /// A non-negative native result counts as success; failures go through
        /// RaiseNativeCallException.
        /// </summary>
        internal string GetInfoAsString(NodeInfo command)
        {
            return StringUtilities.GetUnmanagedString(
                new StringUtilities.StringQuery<int, IntPtr>[]
                {
                    (StringBuilder s, ref IntPtr len) => GenApiLib.NInfoAsStringW(Handle, (int)command, s, ref len),
                    (StringBuilder s, ref IntPtr len) => GenApiLib.NInfoAsString(Handle, (int)command, s, ref len)
                },
                x => x >= 0,
                result => RaiseNativeCallException(result)
            );
        }

        internal int GetDependentNodeCount(NodeList type)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            int count;
            var result = GenApiLib.NListCount(Handle, (int) type, out count);
            // This one negative result code is not treated as an error; the count the native call
            // wrote is returned.
            if (result < 0 && result != ErrorCodes.WrongObject)
                throw CvbException.FromCvbResult(result, SystemInfo.GetLastErrorMessage());
            return count;
        }

        /// <summary>
        /// This is a lazy iterator: the disposed check and the count query run only on the first
        /// enumeration, not at the call. A node not of type T yields null rather than throwing.
        /// </summary>
        internal IEnumerable<T> GetDependentNodes<T>(NodeList type) where T : Node
        {
            var count = GetDependentNodeCount(type);
            for (var i = 0; i < count; ++i)
            {
                var name = StringUtilities.GetUnmanagedString(
                    new StringUtilities.StringQuery<int, IntPtr>[]
                    {
                        (StringBuilder s, ref IntPtr len) => GenApiLib.NListW(Handle, (int)type, i, s, ref len),
                        (StringBuilder s, ref IntPtr len) => GenApiLib.NList(Handle, (int)type, i, s, ref len)
                    },
                    x => x >= 0,
                    result => RaiseNativeCallException(result)
                );
                yield return NodeMap[name] as T;
            }
        }

        #endregion
    }
}
