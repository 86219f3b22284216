#pragma warning disable 1591

namespace AxCVDIGIOLib
{
    
    
    /// <summary>
    /// DefaultEvent makes CVCError the event the Windows Forms designer picks by default. The same
    /// class identifier appears in ClsidAttribute and in the base constructor call, and the two
    /// must stay identical.
    /// </summary>
    [System.ComponentModel.DefaultEvent("CVCError")]
    [System.ComponentModel.DesignTimeVisible(true)]
    [System.Windows.Forms.AxHost.ClsidAttribute("{110b9f39-00c2-4263-a31c-da0dc18db9b0}")]
    public class AxCVdigIO : System.Windows.Forms.AxHost
    {
        
        /// <summary>
        /// Typed interface to the running control. It is null until AttachInterfaces succeeds, and
        /// every public member tests it before use.
        /// </summary>
        private CVDIGIOLib._DCVdigIO ocx;
        
        /// <summary>
        /// Keeps the sink object referenced for as long as the connection point holds it. It is set
        /// only in CreateSink.
        /// </summary>
        private AxCVdigIOEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Connection handle created in CreateSink and needed by DetachSink to disconnect. It stays
        /// null if CreateSink failed, and DetachSink's catch then absorbs the resulting
        /// NullReferenceException.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        public AxCVdigIO() : 
                base("110b9f39-00c2-4263-a31c-da0dc18db9b0")
        {
            // Routes AxHost's about-box request to AboutBox below, which forwards it to the
            // control.
            SetAboutBoxDelegate(new System.Windows.Forms.AxHost.AboutBoxDelegate(AboutBox));
        }

        public event _DCVdigIOEvents_CVCErrorEventHandler CVCError;

        /// <summary>
        /// Uses plain EventArgs because the control's ImageUpdated callback carries no data.
        /// </summary>
        public event System.EventHandler ImageUpdated;
        
        public event _DCVdigIOEvents_ListenerEventHandler Listener;
        
        public event _DCVdigIOEvents_TogglerEventHandler Toggler;

