/*
 * Declares the event dispinterface the display control fires through its connection point, one
 * method per event. The control invokes the sink's methods by DispId, so each DispId and parameter
 * list must match what the control sends; a wrong id routes the call to another event or to none.
 * AxCVdisplay.CreateSink passes this type to ConnectionPointCookie, which looks up the connection
 * point by this interface's Guid.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CVDISPLAYLib
{
    /// <summary>
    /// Source interface of the display control; AxCVdisplayEventMulticaster implements it and is
    /// advised on the control's connection point. The mouse, key and click events carry the
    /// standard stock-event DispIds (-600 to -607).
    /// </summary>
    [ComImport]
    [Guid("BA4A8EA6-5D34-4D26-A5AE-DCE333810802")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DCVdisplayEvents
    {
        /// <summary>
        /// The control's own events take ids 1 to 22 with no gaps, one per event.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ImageUpdated();

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AreaDrag();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AreaDraged();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RectDrag();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RectDraged();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CSChanged();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CSClicked();

        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void EndDraw();

        /// <summary>
        /// LabelClicked through OverlayObjectDraged, apart from UserPaint, CVCError and
        /// LayoutChanged, each take a single int ID. The Click, Drag and Draged events for labels,
        /// user objects and overlay objects all share this shape.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void LabelClicked(int ID);

        [DispId(10)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void LabelDrag(int ID);

        [DispId(11)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void LabelDraged(int ID);

        [DispId(12)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UserObjectClick(int ID);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UserObjectDrag(int ID);

        [DispId(14)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UserObjectDraged(int ID);

        /// <summary>
        /// Vertices and hDC arrive as plain ints, so the interop layer passes them as numbers, not
        /// as an array or a handle. Dragging arrives as a bool.
        /// </summary>
        [DispId(15)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UserPaint(int ID, int NumVertices, int Vertices, bool Dragging, int hDC);

        /// <summary>
        /// ErrorString is marshaled as a BSTR. Continue is passed by reference, so a value the sink
        /// writes to it goes back to the control when the call returns.
        /// </summary>
        [DispId(16)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CVCError(CVIMAGELib.ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorString, ref bool Continue);

        [DispId(17)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OverlayObjectClick(int ID);

        [DispId(18)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OverlayObjectDrag(int ID);

        [DispId(19)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OverlayObjectDraged(int ID);

        [DispId(20)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void LayoutChanged();

        /// <summary>
        /// RubberDrag and RubberDragged share one signature: two end points as four ints, plus
        /// Distance and Angle as doubles.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RubberDrag(int x0, int y0, int x1, int y1, double Distance, double Angle);

        [DispId(22)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RubberDragged(int x0, int y0, int x1, int y1, double Distance, double Angle);

        /// <summary>
        /// The stock ids map as follows: -600 is click and -601 is double click. -602 to -604 are
        /// key down, key press and key up. -605 to -607 are mouse down, mouse move and mouse up.
        /// </summary>
        [DispId(-600)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Click();

        [DispId(-601)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DblClick();

        /// <summary>
        /// KeyCode is by reference, so a sink can replace it and the control receives the new
        /// value; Shift is passed by value.
        /// </summary>
        [DispId(-602)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void KeyDown(ref short KeyCode, short Shift);

        /// <summary>
        /// KeyAscii is also by reference and is written back to the control after the call.
        /// </summary>
        [DispId(-603)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void KeyPress(ref short KeyAscii);

        [DispId(-604)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void KeyUp(ref short KeyCode, short Shift);

        /// <summary>
        /// MouseDown, MouseMove and MouseUp share this signature: Button and Shift as shorts, the
        /// position as int x and y.
        /// </summary>
        [DispId(-605)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MouseDown(short Button, short Shift, int x, int y);

        [DispId(-606)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MouseMove(short Button, short Shift, int x, int y);

        [DispId(-607)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MouseUp(short Button, short Shift, int x, int y);
    }
}
