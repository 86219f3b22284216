/*
 * Wraps a native OPC UA variable node on the server side and turns client reads and writes into
 * .NET events. The constructor creates two callback delegates. They are registered with the native
 * library only when the Server setter assigns a server. The returned cookie is kept so that
 * exactly that registration can be removed when the server changes or the node is disposed.
 * FromHandle picks the concrete wrapper class from the node's native data type.
 */
using System;
using System.Diagnostics;
using Evtetix.Cvb.Foundation.PInvoke;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Base class for server side variables (or properties).
    /// </summary>
    public abstract class ServerVariableNodeBase :
        ServerNodeBase,
        IServerVariableNode
    {
        /// <summary>
        /// Token returned by NRegisterVariableCallback; it is passed back to
        /// NDeregisterVariableCallback to remove that same registration.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IntPtr m_callbackCookie;

        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable as long as this
        /// node lives and cannot be garbage-collected while the library may still invoke it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly OpcUaLib.NodeCallback m_read;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly OpcUaLib.NodeCallback m_written;

        /// <summary>
        /// Constructor that creates a new node.
        /// </summary>
        /// <param name="handle">UA_Node handle</param>
        /// <param name="parent">Server that owns this node</param>
        protected ServerVariableNodeBase(IntPtr handle, OpcUaServer parent)
            : base(handle, parent)
        {
            m_read = OnNodeRead;
            m_written = OnNodeWritten;
        }

        /// <summary>
        /// Example: a UInt32 node becomes a ServerIntegerNode and a Double node a ServerFloatNode,
        /// while text-like and identifier types all share ServerStringNode; any other type throws
        /// UnsupportedDatatype.
        /// </summary>
        internal static ServerVariableNodeBase FromHandle(IntPtr handle, OpcUaServer parent)
        {
            switch (DataTypeFromHandle(handle))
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
                    return new ServerIntegerNode(handle, parent);
                case DataType.Float:
                case DataType.Double:
                    return new ServerFloatNode(handle, parent);
                case DataType.String:
                case DataType.ByteString:
                    return new ServerStringNode(handle, parent);
                case DataType.DateTime:
                case DataType.Guid:
                case DataType.XMLElement:
                case DataType.NodeId:
                    return new ServerStringNode(handle, parent);
                default:
                    throw CvbException.FromCvbResult(ErrorCodes.UnsupportedDatatype);
            }
        }

        static DataType DataTypeFromHandle(IntPtr handle)
        {
            return ClientVariableNodeBase.DataTypeFromHandle(handle);
        }

        /// <summary>
        /// Release the resources held by this node.
        /// </summary>
        /// <param name="disposing"><c>true</c> if called by <see cref="IDisposable.Dispose()"/></param>
        protected override void Dispose(bool disposing)
        {
            // Callbacks exist only while a server is attached, so deregistration is attempted only
            // in that case.
            if (Server != null)
            {
                OpcUaLib.NDeregisterVariableCallback(Handle, m_callbackCookie);
            }

            base.Dispose(disposing);
        }


        /// <inheritdoc />
        public override OpcUaServer Server
        {
            get
            {
                return base.Server;
            }

            internal set
            {
                // The old registration must be removed before switching servers, or the node would
                // keep two live registrations with only the newer cookie stored.
                if (Server != null)
                {
                    OpcUaLib.NDeregisterVariableCallback(Handle, m_callbackCookie);
                }

                base.Server = value;

                // Assigning null detaches the node without registering again.
                if (value != null)
                {
                    RegisterCallbacks();
                }
            }
        }

        void RegisterCallbacks()
        {
            // A zero private pointer is passed because each delegate already captures this
            // instance.
            var ret = OpcUaLib.NRegisterVariableCallback(Handle, m_read, m_written, IntPtr.Zero, out m_callbackCookie);
            // Negative results signal failure; the native error text is attached to the exception.
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, OpcUaLib.GetLastErrorText());
            }
        }

        /// <summary>
        /// Event that is raised when there is a Read access from a client.
        /// </summary>
        public event EventHandler Read;

        void OnNodeRead(IntPtr variableNode, IntPtr pPrivate)
        {
            // Handler exceptions are swallowed so they never unwind into the native caller.
            try
            {
                Read?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Event that is raised when there is a Write access from a client.
        /// </summary>
        public event EventHandler Written;

        void OnNodeWritten(IntPtr variableNode, IntPtr pPrivate)
        {
            try
            {
                Written?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
            }
        }
    }
}
