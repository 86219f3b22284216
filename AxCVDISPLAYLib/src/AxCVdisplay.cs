/*
 * Hosts a COM display control as a Windows Forms control through AxHost. AxHost creates the
 * control from the CLSID passed to the base constructor. AttachInterfaces stores the control's
 * dispatch interface in ocx. CreateSink connects an AxCVdisplayEventMulticaster to the control's
 * event source, and DetachSink disconnects it through the saved cookie. Calls flow out through the
 * property and method proxies, which check ocx and forward. Events flow back in: the control calls
 * the multicaster, the multicaster calls a RaiseOn method here, and that method invokes the public
 * event.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AxCVDISPLAYLib
{
    /// <summary>
    /// Windows Forms host for the display control. Every member forwards to ocx and throws
    /// InvalidActiveXStateException until AttachInterfaces has set it. The control's events reach
    /// handlers through AxCVdisplayEventMulticaster, with this control as sender.
    /// </summary>
    [DefaultEvent("ImageUpdated"), AxHost.ClsidAttribute("{E56ABF5C-CC65-4740-A229-91618390A4E4}"), DesignTimeVisible(true)]
    public class AxCVdisplay : AxHost
    {
        /// <summary>
        /// Holds the hosted control's dispatch interface and is tested by every proxy member. It
        /// stays null until AttachInterfaces casts GetOcx() to it. It also stays null if that cast
        /// throws, because the exception is swallowed.
        /// </summary>
        private CVDISPLAYLib._DCVdisplay ocx;
        /// <summary>
        /// This is the sink object handed to the connection point in CreateSink. Holding it in a
        /// field keeps it referenced by this control while the connection exists.
        /// </summary>
        private AxCVdisplayEventMulticaster eventMulticaster;
        /// <summary>
        /// CreateSink stores the connection here and DetachSink calls Disconnect on it. It is null
        /// if CreateSink has not run or threw before assigning it.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// The string given to AxHost is the CLSID it creates the control from, and it matches the
        /// ClsidAttribute on the class.
        /// </summary>
        public AxCVdisplay() : base("E56ABF5C-CC65-4740-A229-91618390A4E4")
        {
        }

        #region Property Proxy

        /// <summary>
        /// Handle of the image shown, as an int.
        /// </summary>
        [DispId(1), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int Image
        {
            get
            {
                // Each proxy starts with this check and names itself and the kind of access in the
                // exception. A call made before attachment, or after AttachInterfaces failed,
                // therefore reports InvalidActiveXStateException rather than a
                // NullReferenceException.
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Image", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Image;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Image", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Image = value;
            }
        }

        /// <summary>
        /// Like Image, this property is hidden from designer serialization, so a value typed into
        /// the property grid is not written into InitializeComponent. Set it in code once the
        /// control exists.
        /// </summary>
        [DispId(2), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string StatusUserText
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("StatusUserText", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.StatusUserText;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("StatusUserText", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.StatusUserText = value;
            }
        }

        #endregion

        #region Event Proxies
        /// <summary>
        /// Each event here can be raised only from its RaiseOn method at the end of the class,
        /// because a C# event can be invoked only inside its declaring class.
        /// </summary>
        public event System.EventHandler ImageUpdated;
        public event System.EventHandler AreaDrag;
        public event System.EventHandler AreaDraged;
        public event System.EventHandler RectDrag;
        public event System.EventHandler RectDraged;
        public event System.EventHandler CSChanged;
        public event System.EventHandler CSClicked;
        public event System.EventHandler EndDraw;
        /// <summary>
        /// LabelClicked and every other event typed with a _DCVdisplayEvents_ handler receive the
        /// _DCVdisplayEvents_ event object passed to their RaiseOn method, not plain EventArgs.
        /// </summary>
        public event _DCVdisplayEvents_LabelClickedEventHandler LabelClicked;
        /// <summary>
        /// ClickEvent, KeyDownEvent, KeyPressEvent, KeyUpEvent, MouseDownEvent, MouseUpEvent and
        /// MouseMoveEvent carry an Event suffix. This lets them sit beside Control's Click, KeyDown
        /// and similar events instead of hiding them, and Control's own events are separate and are
        /// not raised by this path.
        /// </summary>
        public event System.EventHandler ClickEvent;
        /// <summary>
        /// DblClick needs no suffix because Control names its event DoubleClick.
        /// </summary>
        public event System.EventHandler DblClick;
        public event _DCVdisplayEvents_KeyDownEventHandler KeyDownEvent;
        public event _DCVdisplayEvents_KeyPressEventHandler KeyPressEvent;
        public event _DCVdisplayEvents_KeyUpEventHandler KeyUpEvent;
        public event _DCVdisplayEvents_MouseDownEventHandler MouseDownEvent;
        public event _DCVdisplayEvents_MouseUpEventHandler MouseUpEvent;
        public event _DCVdisplayEvents_LabelDragEventHandler LabelDrag;
        public event _DCVdisplayEvents_LabelDragedEventHandler LabelDraged;
        public event _DCVdisplayEvents_UserObjectClickEventHandler UserObjectClick;
        public event _DCVdisplayEvents_UserObjectDragEventHandler UserObjectDrag;
        public event _DCVdisplayEvents_UserObjectDragedEventHandler UserObjectDraged;
        public event _DCVdisplayEvents_MouseMoveEventHandler MouseMoveEvent;
        public event _DCVdisplayEvents_UserPaintEventHandler UserPaint;
        public event _DCVdisplayEvents_CVCErrorEventHandler CVCError;
        public event _DCVdisplayEvents_OverlayObjectClickEventHandler OverlayObjectClick;
        public event _DCVdisplayEvents_OverlayObjectDragEventHandler OverlayObjectDrag;
        public event _DCVdisplayEvents_OverlayObjectDragedEventHandler OverlayObjectDraged;
        public event System.EventHandler LayoutChanged;
        public event _DCVdisplayEvents_RubberDragEventHandler RubberDrag;
        public event _DCVdisplayEvents_RubberDraggedEventHandler RubberDragged;
        #endregion

        #region _DCVdisplay Proxy Methods

        /// <summary>
        /// Both this method and CopyImageToClipboard return the control's bool result as is; the
        /// wrapper adds only the attachment check.
        /// </summary>
        public virtual bool SaveImageByDialog()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SaveImageByDialog", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.SaveImageByDialog();
        }

        public virtual bool CopyImageToClipboard()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("CopyImageToClipboard", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.CopyImageToClipboard();
        }

        /// <summary>
        /// Hides Control.Refresh and has the control redraw itself, overlay and status line
        /// included.
        /// </summary>
        public virtual new void Refresh()
        {
            // Because Refresh is declared new, a call through a Control or AxHost reference runs
            // Control.Refresh. Only a call through an AxCVdisplay reference reaches the control's
            // own Refresh, DispId -550.
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Refresh", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.Refresh();
        }

        /// <summary>
        /// Connects the multicaster to the control's event connection point. Any failure is
        /// swallowed, so the host still loads but its events never fire.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                // The multicaster receives this instance so that it can call the RaiseOn methods
                // below.
                this.eventMulticaster = new AxCVdisplayEventMulticaster(this);
                // The cookie connects the multicaster to the control's connection point for
                // _DCVdisplayEvents, found through that interface's Guid, and it uses ocx. If the
                // connection cannot be made, the exception ends in the empty catch and cookie
                // stays unset.
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(CVDISPLAYLib._DCVdisplayEvents));
            }
            catch (Exception)
            {
            }
        }

        protected override void DetachSink()
        {
            try
            {
                // If CreateSink failed, cookie is null here; the resulting exception is swallowed,
                // like any error from Disconnect.
                this.cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // GetOcx returns the COM object AxHost created, and the cast fails if that object
                // does not implement _DCVdisplay. The empty catch then leaves ocx null, so every
                // proxy member throws InvalidActiveXStateException.
                this.ocx = (CVDISPLAYLib._DCVdisplay) this.GetOcx();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Raise methods, called by the multicaster; an event with no handler is dropped
        /// <summary>
        /// Each RaiseOn passes its sender and arguments on unchanged and runs the handlers
        /// synchronously on the calling thread. The multicaster's call therefore returns only after
        /// every handler has finished.
        /// </summary>
        internal void RaiseOnImageUpdated(object sender, System.EventArgs e) { if (ImageUpdated != null) ImageUpdated(sender, e); }
        internal void RaiseOnAreaDrag(object sender, System.EventArgs e) { if (AreaDrag != null) AreaDrag(sender, e); }
        internal void RaiseOnAreaDraged(object sender, System.EventArgs e) { if (AreaDraged != null) AreaDraged(sender, e); }
        internal void RaiseOnRectDrag(object sender, System.EventArgs e) { if (RectDrag != null) RectDrag(sender, e); }
        internal void RaiseOnRectDraged(object sender, System.EventArgs e) { if (RectDraged != null) RectDraged(sender, e); }
        internal void RaiseOnCSChanged(object sender, System.EventArgs e) { if (CSChanged != null) CSChanged(sender, e); }
        internal void RaiseOnCSClicked(object sender, System.EventArgs e) { if (CSClicked != null) CSClicked(sender, e); }
        internal void RaiseOnEndDraw(object sender, System.EventArgs e) { if (EndDraw != null) EndDraw(sender, e); }
        internal void RaiseOnLabelClicked(object sender, _DCVdisplayEvents_LabelClickedEvent e) { if (LabelClicked != null) LabelClicked(sender, e); }
        internal void RaiseOnClickEvent(object sender, System.EventArgs e) { if (ClickEvent != null) ClickEvent(sender, e); }
        internal void RaiseOnDblClick(object sender, System.EventArgs e) { if (DblClick != null) DblClick(sender, e); }
        internal void RaiseOnKeyDownEvent(object sender, _DCVdisplayEvents_KeyDownEvent e) { if (KeyDownEvent != null) KeyDownEvent(sender, e); }
        internal void RaiseOnKeyPressEvent(object sender, _DCVdisplayEvents_KeyPressEvent e) { if (KeyPressEvent != null) KeyPressEvent(sender, e); }
        internal void RaiseOnKeyUpEvent(object sender, _DCVdisplayEvents_KeyUpEvent e) { if (KeyUpEvent != null) KeyUpEvent(sender, e); }
        internal void RaiseOnMouseDownEvent(object sender, _DCVdisplayEvents_MouseDownEvent e) { if (MouseDownEvent != null) MouseDownEvent(sender, e); }
        internal void RaiseOnMouseUpEvent(object sender, _DCVdisplayEvents_MouseUpEvent e) { if (MouseUpEvent != null) MouseUpEvent(sender, e); }
        internal void RaiseOnLabelDrag(object sender, _DCVdisplayEvents_LabelDragEvent e) { if (LabelDrag != null) LabelDrag(sender, e); }
        internal void RaiseOnLabelDraged(object sender, _DCVdisplayEvents_LabelDragedEvent e) { if (LabelDraged != null) LabelDraged(sender, e); }
        internal void RaiseOnUserObjectClick(object sender, _DCVdisplayEvents_UserObjectClickEvent e) { if (UserObjectClick != null) UserObjectClick(sender, e); }
        internal void RaiseOnUserObjectDrag(object sender, _DCVdisplayEvents_UserObjectDragEvent e) { if (UserObjectDrag != null) UserObjectDrag(sender, e); }
        internal void RaiseOnUserObjectDraged(object sender, _DCVdisplayEvents_UserObjectDragedEvent e) { if (UserObjectDraged != null) UserObjectDraged(sender, e); }
        internal void RaiseOnMouseMoveEvent(object sender, _DCVdisplayEvents_MouseMoveEvent e) { if (MouseMoveEvent != null) MouseMoveEvent(sender, e); }
        internal void RaiseOnUserPaint(object sender, _DCVdisplayEvents_UserPaintEvent e) { if (UserPaint != null) UserPaint(sender, e); }
        internal void RaiseOnCVCError(object sender, _DCVdisplayEvents_CVCErrorEvent e) { if (CVCError != null) CVCError(sender, e); }
        internal void RaiseOnOverlayObjectClick(object sender, _DCVdisplayEvents_OverlayObjectClickEvent e) { if (OverlayObjectClick != null) OverlayObjectClick(sender, e); }
        internal void RaiseOnOverlayObjectDrag(object sender, _DCVdisplayEvents_OverlayObjectDragEvent e) { if (OverlayObjectDrag != null) OverlayObjectDrag(sender, e); }
        internal void RaiseOnOverlayObjectDraged(object sender, _DCVdisplayEvents_OverlayObjectDragedEvent e) { if (OverlayObjectDraged != null) OverlayObjectDraged(sender, e); }
        internal void RaiseOnLayoutChanged(object sender, System.EventArgs e) { if (LayoutChanged != null) LayoutChanged(sender, e); }
        internal void RaiseOnRubberDrag(object sender, _DCVdisplayEvents_RubberDragEvent e) { if (RubberDrag != null) RubberDrag(sender, e); }
        internal void RaiseOnRubberDragged(object sender, _DCVdisplayEvents_RubberDraggedEvent e) { if (RubberDragged != null) RubberDragged(sender, e); }
        #endregion
    }
}
