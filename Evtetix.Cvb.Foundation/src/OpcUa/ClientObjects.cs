/*
 * Wraps a native OPC UA client library. OpcUaClient creates a native client handle, connects it to
 * a URL and exposes a ClientNodes cache. The cache turns node ids into typed wrappers, and
 * ClientNodeBase.FromHandle chooses the wrapper class from the node's class. Browsing passes
 * BrowseFilter's packed struct by reference to the native browse call and resolves each returned
 * id through that same cache. Method nodes read their parameter types once, at construction, and
 * convert arguments by data type when executed. On disposal the client releases its cached nodes
 * first and then its own handle.
 */
namespace Evtetix.Cvb.Foundation.OpcUa
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    using Evtetix.Cvb.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Evtetix.Cvb.Foundation.PInvoke;
    using Evtetix.Cvb.Runtime.InteropServices;
    using static Evtetix.Cvb.Runtime.InteropServices.Processing;

    #endregion


    /// <summary>
    /// Describes which references a browse follows. All properties read and write the fields of one
    /// native-layout struct, and ClientNodeBase.Browse hands that struct to the native library as
    /// it stands.
    /// </summary>
    public sealed class BrowseFilter
    {
        /// <summary>
        /// A field rather than a property, so Browse can pass it by ref to OpcUaLib.NBrowse; the
        /// property setters change this struct in place.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Data NativeData;

        /// <summary>
        /// The bool include-subtypes flag is stored as the IncludeSubType enum that the native
        /// struct expects.
        /// </summary>
        private BrowseFilter(BrowseDirection browseDirection, ReferenceType referenceType, int maxReferences, bool includeSubTypes,
                             NodeClass nodeClasses)
        {
            NativeData.BrowseDirection = browseDirection;
            NativeData.ReferenceType = referenceType;
            NativeData.MaxReferences = maxReferences;
            NativeData.IncludeSubTypes = includeSubTypes ? IncludeSubType.Yes : IncludeSubType.No;
            NativeData.NodeClasses = nodeClasses;
        }

        /// <summary>
        /// Forward direction, subtypes included, no node-class restriction, and a reference limit
        /// taken from Data.Default (10000).
        /// </summary>
        public static BrowseFilter Create(ReferenceType referenceType)
        {
            return new BrowseFilter(BrowseDirection.Forward, referenceType, Data.Default.MaxReferences, true,
                                    NodeClass.Unspecified);
        }

        public static BrowseFilter Create(BrowseDirection browseDirection, ReferenceType referenceType, int maxReferences,
                                          bool includeSubTypes, NodeClass nodeClasses)
        {
            return new BrowseFilter(browseDirection, referenceType, maxReferences, includeSubTypes, nodeClasses);
        }

        /// <summary>
        /// Builds a new instance on every read, so changing the returned filter never affects later
        /// callers; its values match Data.Default.
        /// </summary>
        public static BrowseFilter Default
        {
            get { return Create(ReferenceType.Hierarchical); }
        }

        public bool IncludeSubTypes
        {
            // Any stored value other than IncludeSubType.Yes reads as false.
            get { return NativeData.IncludeSubTypes == IncludeSubType.Yes; }
            set { NativeData.IncludeSubTypes = value ? IncludeSubType.Yes : IncludeSubType.No; }
        }

        public NodeClass NodeClasses
        {
            get { return NativeData.NodeClasses; }
            set { NativeData.NodeClasses = value; }
        }

        public Int32 MaxReferences
        {
            get { return NativeData.MaxReferences; }
            set { NativeData.MaxReferences = value; }
        }

        public ReferenceType ReferenceType
        {
            get { return NativeData.ReferenceType; }
            set { NativeData.ReferenceType = value; }
        }

        public BrowseDirection BrowseDirection
        {
            get { return NativeData.BrowseDirection; }
            set { NativeData.BrowseDirection = value; }
        }

        /// <summary>
        /// Sequential with Pack = 1, so field order and sizes define the layout the native browse
        /// reads; reordering or retyping a field changes what the native side sees.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct Data
        {
            /// <summary>
            /// Seed values for Create(referenceType); only MaxReferences is actually read from
            /// here.
            /// </summary>
            public static readonly Data Default = new Data
                                                      {
                                                          BrowseDirection = BrowseDirection.Forward,
                                                          ReferenceType = ReferenceType.Hierarchical,
                                                          MaxReferences = 10000,
                                                          IncludeSubTypes = IncludeSubType.Yes,
                                                          NodeClasses = NodeClass.Unspecified
                                                      };
            public BrowseDirection BrowseDirection;
            public ReferenceType ReferenceType;
            public Int32 MaxReferences;
            public IncludeSubType IncludeSubTypes;
            public NodeClass NodeClasses;
        };
    }


    /// <summary>
    /// Owns one native client object for the life of the instance; State, Reconnect and node
    /// lookups all use that handle.
    /// </summary>
    [DebuggerDisplay("State = {State}")]
    public sealed class OpcUaClient : INativeHandle, IDisposable
    {
        #region Fields

        /// <summary>
        /// Owns the native client; IsDisposed reports whether this handle has been closed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SafeCvbObjectHandle _handle;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Construction either finishes connected with Nodes ready or throws: a zero handle gives
        /// OutOfMemoryException, and a negative connect result gives a CvbException carrying the
        /// library's last error text.
        /// </summary>
        public OpcUaClient(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            _handle = new SafeCvbObjectHandle(OpcUaLib.CreateClient());

            if (Handle == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }

            try
            {
                // UnmanagedStringCall is given both the wide and the narrow connect entry points;
                // any negative result counts as failure.
                Int32 clientConnectResult = StringUtilities.UnmanagedStringCall(() => OpcUaLib.ClientConnectW(Handle, url),
                                                                                () => OpcUaLib.ClientConnect(Handle, url));
                if (clientConnectResult < 0)
                {
                    throw CvbException.FromCvbResult(clientConnectResult, OpcUaLib.GetLastErrorText());
                }

                // Kept so that Reconnect and TryReconnect can connect to the same server again.
                ServerUrl = url;

                // Created only after the connect succeeded.
                Nodes = new ClientNodes(this);
            }
            catch (Exception)
            {
                // Any failure inside the try, including a failed connect, closes the native client
                // before the exception reaches the caller.
                _handle.Dispose();
                throw;
            }
        }

        #endregion

        public IntPtr Handle
        {
            get { return _handle.NativeHandle; }
        }

        public Boolean IsDisposed
        {
            get { return _handle.IsClosed; }
        }

        /// <summary>
        /// Informs the object model that this instance is about to be released.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate",
                         Justification = "Dispose(Boolean) already called trough the finalizer.")]
        public void Dispose()
        {
            try
            {
                // Subscribers run while the handle is still open; their exceptions are swallowed
                // so disposal always continues.
                ObjectDisposing?.Invoke(this);
            }
            // ReSharper disable EmptyGeneralCatchClause
            catch
            {
            }
            // ReSharper restore EmptyGeneralCatchClause
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nodes is disposed before the handle so cached node wrappers are released while their
        /// client still exists. With disposing false nothing is done.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Nodes.Dispose();
                _handle.Dispose();
            }
        }

        public event NativeHandleEventDelegate ObjectDisposing;

        #region Properties

        public String ServerUrl { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Refuses unless State is Faulted, then reconnects to ServerUrl with the connect result
        /// passed through NativeCall.
        /// </summary>
        public void Reconnect()
        {
            if (State != ClientState.Faulted)
            {
                throw new InvalidOperationException("Reconnect only possible on Faulted state");
            }
            this.NativeCall(() => StringUtilities.UnmanagedStringCall(() => OpcUaLib.ClientConnectW(Handle, ServerUrl),
                                                                       () => OpcUaLib.ClientConnect(Handle, ServerUrl)));
        }

        /// <summary>
        /// Unlike Reconnect it doesn't check State and doesn't throw on a failed connect: a result
        /// of 0 or more returns true, a negative one returns false.
        /// </summary>
        public Boolean TryReconnect()
        {
            Int32 clientConnectResult = StringUtilities.UnmanagedStringCall(() => OpcUaLib.ClientConnectW(Handle, ServerUrl),
                () => OpcUaLib.ClientConnect(Handle, ServerUrl));
            return 0 <= clientConnectResult;
        }

        #endregion

        public ClientState State
        {
            // Asks the native client on every read; nothing is cached.
            get { return this.NativeCall<ClientState>((out ClientState state) => OpcUaLib.ClientGetState(Handle, out state)); }
        }

        public ClientNodes Nodes { get; private set; }
    }


    /// <summary>
    /// Variable node whose Value is read and written as a double through the Value attribute on
    /// each access.
    /// </summary>
    public class ClientFloatNode : ClientVariableNodeBase, IFloatNode
    {
        internal ClientFloatNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }

        public Double Value
        {
            get { return GetAttributeAsFloat(AttributeId.Value); }
            set { SetAttributeAsFloat(AttributeId.Value, value); }
        }

        public override String ToString()
        {
            // Reads the value from the server each time and formats it with Double.ToString, which
            // uses the current culture.
            return Value.ToString();
        }
    }


    /// <summary>
    /// Variable node whose Value is read and written as a 64-bit integer through the Value
    /// attribute.
    /// </summary>
    public class ClientIntegerNode : ClientVariableNodeBase, IIntegerNode
    {
        internal ClientIntegerNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }
        public Int64 Value
        {
            get { return GetAttributeAsInteger(AttributeId.Value); }
            set { SetAttributeAsInteger(AttributeId.Value, value); }
        }

        public override String ToString()
        {
            return Value.ToString();
        }
    }


    /// <summary>
    /// Method node that can be called with converted arguments. Parameter lists are fixed once the
    /// constructor has run.
    /// </summary>
    public class ClientMethodNode : ClientNodeBase, IClientMethodNode
    {
        internal ClientMethodNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
            // Both lists are read from the native node once; later changes on the server aren't
            // reflected.
            InputParameters = FillParameters(ParameterType.Input);
            OutputParameters = FillParameters(ParameterType.Output);
        }

        /// <summary>
        /// Reads the parameter count, converts it from UIntPtr to UInt32, then asks for each
        /// index's data type. For example, a count of 2 gives a read-only collection of two
        /// MethodParameter entries, indexes 0 and 1, with only DataType set.
        /// </summary>
        private ICollection<IMethodParameter> FillParameters(ParameterType type)
        {
            UInt32 cnt = this.NativeCall<UIntPtr>((out UIntPtr c) => OpcUaLib.NGetMethodParameterCount(Handle, type, out c))
                             .ToUInt32();
            IMethodParameter[] args = new IMethodParameter[cnt];
            for (UInt32 i = 0; i < cnt; ++i)
            {
                DataType p = this.NativeCall<DataType>((out DataType dt) => OpcUaLib.NGetMethodParameterType(Handle, type, (UIntPtr)i, out dt));
                args[i] = new MethodParameter
                              {
                                  DataType = p
                              };
            }
            return new ReadOnlyCollection<IMethodParameter>(args);
        }

        public ICollection<IMethodParameter> InputParameters { get; private set; }

        public ICollection<IMethodParameter> OutputParameters { get; private set; }

        /// <summary>
        /// Sets every input argument, calls the method natively, then reads all outputs. With
        /// params, Execute() passes an empty array, so args is null only when null is passed
        /// explicitly, and that is accepted only if there are no input parameters.
        /// </summary>
        public Object[] Execute(params Object[] args)
        {
            if (args == null && InputParameters.Count != 0)
            {
                throw new ArgumentNullException("args");
            }
            // A null args becomes an empty array, so the count check below passes when there are
            // no inputs.
            SetInputArguments(args ?? new Object[0] /*empty*/);
            this.NativeCall(() => OpcUaLib.NCallMethod(Handle));
            return GetOutputArguments();
        }

        private void SetInputArguments(Object[] args)
        {
            // For example, two input parameters and three arguments throw here, before any
            // argument reaches the native side.
            if (args.Length != InputParameters.Count)
            {
                throw new ArgumentException("Number of arguments is unequal to the number of input parameters", "args");
            }
            // Pairs each parameter with its position. Native indexes follow the collection's
            // order, which is the order FillParameters stored them in.
            foreach (var x in InputParameters.Select((a, i) => new { Index = i, DataType = a.DataType }))
            {
                SetInputArgument(x.Index, args[x.Index], x.DataType);
            }
        }

        /// <summary>
        /// Every integer type, Boolean included, is sent as Int64 through Convert.ToInt64, so true
        /// goes as 1 and a UInt64 above Int64.MaxValue throws OverflowException. Float and Double
        /// go as double, String and ByteString go through Convert.ToString, and any other type
        /// throws NotSupportedException.
        /// </summary>
        private void SetInputArgument(Int32 index, Object value, DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Boolean:
                case DataType.SByte:
                case DataType.Byte:
                case DataType.Int16:
                case DataType.UInt16:
                case DataType.Int32:
                case DataType.UInt32:
                case DataType.Int64:
                case DataType.UInt64:
                    this.NativeCall(() => OpcUaLib.NSetMethodArgument(Handle, ParameterType.Input, (UIntPtr)index, Convert.ToInt64(value)));
                    break;
                case DataType.Float:
                case DataType.Double:
                    this.NativeCall(() => OpcUaLib.NSetMethodArgument(Handle, ParameterType.Input, (UIntPtr)index, Convert.ToDouble(value)));
                    break;
                case DataType.String:
                case DataType.ByteString:
                    // Both the wide and the narrow setter are supplied; UnmanagedStringCall
                    // chooses between them.
                    this.NativeCall(() => StringUtilities.UnmanagedStringCall(() => OpcUaLib.NSetMethodArgumentAsStringW(Handle, ParameterType.Input, (UIntPtr)index, Convert.ToString(value)),
                                                                               () => OpcUaLib.NSetMethodArgumentAsString(Handle, ParameterType.Input, (UIntPtr)index, Convert.ToString(value))));
                    break;
                default:
                    throw new NotSupportedException(String.Format("DataType {0} not supported", dataType));
            }
        }

        private Object[] GetOutputArguments()
        {
            // Returns one object per output parameter, in parameter order.
            return OutputParameters.Select((a, i) => new { Index = i, DataType = a.DataType })
                                   .Select(arg => GetOutputArgument(arg.Index, arg.DataType)).ToArray();
        }

        /// <summary>
        /// Integer types come back boxed as Int64 and floating types as Double, whatever their
        /// declared width. Strings are read through GetUnmanagedString. Unlisted data types return
        /// null instead of throwing, which differs from the input side.
        /// </summary>
        private object GetOutputArgument(Int32 index, DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Boolean:
                case DataType.SByte:
                case DataType.Byte:
                case DataType.Int16:
                case DataType.UInt16:
                case DataType.Int32:
                case DataType.UInt32:
                case DataType.Int64:
                case DataType.UInt64:
                    return this.NativeCall<Int64>((out Int64 value) => OpcUaLib.NGetMethodArgument(Handle, ParameterType.Output, (UIntPtr)index, out value));
                case DataType.Float:
                case DataType.Double:
                    return this.NativeCall<Double>((out Double value) => OpcUaLib.NGetMethodArgument(Handle, ParameterType.Output, (UIntPtr)index, out value));
                case DataType.String:
                case DataType.ByteString:
                    // This string branch uses Handle directly rather than through NativeCall, so
                    // it checks for disposal itself first.
                    if (IsDisposed)
                    {
                        throw new ObjectDisposedException(GetType().Name);
                    }

                    // The wide query is listed before the narrow one. A result of 0 or more is
                    // success; anything negative throws a CvbException with the library's last
                    // error text.
                    return StringUtilities.GetUnmanagedString(new StringUtilities.StringQuery<int, UIntPtr>[] {(StringBuilder s, ref UIntPtr l) => OpcUaLib.NGetMethodArgumentAsStringW(Handle, ParameterType.Output, (UIntPtr)index, s, ref l),
                                                               (StringBuilder s, ref UIntPtr l) => OpcUaLib.NGetMethodArgumentAsString(Handle, ParameterType.Output, (UIntPtr)index, s, ref l)},
                                                               x => x >= 0,
                                                               x =>
                                                                   {
                                                                       throw CvbException.FromCvbResult(x, OpcUaLib.GetLastErrorText());
                                                                   });
            }
            return null;
        }
    }


    /// <summary>
    /// Shared base for client-side nodes: ties each node to its OpcUaClient and provides browsing
    /// that resolves children through that client's node cache.
    /// </summary>
    public abstract class ClientNodeBase : NodeBase, IClientNode
    {
        #region Constructors and Destructors

        protected ClientNodeBase(IntPtr handle, OpcUaClient parent)
            : base(handle)
        {
            // A node can't exist without its client, because Browse resolves children through
            // Client.Nodes.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            Client = parent;
        }

        #endregion

        /// <summary>
        /// Chooses the wrapper class from the handle's node class. Variables are passed on to
        /// ClientVariableNodeBase.FromHandle for a value-typed wrapper, and any class not listed
        /// becomes a GenericClientNode.
        /// </summary>
        public static ClientNodeBase FromHandle(IntPtr handle, OpcUaClient parent)
        {
            switch (NodeClassFromHandle(handle))
            {
                case NodeClass.Object:
                    return new ClientObjectNode(handle, parent);

                case NodeClass.Variable:
                    return ClientVariableNodeBase.FromHandle(handle, parent);

                case NodeClass.Method:
                    return new ClientMethodNode(handle, parent);

                case NodeClass.ObjectType:
                    return new ClientObjectTypeNode(handle, parent);

                case NodeClass.VariableType:
                    return new ClientVariableTypeNode(handle, parent);
            }
            return new GenericClientNode(handle, parent);
        }

        /// <summary>
        /// The share call runs only after the wrapper was built, so a constructor that throws
        /// leaves the handle unshared.
        /// </summary>
        public static ClientNodeBase FromHandle(IntPtr handle, ShareObject doShare, OpcUaClient parent)
        {
            var node = FromHandle(handle, parent);
            if (doShare == ShareObject.Yes)
            {
                ImgLib.ShareObject(handle);
            }
            return node;
        }

        public OpcUaClient Client { get; private set; }

        public IEnumerable<IClientNode> BrowseChildren()
        {
            // Forward, hierarchical references including subtypes, up to 10000 results, any node
            // class.
            return Browse(BrowseFilter.Default);
        }

        /// <summary>
        /// An iterator, so the native browse only runs when enumeration starts, and a null filter
        /// fails only then. The finally block releases the browse result when enumeration ends or
        /// the enumerator is disposed early.
        /// </summary>
        public IEnumerable<IClientNode> Browse(BrowseFilter filter)
        {
            IntPtr browseResult = this.NativeCall<IntPtr>((out IntPtr handle) => OpcUaLib.NBrowse(Handle, ref filter.NativeData, out handle));
            try
            {
                var count = this.NativeCall<UIntPtr>((out UIntPtr c) => OpcUaLib.BrowseResultCount(browseResult, out c)).ToUInt32();
                for (UInt32 i = 0; i < count; ++i)
                {
                    // Each temporary NodeId is disposed once its node has been looked up; the
                    // cache keys by string, so the returned node doesn't depend on it.
                    using (NodeId nodeId = SafeGetNodeId(browseResult, i))
                    {
                        // Going through the client's cache means browsing the same id twice yields
                        // the same wrapper instance while it isn't disposed.
                        yield return Client.Nodes[nodeId];
                    }
                }
            }
            finally
            {
                ImgLib.ReleaseObject(ref browseResult);
            }
        }

        /// <summary>
        /// Turns the i-th browse result entry into a NodeId. If NodeId.FromHandle throws, the raw
        /// handle is released here; on success the NodeId owns it.
        /// </summary>
        private static NodeId SafeGetNodeId(IntPtr browseResult, UInt32 i)
        {
            OpcUaLib.BrowseResultGetNodeId(browseResult, (UIntPtr)i, out IntPtr nodeHandle);
            try
            {
                return NodeId.FromHandle(nodeHandle);
            }
            catch
            {
                ImgLib.ReleaseObject(ref nodeHandle);
                throw;
            }
        }
    }


    /// <summary>
    /// Cache of node wrappers for one client, keyed by node id text, so each id maps to at most one
    /// live wrapper.
    /// </summary>
    public sealed class ClientNodes : IDisposable
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly OpcUaClient Parent;

        /// <summary>
        /// Keyed by NodeId.ToString(), so two NodeId objects with the same text share one entry.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<String, ClientNodeBase> RequestedNodes;

        #endregion

        #region Constructors and Destructors

        internal ClientNodes(OpcUaClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            Parent = client;
            RequestedNodes = new Dictionary<String, ClientNodeBase>();
        }

        #endregion

        /// <summary>
        /// Finalizer, which is called by the garbage collector cleaning up
        /// unfinalized resources.
        /// </summary>
        ~ClientNodes()
        {
            // The finalizer path does nothing; cached nodes are only disposed through Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Calls <code>Dispose(true)</code> to inform the object model and
        /// supresses the finalizer.
        /// </summary>
        /// <see cref="Dispose(Boolean)"/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Informs the object model that it's holder is about to be released.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether <code>Dispose</code> has been called.
        ///
        /// <c>true</c>  - <code>Dispose</code>
        /// <c>false</c> - finalizer
        /// </param>
        private void Dispose(Boolean disposing)
        {
            // Each cached node not yet disposed is disposed. Errors are swallowed so one failing
            // node doesn't stop the rest. The dictionary itself isn't cleared.
            if (disposing)
            {
                foreach (ClientNodeBase child in RequestedNodes.Values)
                {
                    try
                    {
                        if (child != null && !child.IsDisposed)
                        {
                            child.Dispose();
                        }
                    }
                        // ReSharper disable EmptyGeneralCatchClause
                    catch
                    {
                    }
                    // ReSharper restore EmptyGeneralCatchClause
                }
            }
        }

        public IClientNode RootFolder
        {
            get
            {
                // The temporary root id is disposed after the lookup; the cached node stays valid
                // because the cache keys by string.
                using (NumericNodeId rootNodeId = Namespace0.FolderObjectId.Root)
                {
                    return this[rootNodeId];
                }
            }
        }

        /// <summary>
        /// This and the next three indexers each build a temporary NodeId of the matching kind,
        /// delegate to this[NodeId] and dispose the id.
        /// </summary>
        public IClientNode this[Int32 namespaceIndex, String identifier]
        {
            get
            {
                using (var nodeId = new StringNodeId(namespaceIndex, identifier))
                {
                    return this[nodeId];
                }
            }
        }

        public IClientNode this[Int32 namespaceIndex, Int64 identifier]
        {
            get
            {
                using (var nodeId = new NumericNodeId(namespaceIndex, identifier))
                {
                    return this[nodeId];
                }
            }
        }

        public IClientNode this[Int32 namespaceIndex, Guid identifier]
        {
            get
            {
                using (var nodeId = new GuidNodeId(namespaceIndex, identifier))
                {
                    return this[nodeId];
                }
            }
        }

        public IClientNode this[Int32 namespaceIndex, Byte[] identifier]
        {
            get
            {
                using (var nodeId = new OpaqueNodeId(namespaceIndex, identifier))
                {
                    return this[nodeId];
                }
            }
        }

        /// <summary>
        /// Get a node object by a given node id.
        /// If the cache contains no node for the id, a new node object is created.
        /// If the cache contains a node, the node is returned.
        /// If the cached node has been disposed, a new node object is created
        /// and replaces it in the cache.
        /// </summary>
        public IClientNode this[NodeId key]
        {
            // For example, the first request for an id fetches a native node and stores its
            // wrapper, and a second request returns the same instance. If the caller has disposed
            // that instance, the next request fetches a fresh native node and replaces the entry.
            get
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                ClientNodeBase cachedNode = null;
                String rqKey = key.ToString();
                if (RequestedNodes.ContainsKey(rqKey))
                {
                    cachedNode = RequestedNodes[rqKey];
                }
                if (cachedNode == null || cachedNode.IsDisposed)
                {
                    // The lookup goes through the client's handle, not through any node's handle.
                    IntPtr nodeHandle = Parent.NativeCall<IntPtr>((out IntPtr h) => OpcUaLib.ClientGetNode(Parent.Handle, key.Handle, out h));
                    try
                    {
                        cachedNode = ClientNodeBase.FromHandle(nodeHandle, Parent);
                    }
                    catch
                    {
                        // If wrapper construction throws, for instance a method node whose
                        // parameter query fails, the native node handle is released before
                        // rethrowing.
                        ImgLib.ReleaseObject(ref nodeHandle);
                        throw;
                    }
                    RequestedNodes[rqKey] = cachedNode;
                }
                return cachedNode;
            }
        }
    }


    /// <summary>
    /// Object node with no members beyond the base; browsing is its main use.
    /// </summary>
    public class ClientObjectNode : ClientNodeBase, IObjectNode
    {
        internal ClientObjectNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }
    }


    public class ClientObjectTypeNode : ClientNodeBase, IObjectTypeNode
    {
        internal ClientObjectTypeNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }

        public Boolean IsAbstract
        {
            // Any nonzero attribute value counts as abstract.
            get { return GetAttributeAsInteger(AttributeId.IsAbstract) != 0; }
        }
    }


    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
                     Justification = "Null checks made in base class.")]
    public class ClientStringNode : ClientVariableNodeBase, IStringNode
    {
        internal ClientStringNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }

        public String Value
        {
            get { return GetAttributeAsString(AttributeId.Value); }
            set { SetAttributeAsString(AttributeId.Value, value); }
        }

        public override String ToString()
        {
            // Returns the current server value as read on this call.
            return Value;
        }
    }
}
