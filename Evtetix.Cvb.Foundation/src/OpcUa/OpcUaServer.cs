/*
 * Hosts an OPC UA server through a native handle. Construction validates the port, creates the
 * native server, and only then builds the Nodes and Namespaces views, which receive this instance.
 * Start, Stop and State go through NativeCall, so they throw once the server is disposed or when
 * the native call reports a negative result. Url is read with the wide-character query first and
 * the narrow one second. Disposal notifies ObjectDisposing subscribers before the handle is
 * released.
 */
using System;
using System.Diagnostics;
using System.Text;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    [DebuggerDisplay("State = {State}")]
    public sealed class OpcUaServer : INativeHandle
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SafeCvbObjectHandle _handle;

        /// <summary>
        /// Creates a new OPC UA server that is listening for new connections on port 4840.
        /// </summary>
        public OpcUaServer()
            : this(4840)
        {
        }

        /// <summary>
        /// Creates a new OPC UA server that is listening for new connections on a specified port.
        /// </summary>
        /// <param name="port">The port number.</param>
        public OpcUaServer(int port)
        {
            // Example: 4840, the standard OPC UA port, passes, while -1 or 65536 throw before any
            // native call.
            if (port < 0 || port > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Port must be in the range of 0 to 65535");
            }

            IntPtr handle;
            handle = OpcUaLib.CreateServer((UInt16) port);
            // The native creator signals failure with a zero handle and no status code, so the
            // generic Error code is paired with the library's last error text.
            if (handle == IntPtr.Zero)
            {
                throw CvbException.FromCvbResult(ErrorCodes.Error, OpcUaLib.GetLastErrorText());
            }

            _handle = new SafeCvbObjectHandle(handle);

            // Both views take this server, so they are built only once the handle is set.
            Nodes = new ServerNodes(this);
            Namespaces = new ServerNamespaceList(this);
        }

        #region Abstract class nodes

        public IntPtr Handle
        {
            get { return _handle.NativeHandle; }
        }

        public bool IsDisposed
        {
            get { return _handle.IsClosed; }
        }

        public event NativeHandleEventDelegate ObjectDisposing;

        public void Dispose()
        {
            try
            {
                // Handler exceptions are swallowed so the handle is always released.
                if (ObjectDisposing != null)
                {
                    ObjectDisposing(this);
                }
            }
            catch
            {
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_handle != null)
                {
                    _handle.Dispose();
                }
            }
        }

        #endregion Abstract class nodes

        public ServerState State
        {
            get { return this.NativeCall<ServerState>(server_stateGet); }
        }

        public string Url
        {
            get
            {
                // The wide-character query is listed first; a negative result from the call used
                // becomes a CvbException.
                return StringUtilities.GetUnmanagedString(new StringUtilities.StringQuery<int, UIntPtr>[]
                {
                    (StringBuilder s, ref UIntPtr l) => OpcUaLib.ServerGetDisoveryURLW (Handle, s, ref l),
                    (StringBuilder s, ref UIntPtr l) => OpcUaLib.ServerGetDisoveryURL (Handle, s, ref l),
                }, x => x >= 0, x => { throw CvbException.FromCvbResult(x, OpcUaLib.GetLastErrorText()); });
            }
        }

        public ServerNamespaceList Namespaces { get; private set; }

        public ServerNodes Nodes { get; private set; }

        public void Start()
        {
            this.NativeCall(() => { return OpcUaLib.ServerStart(this.Handle); });
        }

        public void Stop()
        {
            this.NativeCall(() => { return OpcUaLib.ServerStop(this.Handle); });
        }

        /// <summary>
        /// Out-parameter adapter used by State.
        /// </summary>
        int server_stateGet(out ServerState state) { return OpcUaLib.ServerGetState(Handle, out state); }
    }
}
