/*
 * Base for OPC UA node ids that wrap a native id handle. FromHandle asks the native library for
 * the id kind and wraps the handle in the matching subclass: numeric, string, Guid, or byte string
 * as OpaqueNodeId. Subclasses supply equality, hashing and the debugger text. NamespaceIndex and
 * the expanded text come from native calls on every access. Disposal follows the same
 * notify-then-release order as NodeBase.
 */
using System;
using System.Diagnostics;
using System.Text;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    [DebuggerDisplay("{ToDebugString()}")]
    public abstract class NodeId : INativeHandle, IEquatable<NodeId>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SafeCvbObjectHandle _handle;
        internal abstract string ToDebugString();
        public abstract bool Equals(NodeId other); 

        protected NodeId(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                // A zero handle is reported as a failed allocation.
                throw new OutOfMemoryException();
            }

            _handle = new SafeCvbObjectHandle(handle);
        }

        public static NodeId FromHandle(IntPtr handle)
        {
            NodeIdType type;
            var result = OpcUaLib.OpcIdType(handle, out type);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, OpcUaLib.GetLastErrorText());
            }

            // An unrecognised kind throws InvalidOperationException without creating a wrapper.
            switch (type)
            {
                case NodeIdType.Numeric: return new NumericNodeId(handle);
                case NodeIdType.String: return new StringNodeId(handle);
                case NodeIdType.Guid: return new GuidNodeId(handle);
                case NodeIdType.ByteString: return new OpaqueNodeId(handle);
                default: throw new InvalidOperationException("Unknown type ID");
            }
        }

        public static NodeId FromHandle(IntPtr handle, ShareObject doShare)
        {
            var nodeId = FromHandle(handle);
            // ImgLib.ShareObject is called only for ShareObject.Yes, and only after the kind
            // lookup succeeded, so a failed FromHandle shares nothing.
            if (doShare == ShareObject.Yes)
            {
                ImgLib.ShareObject(handle);
            }
            return nodeId;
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
                if (_handle != null)
                {
                    _handle.Dispose();
                }
            }
        }

        public int NamespaceIndex
        {
            get
            {
                // The native value is a ushort, so the result always lies within 0..65535.
                return this.NativeCall<ushort>(handle_opcNamespaceIndexGet);
            }
        }

        public override string ToString()
        {
            // Works in two passes. The first call, with a null buffer, reports the needed length;
            // the second call fills a StringBuilder allocated with that capacity.
            UIntPtr length = this.NativeCall<UIntPtr>(handle_opcIdExpandedText);
            var buffer = new StringBuilder((int)length.ToUInt32());
            this.NativeCall(() => { return OpcUaLib.GetIdExpandedText(this.Handle, buffer, ref length); });
            return buffer.ToString();
        }

        public override bool Equals(object other)
        {
            // Objects that are not a NodeId arrive as null in Equals(NodeId).
            return Equals(other as NodeId);
        }
        public override int GetHashCode()
        {
            // Reference-based hash. NumericNodeId, GuidNodeId and OpaqueNodeId override it with
            // hashes built from the namespace index and identifier.
            return base.GetHashCode();
        }

        #endregion Abstract class nodes

        #region Native

        int handle_opcNamespaceIndexGet(out ushort index) { return OpcUaLib.GetNamespaceIndex(this.Handle, out index); }

        /// <summary>
        /// Length-only query: IntPtr.Zero is passed as the buffer.
        /// </summary>
        int handle_opcIdExpandedText(out UIntPtr l) { return OpcUaLib.GetIdExpandedText(this.Handle, IntPtr.Zero, out l); }

        #endregion Native
    }
}
