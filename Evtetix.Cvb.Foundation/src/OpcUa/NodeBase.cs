/*
 * Base for OPC UA node wrappers that own one native handle. Integer and float attribute access
 * goes through NativeCall, so each call checks disposal and converts negative native results into
 * CvbException. String attributes try the wide-character native function first and the narrow one
 * second. The node id is fetched lazily and cached until it is disposed. Dispose notifies
 * ObjectDisposing subscribers, then releases the cached id together with the node handle.
 */
using System;
using System.Diagnostics;
using System.Text;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    [DebuggerDisplay("{BrowseName}")]
    public abstract class NodeBase : INativeHandle, INode
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SafeCvbObjectHandle _handle;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeId _nodeId;

        /// <summary>
        /// Guards the lazily cached node id; subclasses can lock on it too.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected object LockAnchor = new object();

        protected NodeBase(IntPtr handle)
        {
            // A zero handle is treated as a failed native allocation and reported as
            // OutOfMemoryException.
            if (handle == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }

            _handle = new SafeCvbObjectHandle(handle);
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
                // Handlers run before any handle is released, so they can still read Handle.
                // Exceptions they throw are swallowed so that disposal always proceeds.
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

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The cached NodeId is released with the node, so an id obtained earlier from the
                // NodeId property becomes disposed here.
                if (_nodeId != null)
                {
                    _nodeId.Dispose();
                }

                if (_handle != null)
                {
                    _handle.Dispose();
                }
            }
        }

        public NodeId NodeId
        {
            get
            {
                lock (LockAnchor)
                {
                    // A fresh id is fetched when none is cached or the cached one was disposed, so
                    // a disposed id is replaced on the next read.
                    if (_nodeId == null || _nodeId.IsDisposed)
                    {
                        IntPtr sharedHandle = this.NativeCall<IntPtr>(f_opcId);
                        _nodeId = NodeId.FromHandle(sharedHandle);
                    }
                }
                return _nodeId;
            }
        }

        public string BrowseName
        {
            get { return GetAttributeAsString(AttributeId.BrowseName); }
        }

        public string DisplayName
        {
            get { return GetAttributeAsString(AttributeId.DisplayName); }
        }

        public string Description
        {
            get { return GetAttributeAsString(AttributeId.Description); }
        }

        internal long GetAttributeAsInteger(AttributeId id)
        {
            // The lambda captures id and reads a 64-bit integer attribute; NativeCall supplies the
            // disposal check and error conversion.
            return this.NativeCall<long>((out long value) => { return OpcUaLib.NGetAttribute(this.Handle, id, out value); });
        }

        internal void SetAttributeAsInteger(AttributeId id, long value)
        {
            this.NativeCall(() => { return OpcUaLib.NSetAttribute(Handle, id, value); });
        }

        internal double GetAttributeAsFloat(AttributeId id)
        {
            return this.NativeCall<double>((out double value) => { return OpcUaLib.NGetAttribute(this.Handle, id, out value); });
        }

        internal void SetAttributeAsFloat(AttributeId id, double value)
        {
            this.NativeCall(() => { return OpcUaLib.NSetAttribute(Handle, id, value); });
        }

        internal string GetAttributeAsString(AttributeId id)
        {
            // This path uses StringUtilities rather than NativeCall, so disposal is checked
            // explicitly here.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // The wide-character query is listed first and the narrow one second; x >= 0 marks
            // success, and a negative code becomes a CvbException.
            return StringUtilities.GetUnmanagedString(new StringUtilities.StringQuery<int, UIntPtr>[]
            {
                (StringBuilder s, ref UIntPtr l) => OpcUaLib.NGetAttributeAsStringW (Handle, id, s, ref l),
                (StringBuilder s, ref UIntPtr l) => OpcUaLib.NGetAttributeAsString (Handle, id, s, ref l),
            }, x => x >= 0, x => { throw CvbException.FromCvbResult(x, OpcUaLib.GetLastErrorText()); });
        }

        internal void SetAttributeAsString(AttributeId id, string value)
        {
            // Null is rejected before any native call; the wide and narrow setters are tried in
            // the same order as for reading.
            if (value == null) { throw new ArgumentNullException("value"); }
            this.NativeCall(() => { return StringUtilities.UnmanagedStringCall<int>(new Func<int>[]
            {
                () => OpcUaLib.NSetAttributeAsStringW(this.Handle, id, value),
                () => OpcUaLib.NSetAttributeAsString(this.Handle, id, value),
            }); });
        }

        /// <summary>
        /// Works on a raw handle without a wrapper object and throws on a negative result.
        /// </summary>
        protected internal static NodeClass NodeClassFromHandle(IntPtr handle)
        {
            NodeClass class_;
            int result = OpcUaLib.NClass(handle, out class_);
            if (result < 0) { throw CvbException.FromCvbResult(result, OpcUaLib.GetLastErrorText()); }
            return class_;
        }

        #endregion Abstract class nodes

        #region Native

        /// <summary>
        /// Out-parameter adapter used by the NodeId getter.
        /// </summary>
        int f_opcId(out IntPtr handle) { return OpcUaLib.NGetNodeId(this.Handle, out handle); }

        #endregion Native
    }
}