        /// <summary>
        /// Hidden serialization keeps this runtime-only value out of the code the form designer
        /// writes. DispId 1 must match the dispatch id of the control's property.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual int NumInputs
        {
            get
            {
                if ((this.ocx == null))
                {
                    // The exception names the member and the kind of access, here a property get,
                    // when the control is not attached.
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("NumInputs", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.NumInputs;
            }
        }
        
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual int NumOutputs
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("NumOutputs", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.NumOutputs;
            }
        }
        
        /// <summary>
        /// The only read-write property in this class. The setter passes PropertySet instead, so
        /// the exception tells a failed set from a failed get.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        public virtual int Image
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Image", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Image;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Image", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Image = value;
            }
        }
        
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        public virtual bool IsBasicDigIO
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsBasicDigIO", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IsBasicDigIO;
            }
        }

        /// <summary>
        /// Adds no range check on portGroup, so the control alone decides what happens with a group
        /// outside its range.
        /// </summary>
        public virtual int GetInDWORD(int portGroup)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetInDWORD", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetInDWORD(portGroup);
        }
        
        public virtual int GetOutDWORD(int portGroup)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetOutDWORD", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetOutDWORD(portGroup);
        }
        
        /// <summary>
        /// value and mask reach the control exactly as given. Which bits the mask selects, and what
        /// the returned int means, is decided by the control.
        /// </summary>
        public virtual int SetOutDWORD(int portGroup, int value, int mask)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetOutDWORD", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SetOutDWORD(portGroup, value, mask);
        }
        
        /// <summary>
        /// Both the argument and the result use the control's State enumeration rather than bool.
        /// </summary>
        public virtual CVDIGIOLib.State SetOutBit(int port, CVDIGIOLib.State value)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetOutBit", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SetOutBit(port, value);
        }
        
        /// <summary>
        /// Takes the int handle that BitListenerCreate returned.
        /// </summary>
        public virtual bool BitListenerStart(int bitListener)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitListenerStart", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BitListenerStart(bitListener);
        }
        
        public virtual bool BitListenerDestroy(int bitListener)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitListenerDestroy", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BitListenerDestroy(bitListener);
        }
        
        /// <summary>
        /// Returns an int handle. BitListenerStart, BitListenerStop and BitListenerDestroy take
        /// this same handle.
        /// </summary>
        public virtual int BitListenerCreate(int port, CVDIGIOLib.State value, int delay)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitListenerCreate", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BitListenerCreate(port, value, delay);
        }
        
        public virtual CVDIGIOLib.State GetInBit(int port)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetInBit", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetInBit(port);
        }
        
        public virtual CVDIGIOLib.State GetOutBit(int port)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetOutBit", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetOutBit(port);
        }
        
        public virtual bool BitListenerStop(int bitListener)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitListenerStop", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BitListenerStop(bitListener);
        }
        
        /// <summary>
        /// DWORD listeners have their own create, start, stop and destroy methods. Pass the int
        /// returned here to the DWORDListener methods, not to the BitListener ones.
        /// </summary>
        public virtual int DWORDListenerCreate(int port, int value, int delay)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DWORDListenerCreate", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.DWORDListenerCreate(port, value, delay);
        }
        
        public virtual bool DWORDListenerDestroy(int dWORDListener)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DWORDListenerDestroy", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.DWORDListenerDestroy(dWORDListener);
        }
        
        public virtual bool DWORDListenerStart(int dWORDListener)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DWORDListenerStart", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.DWORDListenerStart(dWORDListener);
        }
        
        public virtual bool DWORDListenerStop(int dWORDListener)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DWORDListenerStop", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.DWORDListenerStop(dWORDListener);
        }
        
        /// <summary>
        /// The int returned here is the handle that BitTogglerStart and BitTogglerDestroy take.
        /// </summary>
        public virtual int BitTogglerCreate(int port, int delay)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitTogglerCreate", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BitTogglerCreate(port, delay);
        }
        
        public virtual bool BitTogglerDestroy(int bitToggler)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitTogglerDestroy", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BitTogglerDestroy(bitToggler);
        }
        
        public virtual bool BitTogglerStart(int bitToggler)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BitTogglerStart", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BitTogglerStart(bitToggler);
        }
        
        /// <summary>
        /// Also reached through the delegate that the constructor registers with AxHost. Like every
        /// other member, it throws while ocx is null.
        /// </summary>
        public virtual void AboutBox()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AboutBox", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AboutBox();
        }
        
        /// <summary>
        /// Any exception while building the sink or advising the connection point is swallowed. The
        /// control then runs without events, and nothing reports the failure.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxCVdigIOEventMulticaster(this);
                // ConnectionPointCookie advises the control's _DCVdigIOEvents connection point
                // with the multicaster as sink. After this, the control's callbacks arrive at the
                // multicaster's methods.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(CVDIGIOLib._DCVdigIOEvents));
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Failures to disconnect are swallowed, including the null cookie left behind by a failed
        /// CreateSink.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                this.cookie.Disconnect();
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// If GetOcx throws, or its object does not implement _DCVdigIO, the catch leaves ocx null.
        /// Every member then throws InvalidActiveXStateException instead of failing with a cast
        /// error here.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                this.ocx = ((CVDIGIOLib._DCVdigIO)(this.GetOcx()));
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Skips the call when no handler is subscribed. The multicaster passes this AxCVdigIO as
        /// sender, so handlers never see the multicaster.
        /// </summary>
        internal void RaiseOnCVCError(object sender, _DCVdigIOEvents_CVCErrorEvent e)
        {
            if ((this.CVCError != null))
            {
                this.CVCError(sender, e);
            }
        }
        
        /// <summary>
        /// Same null-check pattern as RaiseOnCVCError, fed by the multicaster's ImageUpdated.
        /// </summary>
        internal void RaiseOnImageUpdated(object sender, System.EventArgs e)
        {
            if ((this.ImageUpdated != null))
            {
                this.ImageUpdated(sender, e);
            }
        }
        
        /// <summary>
        /// Fires Listener with the handle, port and State that the control reported.
        /// </summary>
        internal void RaiseOnListener(object sender, _DCVdigIOEvents_ListenerEvent e)
        {
            if ((this.Listener != null))
            {
                this.Listener(sender, e);
            }
        }
        
        /// <summary>
        /// Fires Toggler with the handle, port and int value that the control reported.
        /// </summary>
        internal void RaiseOnToggler(object sender, _DCVdigIOEvents_TogglerEvent e)
        {
            if ((this.Toggler != null))
            {
                this.Toggler(sender, e);
            }
        }
    }
    
    public class _DCVdigIOEvents_CVCErrorEvent
    {
        
        public CVDIGIOLib.ErrorCode errorCode;
        
        public string errorString;
        
        /// <summary>
        /// The @ prefix lets the C# keyword continue serve as a field name. After all handlers run,
        /// this field's value is written back to the control's ref parameter.
        /// </summary>
        public bool @continue;
        
        /// <summary>
        /// Creates an instance of <see cref="_DCVdigIOEvents_CVCErrorEvent"/>
        /// class.
        /// </summary>
        public _DCVdigIOEvents_CVCErrorEvent(CVDIGIOLib.ErrorCode errorCode, string errorString, bool @continue)
        {
            // The constructor only copies its three arguments. The multicaster builds one instance
            // per callback, so all handlers of one error share the same object.
            this.errorCode = errorCode;
            this.errorString = errorString;
            this.@continue = @continue;
        }
    }
    
    /// <summary>
    /// Argument object for Listener: the listener handle, the port and the State the control
    /// reported.
    /// </summary>
    public class _DCVdigIOEvents_ListenerEvent
    {
        
        public int listener;
        
        public int port;
        
        public CVDIGIOLib.State value;
        
        /// <summary>
        /// Creates an instance of <see cref="_DCVdigIOEvents_ListenerEvent"/>
        /// class.
        /// </summary>
        public _DCVdigIOEvents_ListenerEvent(int listener, int port, CVDIGIOLib.State value)
        {
            this.listener = listener;
            this.port = port;
            this.value = value;
        }
    }
    
    /// <summary>
    /// Argument object for Toggler. Here value is an int, while the Listener arguments carry a
    /// State.
    /// </summary>
    public class _DCVdigIOEvents_TogglerEvent
    {
        
        public int toggler;
        
        public int port;
        
        public int value;
        
        /// <summary>
        /// Creates an instance of <see cref="_DCVdigIOEvents_TogglerEvent"/>
        /// class.
        /// </summary>
        public _DCVdigIOEvents_TogglerEvent(int toggler, int port, int value)
        {
            this.toggler = toggler;
            this.port = port;
            this.value = value;
        }
    }

    /// <summary>
    /// Handles the <see cref="AxCVdigIO"/> events and delegates
    /// them to the outer class for processing
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxCVdigIOEventMulticaster : CVDIGIOLib._DCVdigIOEvents
    {
        
        /// <summary>
        /// The control whose RaiseOn methods receive every callback. It is set once in the
        /// constructor.
        /// </summary>
        private AxCVdigIO parent;
        
        /// <summary>
        /// Creates an instance of <see cref="AxCVdigIOEventMulticaster"/>
        /// class.
        /// </summary>
        public AxCVdigIOEventMulticaster(AxCVdigIO parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// Copies the control's ref flag into e, raises the event, then writes e.@continue back so
        /// the control sees what the handlers decided. For example, if the control passes true and
        /// a handler sets e.@continue to false, the control gets false back. With no handler
        /// subscribed, the original true is returned unchanged.
        /// </summary>
        public virtual void CVCError(CVDIGIOLib.ErrorCode errorCode, string errorString, ref bool @continue)
        {
            _DCVdigIOEvents_CVCErrorEvent e = new _DCVdigIOEvents_CVCErrorEvent(errorCode, errorString, @continue);
            this.parent.RaiseOnCVCError(this.parent, e);
            @continue = e.@continue;
        }
        
        /// <summary>
        /// A new EventArgs is built for every callback, because the control supplies nothing to
        /// carry.
        /// </summary>
        public virtual void ImageUpdated()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnImageUpdated(this.parent, e);
        }
        
        /// <summary>
        /// Wraps the three callback arguments in one object and hands it to the parent, which
        /// raises Listener.
        /// </summary>
        public virtual void Listener(int listener, int port, CVDIGIOLib.State value)
        {
            _DCVdigIOEvents_ListenerEvent e = new _DCVdigIOEvents_ListenerEvent(listener, port, value);
            this.parent.RaiseOnListener(this.parent, e);
        }
        
        /// <summary>
        /// Same wrapping as Listener, but for toggler callbacks. Nothing flows back to the control
        /// from here.
        /// </summary>
        public virtual void Toggler(int toggler, int port, int value)
        {
            _DCVdigIOEvents_TogglerEvent e = new _DCVdigIOEvents_TogglerEvent(toggler, port, value);
            this.parent.RaiseOnToggler(this.parent, e);
        }
    }
    
    /// <summary>
    /// Represents the method that will handle the <see cref="AxCVdigIO.CVCError"/> event of
    /// a <see cref="AxCVdigIO"/>.
    /// </summary>
    public delegate void _DCVdigIOEvents_CVCErrorEventHandler(object sender, _DCVdigIOEvents_CVCErrorEvent e);
    
    /// <summary>
    /// Represents the method that will handle the <see cref="AxCVdigIO.Listener"/> event of
    /// a <see cref="AxCVdigIO"/>.
    /// </summary>
    public delegate void _DCVdigIOEvents_ListenerEventHandler(object sender, _DCVdigIOEvents_ListenerEvent e);
    
    /// <summary>
    /// Represents the method that will handle the <see cref="AxCVdigIO.Toggler"/> event of
    /// a <see cref="AxCVdigIO"/>.
    /// </summary>
    public delegate void _DCVdigIOEvents_TogglerEventHandler(object sender, _DCVdigIOEvents_TogglerEvent e);
}
#pragma warning restore 1591
