/*
 * Hosts a COM image control as a Windows Forms control through AxHost, using the same pattern as
 * the display wrapper. AttachInterfaces stores the control's _DCVimage interface in ocx,
 * CreateSink connects an AxCVimageEventMulticaster to its _DCVimageEvents connection point, and
 * DetachSink disconnects through the saved cookie. Two properties and two methods forward to ocx
 * after a null check. Six events come back through RaiseOn methods that the multicaster calls.
 */
namespace AxCVIMAGELib
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Windows Forms host for the image control. Every member forwards to ocx and throws
    /// InvalidActiveXStateException until AttachInterfaces has set it. The control's events reach
    /// handlers through AxCVimageEventMulticaster, with this control as sender.
    /// </summary>
    [DefaultEvent("ImageSnaped"), AxHost.ClsidAttribute("{A9632CBF-48B9-11D3-990E-0060082C35E6}"), DesignTimeVisible(true)]
    public class AxCVimage : AxHost
    {
        /// <summary>
        /// This field stays null until AttachInterfaces sets it, and it stays null if the cast
        /// there throws.
        /// </summary>
        private CVIMAGELib._DCVimage ocx;
        /// <summary>
        /// Holding the sink here keeps it referenced by this control while the connection point
        /// calls it.
        /// </summary>
        private AxCVimageEventMulticaster eventMulticaster;
        /// <summary>
        /// This field is null if CreateSink has not run or failed before assigning it.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// The CLSID given to AxHost matches the ClsidAttribute on the class.
        /// </summary>
        public AxCVimage() : base("A9632CBF-48B9-11D3-990E-0060082C35E6")
        {
        }

        /// <summary>
        /// Handle of the image held by the control, as an int.
        /// </summary>
        [DispId(1), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int Image
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Image", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Image;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Image", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Image = value;
            }
        }

        /// <summary>
        /// True while the control grabs images continuously; each new image raises ImageSnaped.
        /// </summary>
        [DispId(2), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool Grab
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Grab", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Grab;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Grab", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Grab = value;
            }
        }

        /// <summary>
        /// Each event here is raised only from its RaiseOn method at the end of the class.
        /// StartOfLine, EndOfLine, NextPixel and CVCError carry their own argument types, while
        /// ImageSnaped and ImageUpdated use plain EventArgs.
        /// </summary>
        public event _DCVimageEvents_StartOfLineEventHandler StartOfLine;
        public event _DCVimageEvents_EndOfLineEventHandler EndOfLine;
        public event _DCVimageEvents_NextPixelEventHandler NextPixel;
        public event _DCVimageEvents_CVCErrorEventHandler CVCError;
        /// <summary>
        /// ImageSnaped is the DefaultEvent, so double-clicking the control in the designer creates
        /// a handler for it.
        /// </summary>
        public event EventHandler ImageSnaped;
        public event EventHandler ImageUpdated;

        /// <summary>
        /// The file name is passed to the control as given, and the control's bool result is
        /// returned as is.
        /// </summary>
        public virtual bool LoadImage(string filename)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("LoadImage", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LoadImage(filename);
        }

        /// <summary>
        /// The three strings reach the control unchanged, in this order: defaultPath, titel,
        /// filter.
        /// </summary>
        public virtual bool SaveImageByUserDialog(string defaultPath, string titel, string filter)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SaveImageByUserDialog", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SaveImageByUserDialog(defaultPath, titel, filter);
        }

        /// <summary>
        /// Connects the multicaster to the control's event connection point. Any failure is
        /// swallowed, so the host still loads but its events never fire.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxCVimageEventMulticaster(this);
                // The cookie uses ocx to find the _DCVimageEvents connection point. Any failure
                // ends in the empty catch, and no events arrive after that.
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(CVIMAGELib._DCVimageEvents));
            }
            catch (Exception)
            {
            }
        }

        protected override void DetachSink()
        {
            try
            {
                // If CreateSink failed, cookie is null; the resulting exception is swallowed
                // together with any error from Disconnect.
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
                // If the created object does not implement _DCVimage, the cast throws and ocx
                // stays null.
                this.ocx = (CVIMAGELib._DCVimage) this.GetOcx();
            }
            catch (Exception)
            {
            }
        }

        // Called by the multicaster; an event with no handler is dropped.
        internal void RaiseOnStartOfLine(object sender, _DCVimageEvents_StartOfLineEvent e) { if (this.StartOfLine != null) this.StartOfLine(sender, e); }
        /// <summary>
        /// Like RaiseOnStartOfLine, each of these passes sender and e on unchanged and runs the
        /// handlers synchronously before returning to the multicaster.
        /// </summary>
        internal void RaiseOnEndOfLine(object sender, _DCVimageEvents_EndOfLineEvent e) { if (this.EndOfLine != null) this.EndOfLine(sender, e); }
        internal void RaiseOnNextPixel(object sender, _DCVimageEvents_NextPixelEvent e) { if (this.NextPixel != null) this.NextPixel(sender, e); }
        internal void RaiseOnCVCError(object sender, _DCVimageEvents_CVCErrorEvent e) { if (this.CVCError != null) this.CVCError(sender, e); }
        internal void RaiseOnImageSnaped(object sender, EventArgs e) { if (this.ImageSnaped != null) this.ImageSnaped(sender, e); }
        internal void RaiseOnImageUpdated(object sender, EventArgs e) { if (this.ImageUpdated != null) this.ImageUpdated(sender, e); }
    }
}
