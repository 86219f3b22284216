using System;
using System.Diagnostics;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Nodes with a certain value type/representation are kinds of <see cref="ValueNode"/>s.
    /// <para>Registry and callbacks are supported by all kinds of ValueNode. Examples for
    /// ValueNodes are value, integer, float, enumeration, string, boolean, command nodes.</para>
    /// <para>Category and EnumEntry nodes are no kind of ValueNode!</para>
    /// </summary>
    /// <seealso cref="BooleanNode"/>
    /// <seealso cref="CommandNode"/>
    /// <seealso cref="FloatBaseNode"/>
    /// <seealso cref="IntegerBaseNode"/>
    /// <seealso cref="StringNode"/>
    /// <seealso cref="EnumerationNode"/>
    public abstract class ValueNode : Node, IConfigurableValueNode
    {
        /// <summary>
        /// Gets the polling time in milliseconds.
        /// </summary>
        protected abstract TimeSpan GetPollingTime();

        /// <summary>
        /// The delegates are kept in fields so that they stay alive while native code holds them;
        /// without this the collector could reclaim them and the native callback would fail.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly GevServerLib.NodeCallback ReadCallback;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly GevServerLib.NodeCallback WrittenCallback;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IntPtr _readCallbackID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IntPtr _writtenCallbackID;

        /// <summary>
        /// Initializing constructor of GevServerLib.Node objects
        /// </summary>
        /// <param name="handle">Valid unmanaged handle</param>
        protected ValueNode(IntPtr handle) : base(handle)
        {
            this.ReadCallback = this.ReadFunction;
            this.WrittenCallback = this.WrittenFunction;
            // Category and EnumEntry nodes receive no event registration, so their callback IDs
            // remain IntPtr.Zero.
            switch (GetNodeType(handle))
            {
                case GevServerLib.NodeType.Category:
                case GevServerLib.NodeType.EnumEntry:
                    break;
                default:
                    this._readCallbackID = this.RegisterNodeEvent(GevServerLib.NodeEventID.Read, this.ReadCallback);
                    this._writtenCallbackID = this.RegisterNodeEvent(GevServerLib.NodeEventID.Write, this.WrittenCallback);
                    break;
            }
        }

        private IntPtr RegisterNodeEvent(GevServerLib.NodeEventID eventID, GevServerLib.NodeCallback callback)
        {
            return Native.Call(this, (IntPtr hNode, out IntPtr callbackID) => GevServerLib.RegisterNodeEvent(hNode, eventID, callback, IntPtr.Zero, out callbackID));
        }

        /// <remarks>Generated wrapper for GevServerLib function UnregisterNodeEvent</remarks>
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">True to release managed and unmanaged resources, false to release only unmanaged.</param>
        protected override void Dispose(bool disposing)
        {
            // Unregistering happens only on explicit disposal and before the base releases the
            // handle that the calls depend on.
            if (disposing && !IsDisposed)
            {
                GevServerLib.UnregisterNodeEvent(Handle, GevServerLib.NodeEventID.Read, this._readCallbackID);
                GevServerLib.UnregisterNodeEvent(Handle, GevServerLib.NodeEventID.Write, this._writtenCallbackID);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets whether the node value should be streamed.
        /// </summary>
        public virtual bool IsStreamable
        {
            get
            {
                // Any non-zero native value counts as streamable; the setter writes only 1 or 0.
                return GetInfoAsInteger(GevServerLib.NodeInfo.Streamable) != 0;
            }

            set
            {
                SetInfo(GevServerLib.NodeInfo.Streamable, value ? 1L : 0L);
            }
        }

        /// <summary>
        /// Gets the polling interval. Returns 0 if polling is not appropriate.
        /// </summary>
        public TimeSpan PollingTime
        {
            get
            {
                return GetPollingTime();
            }
        }

        /// <remarks>Generated wrapper for GevServerLib function SetNodeValue</remarks>
        /// <summary>
        /// Sets the value of this node from string
        /// </summary>
        /// <param name="value">The value to be assigned</param>
        public abstract void FromString(string value);

        /// <summary>
        /// Callback fired when the application requests a read access to the node value.
        /// </summary>
        public event EventHandler<ReplyStatusEventArgs> Read;

        /// <summary>
        /// The result is passed to native code as the reply code: 0 on success, a CvbException's
        /// own code, or the LocalProblem code for any other exception, which is swallowed so that
        /// it never crosses the native boundary.
        /// </summary>
        protected int OnRead()
        {
            try
            {
                var eventArgs = new ReplyStatusEventArgs();
                // When no handler is attached, the status stays at Success and 0 is returned.
                Read?.Invoke(this, eventArgs);
                return eventArgs.StatusAsErrorCode;
            }
            catch (CvbException ex)
            {
                return ex.ErrorCode;
            }
            catch (Exception)
            {
            }
            return ErrorCodes.Error;
        }

        /// <summary>
        /// Callback fired when the application requests a write access to the node value.
        /// </summary>
        public event EventHandler<ReplyStatusEventArgs> Written;

        /// <summary>
        /// Mirrors OnRead for write requests and uses the same code mapping.
        /// </summary>
        protected int OnWritten()
        {
            try
            {
                var eventArgs = new ReplyStatusEventArgs();
                Written?.Invoke(this, eventArgs);
                return eventArgs.StatusAsErrorCode;
            }
            catch (CvbException ex)
            {
                return ex.ErrorCode;
            }
            catch (Exception)
            {
            }
            return ErrorCodes.Error;
        }

        /// <summary>
        /// The private pointer is always registered as IntPtr.Zero and is ignored here.
        /// </summary>
        private void ReadFunction(ref int code, IntPtr privatePointer)
        {
            code = OnRead();
        }

        private void WrittenFunction(ref int code, IntPtr privatePointer)
        {
            code = OnWritten();
        }
    }
}
