/*
 * Wraps a COM digital I/O control for .NET. Its properties and methods are reached through the
 * IDispatch-based _DCVdigIO interface, and its notifications come through the _DCVdigIOEvents
 * source interface. Calls on CVdigIOClass go straight to the COM object by DispId. Events take
 * another path: each handler added to _DCVdigIOEvents_EventProvider gets its own
 * _DCVdigIOEvents_SinkHelper, which is advised on the control's connection point and forwards the
 * matching callback to that handler. The provider finds the connection point on the first add,
 * keeps one helper and cookie per handler, and releases the connection point when the last helper
 * is removed, all under a lock on the provider.
 */
namespace CVDIGIOLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// COM-facing sink that receives _DCVdigIOEvents callbacks and forwards them to .NET delegates.
    /// The provider sets exactly one of the four delegate fields per instance, so one helper
    /// forwards only one event kind. Its other three methods find a null field and return without
    /// doing anything. ClassInterfaceType.None keeps COM callers on the implemented event interface
    /// instead of a generated class interface.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DCVdigIOEvents_SinkHelper : _DCVdigIOEvents {
        
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this helper. The provider passes it to
        /// Unadvise when the matching handler is removed, so it must not change while the helper is
        /// advised.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Handler for CVCError; it stays null unless the CVCError add accessor created this
        /// helper. The other three delegate fields follow the same rule for their own events.
        /// </summary>
        public _DCVdigIOEvents_CVCErrorEventHandler m_CVCErrorDelegate;
        
        public _DCVdigIOEvents_ImageUpdatedEventHandler m_ImageUpdatedDelegate;
        
        public _DCVdigIOEvents_ListenerEventHandler m_ListenerDelegate;
        
        public _DCVdigIOEvents_TogglerEventHandler m_TogglerDelegate;
        
        /// <summary>
        /// Internal, so only this assembly creates helpers. Every field starts empty, and the
        /// provider fills in the cookie and one delegate after Advise returns.
        /// </summary>
        internal _DCVdigIOEvents_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_CVCErrorDelegate = null;
            this.m_ImageUpdatedDelegate = null;
            this.m_ListenerDelegate = null;
            this.m_TogglerDelegate = null;
        }
        
        /// <summary>
        /// shouldContinue is passed on by reference, so whatever the handler writes into it is what
        /// the COM caller sees when the call returns. With no handler, it keeps the value the
        /// caller passed.
        /// </summary>
        public void CVCError(CVDIGIOLib.ErrorCode errorCode, string errorString, ref bool shouldContinue) {
            if ((this.m_CVCErrorDelegate != null)) {
                this.m_CVCErrorDelegate(errorCode, errorString, ref shouldContinue);
            }
        }
        
        /// <summary>
        /// The null check matters because the provider advises a helper before assigning its
        /// delegate, so a callback can arrive while the field is still null.
        /// </summary>
        public void ImageUpdated() {
            if ((this.m_ImageUpdatedDelegate != null)) {
                this.m_ImageUpdatedDelegate();
            }
        }
        
        /// <summary>
        /// Listener callbacks report the level as a State (LO or HI). Toggler callbacks report a
        /// plain int instead.
        /// </summary>
        public void Listener(int listener, int port, CVDIGIOLib.State value) {
            if ((this.m_ListenerDelegate != null)) {
                this.m_ListenerDelegate(listener, port, value);
            }
        }
        
        public void Toggler(int toggler, int port, int value) {
            if ((this.m_TogglerDelegate != null)) {
                this.m_TogglerDelegate(toggler, port, value);
            }
        }
    }
    
    internal sealed partial class _DCVdigIOEvents_EventProvider : _DCVdigIOEvents_Event, IDisposable {
        
        /// <summary>
        /// The provider keeps the control's connection-point container from construction and looks
        /// up the event connection point only when the first handler is added. This field holds the
        /// container cast in the constructor.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Connection point for _DCVdigIOEvents. It is null before the first add and again after
        /// the last handler is removed, and each add accessor treats null here as the signal to
        /// call Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Holds one _DCVdigIOEvents_SinkHelper per added handler, in the order the handlers were
        /// added. It is null whenever m_ConnectionPoint is null, so each remove accessor checks it
        /// before searching.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// The cast queries the COM object for IConnectionPointContainer, and an object without
        /// that interface makes the constructor throw InvalidCastException. Finding the connection
        /// point is deferred to Init.
        /// </summary>
        public _DCVdigIOEvents_EventProvider(object container) {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Called only with the lock held and m_ConnectionPoint null. It also replaces the helper
        /// list with a new empty one, matching the list being nulled when the connection point was
        /// released.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            // This GUID is the one declared on the _DCVdigIOEvents interface, so the lookup
            // targets the connection point that delivers those four callbacks.
            System.Guid tempEventsGuid = new System.Guid("{7A57E01C-2409-4dac-9B74-27734C62A5EF}");
            // The ComTypes declaration reports a failed lookup as an exception. If the control
            // offers no such connection point, Init throws before either field changes, and the
            // add accessor passes the exception on after releasing the lock.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tempEventsGuid, out tempConnectionPoint);
            this.m_ConnectionPoint = tempConnectionPoint;
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Each added CVCError handler gets its own helper and its own Advise call, so adding the
        /// same delegate twice advises two sinks and the control calls both. The other three events
        /// use the same add and remove logic, differing only in which delegate field they set and
        /// compare.
        /// </summary>
        public event _DCVdigIOEvents_CVCErrorEventHandler CVCError {
            add {
                // Locks on the provider instance itself. All eight accessors take this same lock,
                // so adds and removes on different events are serialized against each other and
                // against Init.
                System.Threading.Monitor.Enter(this);
                try {
                    // The connection point is looked up on the first add, and again on the first
                    // add after the last handler was removed.
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    // The helper is advised before its delegate is assigned, so a callback
                    // reaching it in between finds a null field and is dropped.
                    _DCVdigIOEvents_SinkHelper helper = new _DCVdigIOEvents_SinkHelper();
                    int tempCookie = 0;
                    // If Advise throws, the helper is never added to the list and the lock is
                    // still released. m_ConnectionPoint stays set, so a later add reuses it.
                    this.m_ConnectionPoint.Advise(helper, out tempCookie);
                    helper.m_dwCookie = tempCookie;
                    helper.m_CVCErrorDelegate = value;
                    // Remove searches the list from the start, so when equal handlers exist, the
                    // earliest-added one is matched first.
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    // Exit sits in finally so an exception from Init or Advise cannot leave the
                    // provider locked.
                    System.Threading.Monitor.Exit(this);
                }
            }
            // Removes at most one helper: the earliest-added one whose CVCError delegate equals
            // value under Delegate.Equals. Removing a delegate that was never added, or removing
            // before any add, changes nothing and throws nothing.
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        // Count is captured once and goes stale after RemoveAt. The break after a
                        // removal keeps the loop from reading past the shortened list.
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int index = 0; (index < helperCount); index = (index + 1)) {
                            _DCVdigIOEvents_SinkHelper helper = ((_DCVdigIOEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Helpers created for the other three events have this field null and
                            // are skipped.
                            if ((helper.m_CVCErrorDelegate != null)) {
                                if (helper.m_CVCErrorDelegate.Equals(value)) {
                                    // Worked case: with helpers A and B, removing B's delegate
                                    // finds it at index 1, removes it and unadvises B's cookie.
                                    // Because helperCount was 2, the connection point stays in
                                    // place for A.
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // helperCount is the count before removal, so 1 means the
                                    // shared list is now empty. Since all four events share the
                                    // list, the connection point is released only when no handler
                                    // of any event remains. Nulling both fields restores the state
                                    // in which the next add calls Init.
                                    if ((helperCount == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    // Stopping after the first match means a delegate added twice
                                    // needs two removes.
                                    break;
                                }
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as CVCError, but it sets and compares m_ImageUpdatedDelegate.
        /// </summary>
        public event _DCVdigIOEvents_ImageUpdatedEventHandler ImageUpdated {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    _DCVdigIOEvents_SinkHelper helper = new _DCVdigIOEvents_SinkHelper();
                    int tempCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out tempCookie);
                    helper.m_dwCookie = tempCookie;
                    helper.m_ImageUpdatedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int index = 0; (index < helperCount); index = (index + 1)) {
                            _DCVdigIOEvents_SinkHelper helper = ((_DCVdigIOEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if ((helper.m_ImageUpdatedDelegate != null)) {
                                if (helper.m_ImageUpdatedDelegate.Equals(value)) {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if ((helperCount == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as CVCError, but it sets and compares m_ListenerDelegate.
        /// </summary>
        public event _DCVdigIOEvents_ListenerEventHandler Listener {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    _DCVdigIOEvents_SinkHelper helper = new _DCVdigIOEvents_SinkHelper();
                    int tempCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out tempCookie);
                    helper.m_dwCookie = tempCookie;
                    helper.m_ListenerDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int index = 0; (index < helperCount); index = (index + 1)) {
                            _DCVdigIOEvents_SinkHelper helper = ((_DCVdigIOEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if ((helper.m_ListenerDelegate != null)) {
                                if (helper.m_ListenerDelegate.Equals(value)) {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if ((helperCount == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same add and remove logic as CVCError, but it sets and compares m_TogglerDelegate.
        /// </summary>
        public event _DCVdigIOEvents_TogglerEventHandler Toggler {
            add {
                System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    _DCVdigIOEvents_SinkHelper helper = new _DCVdigIOEvents_SinkHelper();
                    int tempCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out tempCookie);
                    helper.m_dwCookie = tempCookie;
                    helper.m_TogglerDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int index = 0; (index < helperCount); index = (index + 1)) {
                            _DCVdigIOEvents_SinkHelper helper = ((_DCVdigIOEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if ((helper.m_TogglerDelegate != null)) {
                                if (helper.m_TogglerDelegate.Equals(value)) {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if ((helperCount == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Hands sink cleanup to ReleaseAllSinks, then calls GC.SuppressFinalize so the runtime
        /// skips any finalizer for this object.
        /// </summary>
        public void Dispose() {
            this.ReleaseAllSinks();
            System.GC.SuppressFinalize(this);
        }
    }
    
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("CVDIGIOLib._DCVdigIOEvents\0\0")]
    [Guid("110B9F39-00C2-4263-A31C-DA0DC18DB9B0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [ComImport()]
    public partial class CVdigIOClass : _DCVdigIO, CVdigIO, _DCVdigIOEvents_Event {
        
        /// <summary>
        /// CVdigIOClass is a ComImport class with no .NET bodies. The runtime routes each extern
        /// member to the COM object created from the class Guid, using the DispId shown.
        /// ComSourceInterfaces names _DCVdigIOEvents as its event source, and the members match
        /// _DCVdigIO DispId for DispId.
        /// </summary>
        [DispId(1)]
        public extern virtual int NumInputs { get; }
        
        [DispId(2)]
        public extern virtual int NumOutputs { get; }
        
        /// <summary>
        /// Image is the only read-write property; the other three are get-only.
        /// </summary>
        [DispId(3)]
        public extern virtual int Image { get; set; }
        
        [DispId(4)]
        public extern virtual bool IsBasicDigIO { get; }
        
        /// <summary>
        /// The four events are extern as well; they have no accessor bodies here, and the runtime
        /// supplies them.
        /// </summary>
        public extern virtual event _DCVdigIOEvents_CVCErrorEventHandler CVCError;
        
        public extern virtual event _DCVdigIOEvents_ImageUpdatedEventHandler ImageUpdated;
        
        public extern virtual event _DCVdigIOEvents_ListenerEventHandler Listener;
        
        public extern virtual event _DCVdigIOEvents_TogglerEventHandler Toggler;
        
        /// <summary>
        /// The DWORD members read and write a whole port group as one int, while GetInBit,
        /// GetOutBit and SetOutBit work on a single port as a State.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(5)]
        public extern virtual int GetInDWORD(int PortGroup);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(6)]
        public extern virtual int GetOutDWORD(int PortGroup);
        
        /// <summary>
        /// Takes a Mask alongside the value and returns an int; the COM control decides how both
        /// are interpreted.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(7)]
        public extern virtual int SetOutDWORD(int PortGroup, int Value, int Mask);
        
        /// <summary>
        /// Returns a State rather than a bool success flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        public extern virtual State SetOutBit(int Port, State Value);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(9)]
        public extern virtual bool BitListenerStart(int BitListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(10)]
        public extern virtual bool BitListenerDestroy(int BitListener);
        
        /// <summary>
        /// The listener and toggler creators return an int, while the Start, Stop and Destroy
        /// members take an int and report the outcome as a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(11)]
        public extern virtual int BitListenerCreate(int Port, State Value, int Delay);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(12)]
        public extern virtual State GetInBit(int Port);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(13)]
        public extern virtual State GetOutBit(int Port);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(14)]
        public extern virtual bool BitListenerStop(int BitListener);
        
        /// <summary>
        /// Takes an int Value where BitListenerCreate takes a State.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(15)]
        public extern virtual int DWORDListenerCreate(int Port, int Value, int Delay);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(16)]
        public extern virtual bool DWORDListenerDestroy(int DWORDListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(17)]
        public extern virtual bool DWORDListenerStart(int DWORDListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(18)]
        public extern virtual bool DWORDListenerStop(int DWORDListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(19)]
        public extern virtual int BitTogglerCreate(int Port, int Delay);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(20)]
        public extern virtual bool BitTogglerDestroy(int BitToggler);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(21)]
        public extern virtual bool BitTogglerStart(int BitToggler);
        
        /// <summary>
        /// Takes and returns nothing, and unlike the other members it has a negative DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(-552)]
        public extern virtual void AboutBox();
    }
    
    /// <summary>
    /// Error codes delivered with the CVCError event. The values run from 0 to 47 with no gaps, so
    /// casting an int outside that range gives an unnamed enum value.
    /// </summary>
    public enum ErrorCode {
        
        /// <summary>
        /// As the zero value, CVC_E_OK is also what default(ErrorCode) gives.
        /// </summary>
        CVC_E_OK = 0,
        
        CVC_E_ERROR = 1,
        
        CVC_E_PARAMETER = 2,
        
        CVC_E_FILEIO = 3,
        
        CVC_E_TIMEOUT = 4,
        
        CVC_E_MEMORY = 5,
        
        CVC_E_INVALIDPLANE = 6,
        
        CVC_E_UNSUPPORTEDDATATYPE = 7,
        
        CVC_E_INVALIDCAMERAPORT = 8,
        
        CVC_E_BOARDSELECT = 9,
        
        CVC_E_INVALIDTRIGGERMODE = 10,
        
        CVC_E_PROPERTYREAD = 11,
        
        CVC_E_PROPERTYWRITE = 12,
        
        CVC_E_INVALIDPORT = 13,
        
        CVC_E_PORTREAD = 14,
        
        CVC_E_PORTWRITE = 15,
        
        CVC_E_NOIMAGE = 16,
        
        CVC_E_NOINTERFACE = 17,
        
        CVC_E_BUSY = 18,
        
        CVC_E_NOTSUPPORTED = 19,
        
        CVC_E_GRABABORTED = 20,
        
        CVC_E_NOPIXELLIST = 21,
        
        CVC_E_NOTENOUGHDATA = 22,
        
        CVC_E_NOTRANSFORMATION = 23,
        
        CVC_E_LINEAR_ONLY = 24,
        
        CVC_E_DIVISIONBYZERO = 25,
        
        CVC_E_INVALIDDIMENSION = 26,
        
        CVC_E_INVALIDCOLORMODEL = 27,
        
        CVC_E_INVALIDDATATYPE = 28,
        
        CVC_E_WRONGOBJECT = 29,
        
        CVC_E_NOTREADY = 30,
        
        CVC_E_NOANGLE = 31,
        
        CVC_E_NOVECTOR2D = 32,
        
        CVC_E_NOLINE2D = 33,
        
        CVC_E_VECTOR2D_ZERO_LENGTH = 34,
        
        CVC_E_VECTORS_IDENTICAL = 35,
        
        CVC_E_LINE2D_VERTICAL = 36,
        
        CVC_E_LINE2D_HORIZONTAL = 37,
        
        CVC_E_NOARGUMENT = 38,
        
        CVC_E_LINE2D_UNDEFINED = 39,
        
        CVC_E_NOINTERSECTION = 40,
        
        CVC_E_NOCLIPPING = 41,
        
        CVC_E_NOTENOUGHLINES = 42,
        
        CVC_E_OVERFLOW = 43,
        
        CVC_E_NOCIRCLE = 44,
        
        CVC_E_ACCESS = 45,
        
        CVC_E_NOTPRESENT = 46,
        
        CVC_E_UNSUPPORTEDFEATURE = 47,
    }
    
    /// <summary>
    /// Dispatch interface for the control's methods and properties. InterfaceIsIDispatch sends
    /// every call through IDispatch by DispId, so these DispIds must match the COM object and the
    /// ones on CVdigIOClass. FHidden hides it in type-library browsers.
    /// </summary>
    [Guid("5F1B444B-ADDC-4CEC-8327-17E498C33507")]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DCVdigIO {
        
        [DispId(1)]
        int NumInputs { get; }
        
        [DispId(2)]
        int NumOutputs { get; }
        
        [DispId(3)]
        int Image { get; set; }
        
        [DispId(4)]
        bool IsBasicDigIO { get; }
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(5)]
        int GetInDWORD(int PortGroup);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(6)]
        int GetOutDWORD(int PortGroup);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(7)]
        int SetOutDWORD(int PortGroup, int Value, int Mask);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        State SetOutBit(int Port, State Value);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(9)]
        bool BitListenerStart(int BitListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(10)]
        bool BitListenerDestroy(int BitListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(11)]
        int BitListenerCreate(int Port, State Value, int Delay);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(12)]
        State GetInBit(int Port);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(13)]
        State GetOutBit(int Port);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(14)]
        bool BitListenerStop(int BitListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(15)]
        int DWORDListenerCreate(int Port, int Value, int Delay);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(16)]
        bool DWORDListenerDestroy(int DWORDListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(17)]
        bool DWORDListenerStart(int DWORDListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(18)]
        bool DWORDListenerStop(int DWORDListener);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(19)]
        int BitTogglerCreate(int Port, int Delay);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(20)]
        bool BitTogglerDestroy(int BitToggler);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(21)]
        bool BitTogglerStart(int BitToggler);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(-552)]
        void AboutBox();
    }
    
    /// <summary>
    /// Two-level value for a single port, used by GetInBit, GetOutBit, SetOutBit, BitListenerCreate
    /// and the Listener event. LO is 0 and therefore the default.
    /// </summary>
    public enum State {
        
        LO = 0,
        
        HI = 1,
    }
    
    /// <summary>
    /// Source interface the control calls on advised sinks. Its Guid is the one Init passes to
    /// FindConnectionPoint, and _DCVdigIOEvents_SinkHelper implements it.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("7A57E01C-2409-4DAC-9B74-27734C62A5EF")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DCVdigIOEvents {
        
        /// <summary>
        /// ErrorString crosses as a COM BSTR, and Continue is passed by reference so a sink can
        /// hand a changed value back to the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        void CVCError(ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorString, ref bool Continue);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        void ImageUpdated();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(3)]
        void Listener(int Listener, int Port, State Value);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(4)]
        void Toggler(int Toggler, int Port, int Value);
    }
    
    /// <summary>
    /// Handler types for the four events. ComVisible(false) keeps them out of what COM sees. Their
    /// parameter lists match the _DCVdigIOEvents methods, so the sink helper forwards arguments
    /// unchanged.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DCVdigIOEvents_CVCErrorEventHandler(ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorString, ref bool Continue);
    
    [ComVisible(false)]
    public delegate void _DCVdigIOEvents_ImageUpdatedEventHandler();
    
    [ComVisible(false)]
    public delegate void _DCVdigIOEvents_ListenerEventHandler(int Listener, int Port, State Value);
    
    [ComVisible(false)]
    public delegate void _DCVdigIOEvents_TogglerEventHandler(int Toggler, int Port, int Value);
}
