/*
 * Adapts the CVDISPLAYLib display control's event interface to .NET events.
 * AxCVdisplayEventMulticaster implements CVDISPLAYLib._DCVdisplayEvents. Each of its methods packs
 * the arguments of one COM callback into a new argument object. That object is either a plain
 * System.EventArgs or one of the _DCVdisplayEvents_*Event classes declared here. The method hands
 * it to the matching RaiseOn method of the AxCVdisplay the multicaster was built with, passing
 * that same AxCVdisplay as sender. For KeyDown, KeyPress, KeyUp and CVCError, field values left in
 * the argument object after the RaiseOn call returns are written back through ref parameters, so
 * data flows both ways.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AxCVDISPLAYLib
{
    /// <summary>
    /// Each delegate pairs one argument class below with a System.Object sender, and the
    /// multicaster always passes its AxCVdisplay as that sender. Callbacks with no arguments are
    /// raised with System.EventArgs and have no delegate of their own here.
    /// </summary>
    public delegate void _DCVdisplayEvents_KeyDownEventHandler(System.Object sender, _DCVdisplayEvents_KeyDownEvent e);
    public delegate void _DCVdisplayEvents_KeyPressEventHandler(System.Object sender, _DCVdisplayEvents_KeyPressEvent e);
    public delegate void _DCVdisplayEvents_KeyUpEventHandler(System.Object sender, _DCVdisplayEvents_KeyUpEvent e);
    public delegate void _DCVdisplayEvents_LabelClickedEventHandler(System.Object sender, _DCVdisplayEvents_LabelClickedEvent e);
    public delegate void _DCVdisplayEvents_LabelDragEventHandler(System.Object sender, _DCVdisplayEvents_LabelDragEvent e);
    public delegate void _DCVdisplayEvents_LabelDragedEventHandler(System.Object sender, _DCVdisplayEvents_LabelDragedEvent e);
    public delegate void _DCVdisplayEvents_MouseDownEventHandler(System.Object sender, _DCVdisplayEvents_MouseDownEvent e);
    public delegate void _DCVdisplayEvents_MouseMoveEventHandler(System.Object sender, _DCVdisplayEvents_MouseMoveEvent e);
    public delegate void _DCVdisplayEvents_MouseUpEventHandler(System.Object sender, _DCVdisplayEvents_MouseUpEvent e);
    public delegate void _DCVdisplayEvents_OverlayObjectClickEventHandler(System.Object sender, _DCVdisplayEvents_OverlayObjectClickEvent e);
    public delegate void _DCVdisplayEvents_OverlayObjectDragEventHandler(System.Object sender, _DCVdisplayEvents_OverlayObjectDragEvent e);
    public delegate void _DCVdisplayEvents_OverlayObjectDragedEventHandler(System.Object sender, _DCVdisplayEvents_OverlayObjectDragedEvent e);
    public delegate void _DCVdisplayEvents_RubberDragEventHandler(System.Object sender, _DCVdisplayEvents_RubberDragEvent e);
    public delegate void _DCVdisplayEvents_RubberDraggedEventHandler(System.Object sender, _DCVdisplayEvents_RubberDraggedEvent e);
    public delegate void _DCVdisplayEvents_UserObjectClickEventHandler(System.Object sender, _DCVdisplayEvents_UserObjectClickEvent e);
    public delegate void _DCVdisplayEvents_UserObjectDragEventHandler(System.Object sender, _DCVdisplayEvents_UserObjectDragEvent e);
    public delegate void _DCVdisplayEvents_UserObjectDragedEventHandler(System.Object sender, _DCVdisplayEvents_UserObjectDragedEvent e);
    public delegate void _DCVdisplayEvents_UserPaintEventHandler(System.Object sender, _DCVdisplayEvents_UserPaintEvent e);
    public delegate void _DCVdisplayEvents_CVCErrorEventHandler(System.Object sender, _DCVdisplayEvents_CVCErrorEvent e);

    /// <summary>
    /// Carries the iD of the LabelClicked callback exactly as the COM side passed it. Nothing here
    /// checks or looks up the number.
    /// </summary>
    public class _DCVdisplayEvents_LabelClickedEvent
    {
        public int iD;

        #region _DCVdisplayEvents_LabelClickedEvent Constructor

        public _DCVdisplayEvents_LabelClickedEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Argument for KeyDown. Only keyCode is copied back to the COM caller after the event is
    /// raised, so a value stored in shift never reaches the control.
    /// </summary>
    public class _DCVdisplayEvents_KeyDownEvent
    {
        public short keyCode;
        public short shift;

        #region _DCVdisplayEvents_KeyDownEvent Constructor

        public _DCVdisplayEvents_KeyDownEvent(short keyCode, short shift)
        {
            this.keyCode = keyCode;
            this.shift = shift;
        }

        #endregion
    }

    /// <summary>
    /// Argument for KeyPress. After the event is raised, keyAscii is written back to the caller's
    /// ref parameter, so a value stored here during raising reaches the control.
    /// </summary>
    public class _DCVdisplayEvents_KeyPressEvent
    {
        public short keyAscii;

        #region _DCVdisplayEvents_KeyPressEvent Constructor

        public _DCVdisplayEvents_KeyPressEvent(short keyAscii)
        {
            this.keyAscii = keyAscii;
        }

        #endregion
    }

    /// <summary>
    /// Argument for KeyUp, with the same rule as KeyDown: keyCode goes back to the caller and shift
    /// does not.
    /// </summary>
    public class _DCVdisplayEvents_KeyUpEvent
    {
        public short keyCode;
        public short shift;

        #region _DCVdisplayEvents_KeyUpEvent Constructor

        public _DCVdisplayEvents_KeyUpEvent(short keyCode, short shift)
        {
            this.keyCode = keyCode;
            this.shift = shift;
        }

        #endregion
    }

    /// <summary>
    /// Holds button, shift and the x, y position as received. Unlike the key events, MouseDown
    /// copies nothing back, so changing these fields does not affect the control.
    /// </summary>
    public class _DCVdisplayEvents_MouseDownEvent
    {
        public short button;
        public short shift;
        public int x;
        public int y;

        #region _DCVdisplayEvents_MouseDownEvent Constructor

        public _DCVdisplayEvents_MouseDownEvent(short button, short shift, int x, int y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }

        #endregion
    }

    /// <summary>
    /// Same fields and one-way flow as MouseDownEvent, built by the MouseUp callback.
    /// </summary>
    public class _DCVdisplayEvents_MouseUpEvent
    {
        public short button;
        public short shift;
        public int x;
        public int y;

        #region _DCVdisplayEvents_MouseUpEvent Constructor

        public _DCVdisplayEvents_MouseUpEvent(short button, short shift, int x, int y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }

        #endregion
    }

    /// <summary>
    /// Built by the LabelDrag callback with the iD as received.
    /// </summary>
    public class _DCVdisplayEvents_LabelDragEvent
    {
        public int iD;

        #region _DCVdisplayEvents_LabelDragEvent Constructor

        public _DCVdisplayEvents_LabelDragEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Its fields match LabelDragEvent, but it is a separate type, so each delegate accepts only
    /// the argument of its own event.
    /// </summary>
    public class _DCVdisplayEvents_LabelDragedEvent
    {
        public int iD;

        #region _DCVdisplayEvents_LabelDragedEvent Constructor

        public _DCVdisplayEvents_LabelDragedEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Carries the iD from UserObjectClick unchanged.
    /// </summary>
    public class _DCVdisplayEvents_UserObjectClickEvent
    {
        public int iD;

        #region _DCVdisplayEvents_UserObjectClickEvent Constructor

        public _DCVdisplayEvents_UserObjectClickEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Carries the iD from UserObjectDrag unchanged.
    /// </summary>
    public class _DCVdisplayEvents_UserObjectDragEvent
    {
        public int iD;

        #region _DCVdisplayEvents_UserObjectDragEvent Constructor

        public _DCVdisplayEvents_UserObjectDragEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Carries the iD from UserObjectDraged unchanged. It is a distinct type from
    /// UserObjectDragEvent despite the identical field.
    /// </summary>
    public class _DCVdisplayEvents_UserObjectDragedEvent
    {
        public int iD;

        #region _DCVdisplayEvents_UserObjectDragedEvent Constructor

        public _DCVdisplayEvents_UserObjectDragedEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Built on every MouseMove callback with the same four values as the button events. Nothing is
    /// returned to the control.
    /// </summary>
    public class _DCVdisplayEvents_MouseMoveEvent
    {
        public short button;
        public short shift;
        public int x;
        public int y;

        #region _DCVdisplayEvents_MouseMoveEvent Constructor

        public _DCVdisplayEvents_MouseMoveEvent(short button, short shift, int x, int y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }

        #endregion
    }

    /// <summary>
    /// All five values are copied verbatim from UserPaint. vertices and hDC arrive as plain int
    /// values and are neither converted nor dereferenced here, and numVertices is not checked
    /// against anything.
    /// </summary>
    public class _DCVdisplayEvents_UserPaintEvent
    {
        public int iD;
        public int numVertices;
        public int vertices;
        public bool dragging;
        public int hDC;

        #region _DCVdisplayEvents_UserPaintEvent Constructor

        public _DCVdisplayEvents_UserPaintEvent(int iD, int numVertices, int vertices, bool dragging, int hDC)
        {
            this.iD = iD;
            this.numVertices = numVertices;
            this.vertices = vertices;
            this.dragging = dragging;
            this.hDC = hDC;
        }

        #endregion
    }

    public class _DCVdisplayEvents_CVCErrorEvent
    {
        public CVIMAGELib.ErrorCode errorCode;
        public string errorString;
        public bool @continue;

        #region _DCVdisplayEvents_CVCErrorEvent Constructor

        public _DCVdisplayEvents_CVCErrorEvent(CVIMAGELib.ErrorCode errorCode, string errorString, bool @continue)
        {
            this.errorCode = errorCode;
            this.errorString = errorString;
            this.@continue = @continue;
        }

        #endregion
    }

    /// <summary>
    /// Carries the iD from OverlayObjectClick unchanged.
    /// </summary>
    public class _DCVdisplayEvents_OverlayObjectClickEvent
    {
        public int iD;

        #region _DCVdisplayEvents_OverlayObjectClickEvent Constructor

        public _DCVdisplayEvents_OverlayObjectClickEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Carries the iD from OverlayObjectDrag unchanged.
    /// </summary>
    public class _DCVdisplayEvents_OverlayObjectDragEvent
    {
        public int iD;

        #region _DCVdisplayEvents_OverlayObjectDragEvent Constructor

        public _DCVdisplayEvents_OverlayObjectDragEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Carries the iD from OverlayObjectDraged unchanged.
    /// </summary>
    public class _DCVdisplayEvents_OverlayObjectDragedEvent
    {
        public int iD;

        #region _DCVdisplayEvents_OverlayObjectDragedEvent Constructor

        public _DCVdisplayEvents_OverlayObjectDragedEvent(int iD)
        {
            this.iD = iD;
        }

        #endregion
    }

    /// <summary>
    /// Holds two end points plus distance and angle, all supplied by the COM caller. distance and
    /// angle are not computed from the coordinates here, so they are whatever the control reports.
    /// </summary>
    public class _DCVdisplayEvents_RubberDragEvent
    {
        public int x0;
        public int y0;
        public int x1;
        public int y1;
        public double distance;
        public double angle;

        #region _DCVdisplayEvents_RubberDragEvent Constructor

        public _DCVdisplayEvents_RubberDragEvent(int x0, int y0, int x1, int y1, double distance, double angle)
        {
            this.x0 = x0;
            this.y0 = y0;
            this.x1 = x1;
            this.y1 = y1;
            this.distance = distance;
            this.angle = angle;
        }

        #endregion
    }

    /// <summary>
    /// Same fields as RubberDragEvent, filled by the RubberDragged callback, with the same rule
    /// that distance and angle come from the caller.
    /// </summary>
    public class _DCVdisplayEvents_RubberDraggedEvent
    {
        public int x0;
        public int y0;
        public int x1;
        public int y1;
        public double distance;
        public double angle;

        #region _DCVdisplayEvents_RubberDraggedEvent Constructor

        public _DCVdisplayEvents_RubberDraggedEvent(int x0, int y0, int x1, int y1, double distance, double angle)
        {
            this.x0 = x0;
            this.y0 = y0;
            this.x1 = x1;
            this.y1 = y1;
            this.distance = distance;
            this.angle = angle;
        }

        #endregion
    }

    /// <summary>
    /// 
    ///	Multicaster for custom events used by the control.
    /// 
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxCVdisplayEventMulticaster : CVDISPLAYLib._DCVdisplayEvents
    {
        /// <summary>
        /// The control that every callback is routed to and reported as sender. It is set once in
        /// the constructor and never reassigned, so one multicaster serves exactly one AxCVdisplay.
        /// </summary>
        private AxCVdisplay parent;
        
        public AxCVdisplayEventMulticaster(AxCVdisplay parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Parameterless callbacks like this one create a fresh EventArgs on each call and forward
        /// it to the matching RaiseOn method on parent.
        /// </summary>
        public virtual void ImageUpdated()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnImageUpdated(this.parent, e);
        }
        
        public virtual void AreaDrag()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnAreaDrag(this.parent, e);
        }
        
        public virtual void AreaDraged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnAreaDraged(this.parent, e);
        }

        public virtual void RectDrag()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnRectDrag(this.parent, e);
        }
        
        public virtual void RectDraged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnRectDraged(this.parent, e);
        }
        
        public virtual void CSChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnCSChanged(this.parent, e);
        }
        
        public virtual void CSClicked()
        {
			System.EventArgs e = new System.EventArgs();
            parent.RaiseOnCSClicked(this.parent, e);
        }
        
        public virtual void EndDraw()
        {
			System.EventArgs e = new System.EventArgs();
            parent.RaiseOnEndDraw(this.parent, e);
        }
        
        /// <summary>
        /// Wraps the iD in a new LabelClickedEvent per call; no argument object is reused between
        /// callbacks.
        /// </summary>
        public virtual void LabelClicked(int iD)
        {
            _DCVdisplayEvents_LabelClickedEvent e = new _DCVdisplayEvents_LabelClickedEvent(iD);
            parent.RaiseOnLabelClicked(this.parent, e);
        }
        
        /// <summary>
        /// Forwards to RaiseOnClickEvent rather than a RaiseOnClick method, following the naming
        /// the parent exposes.
        /// </summary>
        public virtual void Click()
        {
			System.EventArgs e = new System.EventArgs();
            parent.RaiseOnClickEvent(this.parent, e);
        }

        public virtual void DblClick()
        {
			System.EventArgs e = new System.EventArgs();
            parent.RaiseOnDblClick(this.parent, e);
        }

        /// <summary>
        /// Worked example: the control calls with keyCode 65 and shift 1, so e starts as (65, 1).
        /// If e.keyCode holds 0 when RaiseOnKeyDownEvent returns, the assignment below sets the ref
        /// keyCode to 0 and the control receives 0. shift is passed by value, so a change to
        /// e.shift is dropped.
        /// </summary>
        public virtual void KeyDown(ref short keyCode, short shift)
        {
            _DCVdisplayEvents_KeyDownEvent e = new _DCVdisplayEvents_KeyDownEvent(keyCode, shift);
            parent.RaiseOnKeyDownEvent(this.parent, e);

            // This must run after the raise. Copying any earlier would hand back the original code
            // and discard whatever was stored in e.keyCode while the event was raised.
            keyCode = e.keyCode;
        }

        /// <summary>
        /// Same round trip as KeyDown, with keyAscii as the single ref value. It goes out in e and
        /// comes back from e.keyAscii after RaiseOnKeyPressEvent returns.
        /// </summary>
        public virtual void KeyPress(ref short keyAscii)
        {
            _DCVdisplayEvents_KeyPressEvent e = new _DCVdisplayEvents_KeyPressEvent(keyAscii);
            parent.RaiseOnKeyPressEvent(this.parent, e);

            keyAscii = e.keyAscii;
        }

        /// <summary>
        /// Mirrors KeyDown: keyCode is written back from e after RaiseOnKeyUpEvent, and shift is
        /// one-way.
        /// </summary>
        public virtual void KeyUp(ref short keyCode, short shift)
        {
            _DCVdisplayEvents_KeyUpEvent e = new _DCVdisplayEvents_KeyUpEvent(keyCode, shift);
            parent.RaiseOnKeyUpEvent(this.parent, e);

            keyCode = e.keyCode;
        }

        /// <summary>
        /// No ref parameters here, so the event object is discarded after the raise and nothing
        /// flows back to the control.
        /// </summary>
        public virtual void MouseDown(short button, short shift, int x, int y)
        {
            _DCVdisplayEvents_MouseDownEvent e = new _DCVdisplayEvents_MouseDownEvent(button, shift, x, y);
            parent.RaiseOnMouseDownEvent(this.parent, e);
        }

        public virtual void MouseUp(short button, short shift, int x, int y)
        {
            _DCVdisplayEvents_MouseUpEvent e = new _DCVdisplayEvents_MouseUpEvent(button, shift, x, y);
            parent.RaiseOnMouseUpEvent(this.parent, e);
        }

        public virtual void LabelDrag(int iD)
        {
            _DCVdisplayEvents_LabelDragEvent e = new _DCVdisplayEvents_LabelDragEvent(iD);
            parent.RaiseOnLabelDrag(this.parent, e);
        }

        public virtual void LabelDraged(int iD)
        {
            _DCVdisplayEvents_LabelDragedEvent e = new _DCVdisplayEvents_LabelDragedEvent(iD);
            parent.RaiseOnLabelDraged(this.parent, e);
        }

        public virtual void UserObjectClick(int iD)
        {
            _DCVdisplayEvents_UserObjectClickEvent e = new _DCVdisplayEvents_UserObjectClickEvent(iD);
            parent.RaiseOnUserObjectClick(this.parent, e);
        }

        public virtual void UserObjectDrag(int iD)
        {
            _DCVdisplayEvents_UserObjectDragEvent e = new _DCVdisplayEvents_UserObjectDragEvent(iD);
            parent.RaiseOnUserObjectDrag(this.parent, e);
        }

        public virtual void UserObjectDraged(int iD)
        {
            _DCVdisplayEvents_UserObjectDragedEvent e = new _DCVdisplayEvents_UserObjectDragedEvent(iD);
            parent.RaiseOnUserObjectDraged(this.parent, e);
        }

        /// <summary>
        /// Called for pointer motion with the same argument layout as MouseDown and MouseUp, and
        /// likewise returns nothing to the caller.
        /// </summary>
        public virtual void MouseMove(short button, short shift, int x, int y)
        {
            _DCVdisplayEvents_MouseMoveEvent e = new _DCVdisplayEvents_MouseMoveEvent(button, shift, x, y);
            parent.RaiseOnMouseMoveEvent(this.parent, e);
        }

        /// <summary>
        /// Passes numVertices, vertices and hDC through as plain integers without interpreting
        /// them.
        /// </summary>
        public virtual void UserPaint(int iD, int numVertices, int vertices, bool dragging, int hDC)
        {
            _DCVdisplayEvents_UserPaintEvent e = new _DCVdisplayEvents_UserPaintEvent(iD, numVertices, vertices, dragging, hDC);
            parent.RaiseOnUserPaint(this.parent, e);
        }

        public virtual void CVCError(CVIMAGELib.ErrorCode errorCode, string errorString, ref bool @continue)
        {
            _DCVdisplayEvents_CVCErrorEvent e = new _DCVdisplayEvents_CVCErrorEvent(errorCode, errorString, @continue);
            parent.RaiseOnCVCError(this.parent, e);

            // Must follow the raise so the value returned to the control reflects e after the
            // event, not the value passed in.
            @continue = e.@continue;
        }

        public virtual void OverlayObjectClick(int iD)
        {
            _DCVdisplayEvents_OverlayObjectClickEvent e = new _DCVdisplayEvents_OverlayObjectClickEvent(iD);
            parent.RaiseOnOverlayObjectClick(this.parent, e);
        }

        public virtual void OverlayObjectDrag(int iD)
        {
            _DCVdisplayEvents_OverlayObjectDragEvent e = new _DCVdisplayEvents_OverlayObjectDragEvent(iD);
            parent.RaiseOnOverlayObjectDrag(this.parent, e);
        }

        public virtual void OverlayObjectDraged(int iD)
        {
            _DCVdisplayEvents_OverlayObjectDragedEvent e = new _DCVdisplayEvents_OverlayObjectDragedEvent(iD);
            parent.RaiseOnOverlayObjectDraged(this.parent, e);
        }

        /// <summary>
        /// Forwards with a fresh EventArgs, like the other argument-free callbacks.
        /// </summary>
        public virtual void LayoutChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnLayoutChanged(this.parent, e);
        }

        /// <summary>
        /// Copies all six values into a new RubberDragEvent. distance and angle are passed on as
        /// received, not derived from x0, y0, x1 and y1.
        /// </summary>
        public virtual void RubberDrag(int x0, int y0, int x1, int y1, double distance, double angle)
        {
            _DCVdisplayEvents_RubberDragEvent e = new _DCVdisplayEvents_RubberDragEvent(x0, y0, x1, y1, distance, angle);
            parent.RaiseOnRubberDrag(this.parent, e);
        }

        /// <summary>
        /// Same six values as RubberDrag, wrapped in the separate RubberDraggedEvent type and sent
        /// to RaiseOnRubberDragged.
        /// </summary>
        public virtual void RubberDragged(int x0, int y0, int x1, int y1, double distance, double angle)
        {
            _DCVdisplayEvents_RubberDraggedEvent e = new _DCVdisplayEvents_RubberDraggedEvent(x0, y0, x1, y1, distance, angle);
            parent.RaiseOnRubberDragged(this.parent, e);
        }
    }
}
