/*
 * Relays events from the COM image control to its Windows Forms wrapper. The multicaster
 * implements the control's event interface and packs each call's arguments into an event object.
 * It then calls the matching raise method on its parent and copies any by-reference values back
 * from that object, so handlers can change what the control receives. The delegates give handlers
 * their signatures.
 */
namespace AxCVIMAGELib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class _DCVimageEvents_CVCErrorEvent
    {
        public CVIMAGELib.ErrorCode errorCode;
        public string errorString;
        public bool @continue;

        public _DCVimageEvents_CVCErrorEvent(CVIMAGELib.ErrorCode errorCode, string errorString, bool @continue)
        {
            this.errorCode = errorCode;
            this.errorString = errorString;
            this.@continue = @continue;
        }
    }

    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated for COM, so COM reaches this
    /// object only through the event interface it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxCVimageEventMulticaster : CVIMAGELib._DCVimageEvents
    {
        /// <summary>
        /// Set once in the constructor; every event is raised on this object, which is also passed
        /// as the sender.
        /// </summary>
        private AxCVimage parent;

        public AxCVimageEventMulticaster(AxCVimage parent)
        {
            this.parent = parent;
        }

        public virtual void StartOfLine(int linesToDo, ref bool cancel)
        {
            _DCVimageEvents_StartOfLineEvent e = new _DCVimageEvents_StartOfLineEvent(linesToDo, cancel);
            this.parent.RaiseOnStartOfLine(this.parent, e);
            // Copied back after raising so a handler that sets e.cancel to true returns true
            // through the ref parameter; without this line the change would be lost.
            cancel = e.cancel;
        }

        public virtual void EndOfLine(int linesToDo, ref bool cancel)
        {
            _DCVimageEvents_EndOfLineEvent e = new _DCVimageEvents_EndOfLineEvent(linesToDo, cancel);
            this.parent.RaiseOnEndOfLine(this.parent, e);
            cancel = e.cancel;
        }

        public virtual void NextPixel(int plane, int x, int y, ref int value, ref bool cancel)
        {
            _DCVimageEvents_NextPixelEvent e = new _DCVimageEvents_NextPixelEvent(plane, x, y, value, cancel);
            this.parent.RaiseOnNextPixel(this.parent, e);
            // Written back as well, so a handler can replace the pixel: setting e.value to 0 makes
            // the caller's value 0.
            value = e.value;
            cancel = e.cancel;
        }

        public virtual void CVCError(CVIMAGELib.ErrorCode errorCode, string errorString, ref bool @continue)
        {
            _DCVimageEvents_CVCErrorEvent e = new _DCVimageEvents_CVCErrorEvent(errorCode, errorString, @continue);
            this.parent.RaiseOnCVCError(this.parent, e);
            @continue = e.@continue;
        }

        public virtual void ImageSnaped()
        {
            // These two events carry no data, so a plain EventArgs is raised and nothing is copied
            // back.
            EventArgs e = new EventArgs();
            this.parent.RaiseOnImageSnaped(this.parent, e);
        }

        public virtual void ImageUpdated()
        {
            EventArgs e = new EventArgs();
            this.parent.RaiseOnImageUpdated(this.parent, e);
        }
    }

    public delegate void _DCVimageEvents_CVCErrorEventHandler(object sender, _DCVimageEvents_CVCErrorEvent e);

    public delegate void _DCVimageEvents_EndOfLineEventHandler(object sender, _DCVimageEvents_EndOfLineEvent e);

    public delegate void _DCVimageEvents_NextPixelEventHandler(object sender, _DCVimageEvents_NextPixelEvent e);

    public delegate void _DCVimageEvents_StartOfLineEventHandler(object sender, _DCVimageEvents_StartOfLineEvent e);
}
