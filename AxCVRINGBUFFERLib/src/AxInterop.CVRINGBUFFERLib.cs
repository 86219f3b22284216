/*
 * Hosts a COM ring-buffer control on Windows Forms. AxCVringbuffer forwards its properties and
 * methods to the COM interface it gets in AttachInterfaces, and exposes the control's callbacks as
 * .NET events. Every member throws InvalidActiveXStateException while ocx is still null, so calls
 * only work once the control has been created. Events travel from the COM object through the
 * connection point opened in CreateSink to AxCVringbufferEventMulticaster, which wraps the
 * arguments and calls the parent's internal Raise methods. CVCError works in both directions: a
 * handler can change the continue flag, and the new value goes back to the COM caller.
 */
namespace AxCVRINGBUFFERLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// DefaultEvent makes CVCError the event the Forms designer wires up when the control is
    /// double-clicked.
    /// </summary>
    [System.ComponentModel.DefaultEvent("CVCError")]
    [System.Windows.Forms.AxHost.ClsidAttribute("{8fe00216-aeb1-4ff8-82a2-3270a7e8360b}")]
    [System.ComponentModel.DesignTimeVisible(true)]
    public class AxCVringbuffer : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Typed COM interface that every member forwards through. It stays null until
        /// AttachInterfaces succeeds, and it stays null if the cast there throws, because that
        /// exception is swallowed.
        /// </summary>
        private CVRINGBUFFERLib._DCVringbuffer ocx;
        /// <summary>
        /// Holding the sink in a field ties its lifetime to this control for as long as the
        /// connection point uses it.
        /// </summary>
        private AxCVringbufferEventMulticaster eventMulticaster;
        /// <summary>
        /// Connection token kept so that DetachSink can disconnect the event sink later.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        public AxCVringbuffer()
            : base("8fe00216-aeb1-4ff8-82a2-3270a7e8360b")
        {
            // Registers AboutBox with AxHost so the host's About command shows the control's
            // dialog. AboutBox itself still needs ocx to be set.
            SetAboutBoxDelegate(new System.Windows.Forms.AxHost.AboutBoxDelegate(AboutBox));
        }

        /// <summary>
        /// Hidden serialization stops the designer from writing this property into generated form
        /// code. DispId 1 ties it to the COM dispatch member.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispId(1)]
        public virtual System.Int32 Image
        {
            get
            {
                if (ocx == null)
                {
                    // Each member repeats this guard. It reports the member name and access kind,
                    // so the caller can tell which access came before the control was ready.
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Image", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Image;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Image", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The value is passed on as given, with no range check on this side.
                ocx.Image = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispId(2)]
        public virtual System.Int32 NumBuffers
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("NumBuffers", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.NumBuffers;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("NumBuffers", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                // No check against MaxNumBuffers is made here before the value is forwarded.
                ocx.NumBuffers = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispId(3)]
        public virtual CVRINGBUFFERLib.LockMode LockMode
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LockMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.LockMode;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LockMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.LockMode = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispId(4)]
        public virtual System.Int32 MaxNumBuffers
        {
            get
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MaxNumBuffers", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MaxNumBuffers;
            }
            set
            {
                if (ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MaxNumBuffers", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MaxNumBuffers = value;
            }
        }

        /// <summary>
        /// Raised through RaiseOnCVCError. A handler may change e.@continue, and that value is
        /// returned to the COM control.
        /// </summary>
        public event _DCVringbufferEvents_CVCErrorEventHandler CVCError;

        /// <summary>
        /// Raised with an empty EventArgs. The sender is this wrapper, not the COM object.
        /// </summary>
        public event System.EventHandler ImageUpdated;

        /// <summary>
        /// bufferIndex is forwarded unchanged, and any bounds handling belongs to the COM call.
        /// </summary>
        public virtual double GetTimestamp(int bufferIndex)
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetTimestamp", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetTimestamp(bufferIndex);
        }

        public virtual double GetTag(int bufferIndex)
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetTag", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetTag(bufferIndex);
        }

        public virtual bool IsLocked(int bufferIndex)
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsLocked", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.IsLocked(bufferIndex);
        }

        public virtual int GetBufferImage(int bufferIndex)
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBufferImage", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetBufferImage(bufferIndex);
        }

        public virtual bool Unlock(int bufferIndex)
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Unlock", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.Unlock(bufferIndex);
        }

        /// <summary>
        /// Takes a sequence number rather than a buffer index and returns the COM result as an int.
        /// </summary>
        public virtual int GetBufferSequence(int sequenceNumber)
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBufferSequence", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetBufferSequence(sequenceNumber);
        }

        public virtual void AboutBox()
        {
            if (ocx == null)
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AboutBox", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.AboutBox();
        }

        /// <summary>
        /// The multicaster has to exist before the cookie is built, because ConnectionPointCookie
        /// registers that object as the event sink. Any failure is swallowed, so the control keeps
        /// working without events.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                eventMulticaster = new AxCVringbufferEventMulticaster(this);
                cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(CVRINGBUFFERLib._DCVringbufferEvents));
            }
            catch (System.Exception)
            {
            }
        }

        protected override void DetachSink()
        {
            try
            {
                // Disconnecting stops the COM object from calling into the multicaster.
                // Exceptions, such as cookie never having been set, are swallowed.
                cookie.Disconnect();
            }
            catch (System.Exception)
            {
            }
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // GetOcx returns the live COM object, and casting it to _DCVringbuffer gives the
                // typed interface that all forwarding uses.
                ocx = (CVRINGBUFFERLib._DCVringbuffer)GetOcx();
            }
            catch (System.Exception)
            {
            }
        }

        internal void RaiseOnCVCError(object sender, _DCVringbufferEvents_CVCErrorEvent e)
        {
            // With no subscribers the null check drops the event silently.
            if (CVCError != null)
                CVCError(sender, e);
        }

        internal void RaiseOnImageUpdated(object sender, System.EventArgs e)
        {
            if (ImageUpdated != null)
                ImageUpdated(sender, e);
        }

    }

    /// <summary>
    /// Event arguments with public mutable fields, so a handler can write back the continue flag.
    /// </summary>
    public class _DCVringbufferEvents_CVCErrorEvent
    {
        public CVRINGBUFFERLib.ErrorCode errorCode;
        public string errorString;
        /// <summary>
        /// The @ prefix lets the C# keyword continue be used as a field name.
        /// </summary>
        public bool @continue;

        public _DCVringbufferEvents_CVCErrorEvent(CVRINGBUFFERLib.ErrorCode errorCode, string errorString, bool @continue)
        {
            this.errorCode = errorCode;
            this.errorString = errorString;
            this.@continue = @continue;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None means COM sees only the implemented _DCVringbufferEvents interface
    /// and no generated class interface.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxCVringbufferEventMulticaster : CVRINGBUFFERLib._DCVringbufferEvents
    {
        /// <summary>
        /// Back-reference used to reach the parent's internal Raise methods.
        /// </summary>
        private AxCVringbuffer parent;

        public AxCVringbufferEventMulticaster(AxCVringbuffer parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Copies the incoming flag into the args, raises the event, then copies the flag back. For
        /// example, the control passes true, a handler sets false, and the control receives false.
        /// </summary>
        public virtual void CVCError(CVRINGBUFFERLib.ErrorCode errorCode, string errorString, ref bool @continue)
        {
            _DCVringbufferEvents_CVCErrorEvent e = new _DCVringbufferEvents_CVCErrorEvent(errorCode, errorString, @continue);
            // Passing parent as sender means handlers see the wrapper control, not this sink.
            parent.RaiseOnCVCError(parent, e);
            @continue = e.@continue;
            return;
        }

        public virtual void ImageUpdated()
        {
            System.EventArgs e = new System.EventArgs();
            // ImageUpdated carries no data from COM, so a fresh empty EventArgs is sent on each
            // call.
            parent.RaiseOnImageUpdated(parent, e);
        }
    }

    /// <summary>
    /// Handler signature for CVCError, taking the wrapper as sender and the mutable argument
    /// object.
    /// </summary>
    public delegate void _DCVringbufferEvents_CVCErrorEventHandler(object sender, _DCVringbufferEvents_CVCErrorEvent e);
}
