/*
 * Wraps a COM grid control in a Windows Forms host so .NET code can read and write its properties,
 * call its methods and receive its two events. AxHost creates the underlying control, and
 * AttachInterfaces stores its dispatch interface in ocx. Every property and method forwards to ocx
 * and throws InvalidActiveXStateException while ocx is still null. CreateSink connects an event
 * multicaster to the control's event interface. The control then calls the multicaster, which
 * wraps the arguments in an event object and passes it to the host's Raise methods, which invoke
 * the subscribed delegates; DetachSink breaks that connection again.
 */
namespace AxCVGenApiGridLib
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Drawing.Design;
    
    
    /// <summary>
    /// AxHost class for CVGenApiGrid
    /// </summary>
    [DefaultEvent("CVCError")]
    [ClsidAttribute("{078f68ad-4b38-47fd-8725-5754d9ecea92}")]
    [DesignTimeVisible(true)]
    public class AxCVGenApiGrid : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Dispatch interface of the hosted control, set only by AttachInterfaces. It stays null
        /// until then, or if that cast fails, and each member below checks it before forwarding.
        /// </summary>
        private CVGenApiGridLib._DCVGenApiGrid ocx;
        
        /// <summary>
        /// Receives callbacks from the control and relays them to this host; it is created in
        /// CreateSink and held here for as long as the connection lasts.
        /// </summary>
        private AxCVGenApiGridEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Connection to the control's event source. DetachSink disconnects through it, so it must
        /// be the one that CreateSink set.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        /// <summary>
        /// Subscribers of CVCError, combined into one multicast delegate. It is null when nobody is
        /// subscribed, and RaiseOnCVCError tests for that before invoking.
        /// </summary>
        private _DCVGenApiGridEvents_CVCErrorEventHandler cvcErrorHandler;
        
        /// <summary>
        /// Subscribers of VisibleNodeUpdated, kept the same way as cvcErrorHandler;
        /// RaiseOnVisibleNodeUpdated tests it for null.
        /// </summary>
        private _DCVGenApiGridEvents_VisibleNodeUpdatedEventHandler visibleNodeUpdatedHandler;
        
        /// <summary>
        /// The CVCError event.
        /// </summary>
        public event _DCVGenApiGridEvents_CVCErrorEventHandler CVCError
        {
            // Synchronized locks on this instance, so an add and a remove running on two threads
            // cannot both read the old delegate and lose one of the changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Combine with a null field returns the new handler itself; with an existing field
                // it returns a new list with the handler appended, so the same handler added twice
                // runs twice.
                cvcErrorHandler = ((_DCVGenApiGridEvents_CVCErrorEventHandler)(System.Delegate.Combine(this.cvcErrorHandler, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                // Remove takes out only the last matching occurrence. Removing the only handler
                // leaves the field null, and removing one that was never added leaves the field
                // unchanged.
                cvcErrorHandler = ((_DCVGenApiGridEvents_CVCErrorEventHandler)(System.Delegate.Remove(this.cvcErrorHandler, value)));
            }
        }
        
        /// <summary>
        /// The VisibleNodeUpdated event.
        /// </summary>
        public event _DCVGenApiGridEvents_VisibleNodeUpdatedEventHandler VisibleNodeUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Same combine rule as CVCError: the first subscriber becomes the field, and later
                // ones are appended in order.
                visibleNodeUpdatedHandler = ((_DCVGenApiGridEvents_VisibleNodeUpdatedEventHandler)(System.Delegate.Combine(this.visibleNodeUpdatedHandler, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                // Removing the last subscriber sets the field back to null, so
                // RaiseOnVisibleNodeUpdated then invokes nothing.
                visibleNodeUpdatedHandler = ((_DCVGenApiGridEvents_VisibleNodeUpdatedEventHandler)(System.Delegate.Remove(this.visibleNodeUpdatedHandler, value)));
            }
        }
        
        /// <summary>
        /// Creates a new instance of the CVGenApiGrid control.
        /// </summary>
        public AxCVGenApiGrid() : 
                base("078f68ad-4b38-47fd-8725-5754d9ecea92")
        {
        }
        
        /// <summary>
        /// Hidden keeps the designer from writing this value into the form's InitializeComponent
        /// code, so it is read and written only at run time through the live control.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(1)]
        public virtual int NodeMap
        {
            get
            {
                // Before AttachInterfaces has run, or if it failed, ocx is null and the getter
                // throws instead of returning a default.
                if ((this.ocx == null))
                {
                    // The exception records the member name and that a property read was
                    // attempted, so the caller can tell which access failed.
                    throw new AxHost.InvalidActiveXStateException("NodeMap", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The value is fetched from the control on every access; nothing is cached on this
                // side.
                return this.ocx.NodeMap;
            }
            set
            {
                if ((this.ocx == null))
                {
                    // The PropertySet kind separates a failed write from a failed read of the same
                    // property.
                    throw new AxHost.InvalidActiveXStateException("NodeMap", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The value goes straight to the control; any range check happens there, not here.
                this.ocx.NodeMap = value;
            }
        }
        
        /// <summary>
        /// DispId ties this property to member 2 of the control's dispatch interface; it must match
        /// the id the control itself uses.
        /// </summary>
        [DispId(2)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual CVGenApiGridLib.TMaxVisibility MaxVisibility
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("MaxVisibility", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The enum type comes from the control's type library, so the value is passed
                // through without any conversion.
                return this.ocx.MaxVisibility;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("MaxVisibility", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.MaxVisibility = value;
            }
        }
        
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(4)]
        public virtual bool ShowDescription
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowDescription", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowDescription;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("ShowDescription", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowDescription = value;
            }
        }
        
        [DispId(5)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual string XMLVendor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLVendor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The string comes back from the control unchanged; this getter adds no null or
                // empty handling.
                return this.ocx.XMLVendor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLVendor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLVendor = value;
            }
        }
        
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(6)]
        public virtual string XMLModel
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLModel", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLModel;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLModel", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLModel = value;
            }
        }
        
        /// <summary>
        /// Major, minor and sub-minor are three separate forwarding properties, so reading all
        /// three makes three calls to the control, and each throws on its own if ocx is null.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(7)]
        public virtual int XMLSchemaMajor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLSchemaMajor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLSchemaMajor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLSchemaMajor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLSchemaMajor = value;
            }
        }
        
        [DispId(8)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual int XMLSchemaMinor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLSchemaMinor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLSchemaMinor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLSchemaMinor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLSchemaMinor = value;
            }
        }
        
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(9)]
        public virtual int XMLSchemaSubMinor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLSchemaSubMinor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLSchemaSubMinor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLSchemaSubMinor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLSchemaSubMinor = value;
            }
        }
        
        /// <summary>
        /// The device numbers follow the same three-part pattern as the schema numbers, one control
        /// call per part.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(10)]
        public virtual int XMLDeviceMajor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLDeviceMajor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLDeviceMajor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLDeviceMajor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLDeviceMajor = value;
            }
        }
        
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(11)]
        public virtual int XMLDeviceMinor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLDeviceMinor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLDeviceMinor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLDeviceMinor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLDeviceMinor = value;
            }
        }
        
        [DispId(12)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual int XMLDeviceSubMinor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLDeviceSubMinor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLDeviceSubMinor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLDeviceSubMinor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLDeviceSubMinor = value;
            }
        }
        
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(31)]
        public virtual string SelectedNode
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("SelectedNode", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Returns whatever node name the control currently reports; nothing here checks
                // that it names an existing node.
                return this.ocx.SelectedNode;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("SelectedNode", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // Any string, including null, is forwarded to the control without a check.
                this.ocx.SelectedNode = value;
            }
        }
        
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(32)]
        public virtual string XMLNamespace
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLNamespace", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.XMLNamespace;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("XMLNamespace", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.XMLNamespace = value;
            }
        }
        
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [DispId(33)]
        public virtual bool EnablePolling
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("EnablePolling", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Whatever the control does with this flag happens inside it; this property only
                // reads and forwards it.
                return this.ocx.EnablePolling;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new AxHost.InvalidActiveXStateException("EnablePolling", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.EnablePolling = value;
            }
        }
        
        /// <summary>
        /// Declared virtual without override, so it hides Control.Refresh. Code that calls Refresh
        /// through a Control reference runs the base method, not this forward to the control.
        /// </summary>
        public virtual void Refresh()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Refresh", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Refresh();
        }
        
        /// <summary>
        /// This also hides Control.Invalidate, so only calls made through an AxCVGenApiGrid
        /// reference reach the control's own Invalidate.
        /// </summary>
        public virtual void Invalidate()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Invalidate", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Invalidate();
        }
        
        /// <summary>
        /// Returns the control's boolean result unchanged; the file name is passed on without any
        /// path check on this side.
        /// </summary>
        public virtual bool LoadSet(string fileName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("LoadSet", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LoadSet(fileName);
        }
        
        /// <summary>
        /// Takes no file name, and the control's boolean result is returned as is.
        /// </summary>
        public virtual bool LoadSetByDialog()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("LoadSetByDialog", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LoadSetByDialog();
        }
        
        /// <summary>
        /// Same forwarding pattern as LoadSet, here passing the name to the control's SaveSet.
        /// </summary>
        public virtual bool SaveSet(string fileName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SaveSet", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SaveSet(fileName);
        }
        
        public virtual bool SaveSetByDialog()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SaveSetByDialog", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SaveSetByDialog();
        }
        
        /// <summary>
        /// The node name passes straight to the control, so a name the control does not know is
        /// dealt with by the control.
        /// </summary>
        public virtual bool GetAsBoolean(string nodeName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetAsBoolean", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetAsBoolean(nodeName);
        }
        
        public virtual double GetAsFloat(string nodeName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetAsFloat", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetAsFloat(nodeName);
        }
        
        /// <summary>
        /// The interface returns a 64-bit long, which is passed on without narrowing.
        /// </summary>
        public virtual long GetAsInteger(string nodeName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetAsInteger", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetAsInteger(nodeName);
        }
        
        public virtual string GetAsString(string nodeName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetAsString", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetAsString(nodeName);
        }
        
        /// <summary>
        /// Returns nothing, so this wrapper gives the caller no result for the write.
        /// </summary>
        public virtual void SetAsBoolean(string nodeName, bool value)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetAsBoolean", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAsBoolean(nodeName, value);
        }
        
        public virtual void SetAsFloat(string nodeName, double value)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetAsFloat", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAsFloat(nodeName, value);
        }
        
        /// <summary>
        /// The 64-bit value is passed as is; no narrowing or range check happens here.
        /// </summary>
        public virtual void SetAsInteger(string nodeName, long value)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetAsInteger", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAsInteger(nodeName, value);
        }
        
        public virtual void SetAsString(string nodeName, string value)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetAsString", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAsString(nodeName, value);
        }
        
        /// <summary>
        /// The info selector chooses which attribute of the node is read; its type belongs to
        /// another library and is passed through untouched.
        /// </summary>
        public virtual bool GetInfoAsBoolean(string nodeName, Cvb.GenApi.TNodeInfo info)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetInfoAsBoolean", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetInfoAsBoolean(nodeName, info);
        }
        
        public virtual double GetInfoAsFloat(string nodeName, Cvb.GenApi.TNodeInfo info)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetInfoAsFloat", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetInfoAsFloat(nodeName, info);
        }
        
        public virtual long GetInfoAsInteger(string nodeName, Cvb.GenApi.TNodeInfo info)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetInfoAsInteger", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetInfoAsInteger(nodeName, info);
        }
        
        public virtual string GetInfoAsString(string nodeName, Cvb.GenApi.TNodeInfo info)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetInfoAsString", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetInfoAsString(nodeName, info);
        }
        
        /// <summary>
        /// Like the other methods, Reload needs ocx and otherwise throws with the MethodInvoke
        /// kind.
        /// </summary>
        public virtual void Reload()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Reload", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Reload();
        }
        
        /// <summary>
        /// Builds the event bridge. The multicaster is created first because the connection point
        /// needs it as the sink object.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxCVGenApiGridEventMulticaster(this);
                // Connects the multicaster to the control's event interface. This needs ocx from
                // AttachInterfaces; if ocx is null or the connection fails, the exception is
                // swallowed, cookie stays unset and no events are raised.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(CVGenApiGridLib._DCVGenApiGridEvents));
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Undoes CreateSink by disconnecting the cookie.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                // If CreateSink failed, cookie is null here and the resulting exception is
                // swallowed as well, so this method never throws during teardown.
                this.cookie.Disconnect();
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Obtains the control's COM object from AxHost and stores it as the dispatch interface
        /// that every member uses.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // A failed cast is swallowed and leaves ocx null, so later member calls throw
                // InvalidActiveXStateException rather than a cast error.
                this.ocx = ((CVGenApiGridLib._DCVGenApiGrid)(this.GetOcx()));
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Called by the multicaster when the control reports an error; sender is this host, not
        /// the COM object.
        /// </summary>
        internal void RaiseOnCVCError(object sender, _DCVGenApiGridEvents_CVCErrorEvent e)
        {
            if ((this.cvcErrorHandler != null))
            {
                // All subscribed handlers run in order on the same event object, so a change one
                // handler makes to e is seen by the next.
                this.cvcErrorHandler(sender, e);
            }
        }
        
        internal void RaiseOnVisibleNodeUpdated(object sender, _DCVGenApiGridEvents_VisibleNodeUpdatedEvent e)
        {
            if ((this.visibleNodeUpdatedHandler != null))
            {
                // Every subscriber receives the same event object carrying the node name.
                this.visibleNodeUpdatedHandler(sender, e);
            }
        }
    }
    
    /// <summary>
    ///_DCVGenApiGridEvents_CVCErrorEvent
    ///</summary>
    public class _DCVGenApiGridEvents_CVCErrorEvent
    {
        
        /// <summary>
        /// Error code exactly as the control delivered it; the type comes from another library.
        /// </summary>
        public CVIMAGELib.ErrorCode errorNumber;
        
        public string errorString;
        
        /// <summary>
        /// Prefixed with @ because continue is a C# keyword. Handlers may change it, and CVCError
        /// copies the final value back to the control.
        /// </summary>
        public bool @continue;
        
        /// <summary>
        /// Stores the three values as they arrive, without checks.
        /// </summary>
        public _DCVGenApiGridEvents_CVCErrorEvent(CVIMAGELib.ErrorCode errorNumber, string errorString, bool @continue)
        {
            this.errorNumber = errorNumber;
            this.errorString = errorString;
            this.@continue = @continue;
        }
    }
    
    /// <summary>
    ///_DCVGenApiGridEvents_VisibleNodeUpdatedEvent
    ///</summary>
    public class _DCVGenApiGridEvents_VisibleNodeUpdatedEvent
    {
        
        /// <summary>
        /// Name of the node the control reported; handlers can change it, but nothing reads it back
        /// afterwards.
        /// </summary>
        public string nodeName;
        
        public _DCVGenApiGridEvents_VisibleNodeUpdatedEvent(string nodeName)
        {
            this.nodeName = nodeName;
        }
    }
    
    /// <summary>
    /// None means COM sees only the implemented event interface, not a class interface built from
    /// this class's public members.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxCVGenApiGridEventMulticaster : CVGenApiGridLib._DCVGenApiGridEvents
    {
        
        /// <summary>
        /// Host whose Raise methods receive every callback from the control.
        /// </summary>
        private AxCVGenApiGrid parent;
        
        public AxCVGenApiGridEventMulticaster(AxCVGenApiGrid parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        ///CVCError
        ///</summary>
        public virtual void CVCError(CVIMAGELib.ErrorCode errorNumber, string errorString, ref bool @continue)
        {
            // The incoming continue value seeds the event object, so handlers see the value the
            // control passed in.
            _DCVGenApiGridEvents_CVCErrorEvent e = new _DCVGenApiGridEvents_CVCErrorEvent(errorNumber, errorString, @continue);
            // Raised with the host as sender, so handlers see the Windows Forms control rather
            // than the multicaster.
            this.parent.RaiseOnCVCError(this.parent, e);
            // Copies the handlers' decision back through ref. For example, the control passes
            // true, a handler sets e.@continue to false, and the control receives false; with no
            // handlers it gets true back unchanged.
            @continue = e.@continue;
        }
        
        /// <summary>
        ///VisibleNodeUpdated
        ///</summary>
        public virtual void VisibleNodeUpdated(string nodeName)
        {
            // The node name is wrapped so handlers share one signature; nothing is returned to the
            // control from this event.
            _DCVGenApiGridEvents_VisibleNodeUpdatedEvent e = new _DCVGenApiGridEvents_VisibleNodeUpdatedEvent(nodeName);
            // Uses the host as sender, matching CVCError.
            this.parent.RaiseOnVisibleNodeUpdated(this.parent, e);
        }
    }
    
    /// <summary>
    ///_DCVGenApiGridEvents
    ///</summary>
    public delegate void _DCVGenApiGridEvents_CVCErrorEventHandler(object sender, _DCVGenApiGridEvents_CVCErrorEvent e);
    
    /// <summary>
    ///_DCVGenApiGridEvents
    ///</summary>
    public delegate void _DCVGenApiGridEvents_VisibleNodeUpdatedEventHandler(object sender, _DCVGenApiGridEvents_VisibleNodeUpdatedEvent e);
}
