/*
 * Declares the managed COM bindings for a 3D viewer control: a dispatch interface for camera
 * control, overlay objects (labels, point markers, area markers, point clouds) and selection, plus
 * an events interface and a matching delegate. Each member is reached through IDispatch by its
 * DispId rather than by vtable slot, so the numbers and GUIDs must match the control's type
 * library. Overlays share one pattern: add with a caller-chosen id, then test, query, modify or
 * remove by that id. Point clouds and rendered images cross the boundary as 64-bit values rather
 * than COM objects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CVCore3DViewerLib;

namespace CVCore3DViewerLib
{
    /// <summary>
    /// The GUID and the IDispatch interface type tie this declaration to the control's dispatch
    /// interface; the runtime supplies every member body, so changing a signature or DispId here
    /// only alters how calls are marshalled and can make them fail at run time.
    /// </summary>
    [ComImport()]
    [Guid("2F820AED-1F7E-4DA9-9969-FAA0B15DC7CC")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DCVCore3DViewer
    {
        /// <summary>
        /// DispIds are the binding contract: reordering members is harmless, but changing a number
        /// sends the call to a different member of the control.
        /// </summary>
        [DispId(1)]
        Core3DViewerInteractorMode InteractorMode { get; set; }

        [DispId(3)]
        bool ShowAxes { get; set; }

        /// <summary>
        /// Negative ids here and on BorderStyle and AboutBox are the standard OLE stock dispatch
        /// ids, so hosts can treat these as the usual Enabled, BorderStyle and AboutBox members.
        /// </summary>
        [DispId(-514)]
        bool Enabled { get; set; }

        [DispId(-504)]
        short BorderStyle { get; set; }

        [DispId(8)]
        bool ShowCuttingPlane { get; set; }

        [DispId(27)]
        bool ShowSelectorBox { get; set; }

        /// <summary>
        /// Read-only counts; each pairs with the matching Get...Id method below to walk the objects
        /// by position.
        /// </summary>
        [DispId(29)]
        int NumLabels { get; }

        [DispId(30)]
        int NumPointMarkers { get; }

        [DispId(31)]
        int NumPointClouds { get; }

        [DispId(32)]
        int NumAreaMarkers { get; }

        [DispId(42)]
        bool ShowSelectorBoxExtent { get; set; }

        [DispId(43)]
        bool ShowContextMenu { get; set; }

        /// <summary>
        /// InternalCall with MethodCodeType.Runtime marks a body supplied by the COM interop
        /// runtime, as on every method below; there is no managed implementation to step into.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AboutBox();

        /// <summary>
        /// Elevation, roll, azimuth and zoom each take one number and change the camera;
        /// ResetCamera takes none.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetCameraElevation(double angle);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetCameraRoll(double angle);

        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ResetCamera();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetCameraAzimuth(double angle);

        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetCameraZoom(double factor);

        /// <summary>
        /// Places 2D text at x, y; the id is what HasLabel and RemoveLabel later use. The color
        /// here is a plain int, while markers and clouds use the OLE_COLOR alias.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddLabel([MarshalAs(UnmanagedType.BStr)] string text, int color, int size, double opacity, Core3DViewerHorizontalTextAlignment horAlignment, Core3DViewerVerticalTextAlignment vertAlignment, int id, double x, double y);

        /// <summary>
        /// Has..., Remove... and RemoveAll... exist per object kind; RemoveAllObjects is declared
        /// separately and applies across kinds.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool HasLabel(int id);

        [DispId(11)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveAllLabels();

        [DispId(12)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveLabel(int id);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool HasPointMarker(int id);

        [DispId(14)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemovePointMarker(int id);

        [DispId(15)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveAllPointMarkers();

        [DispId(16)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveAllObjects();

        /// <summary>
        /// Unlike a label, a point marker is positioned in 3D with x, y and z; the color crosses as
        /// an OLE_COLOR value.
        /// </summary>
        [DispId(17)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddPointMarker([In, MarshalAs(UnmanagedType.BStr)] string text, [In, ComAliasName("stdole.OLE_COLOR")] uint color, double size, double opacity, int id, double x, double y, double z, bool reverse);

        [DispId(18)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveAllPointClouds();

        [DispId(19)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemovePointCloud(int id);

        [DispId(20)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool HasPointCloud(int id);

        /// <summary>
        /// The cloud is passed as a 64-bit handle, the same type GetPointCloud returns. It is drawn
        /// in one color, while AddPointCloudVariable maps hue, saturation and value ranges instead;
        /// the bool result reports whether the add succeeded.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool AddPointCloudSolid(long pointCloudHandle, [In, ComAliasName("stdole.OLE_COLOR")] uint color, double opacity, double pointSize, double lineWidth, int id);

        /// <summary>
        /// The rendered image comes back as a 64-bit value, not as a managed bitmap.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        long RenderWindowToImage();

        /// <summary>
        /// FHidden hides the area-marker members from type-library browsers; they stay callable
        /// through this interface like any other member.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(23)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveAllAreaMarkers();

        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(24)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveAreaMarker(int id);

        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(25)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool HasAreaMarker(int id);

        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(26)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddAreaMarker([In, MarshalAs(UnmanagedType.BStr)] string text, [In, ComAliasName("stdole.OLE_COLOR")] uint color, double size, double opacity, int id, double x, double y, double z, double xsize, double ysize, double zrotation, double lineWidth);

        /// <summary>
        /// Writes the selected volume's bounds into the six ref arguments and returns a bool, so
        /// callers must check the result before using them. The bounds use the same order as
        /// OnSelectorBoxMove.
        /// </summary>
        [DispId(28)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetSelectedVolume(ref double xmin, ref double xmax, ref double ymin, ref double ymax, ref double zmin, ref double zmax);

        /// <summary>
        /// Maps a position, counted against NumLabels, to the id that the id-based label methods
        /// expect; the next three methods do the same for their own kinds.
        /// </summary>
        [DispId(33)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetLabelId(int labelNumber);

        [DispId(34)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetPointMarkerId(int pointMarkerNumber);

        [DispId(35)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetPointCloudId(int pointCloudNumber);

        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(36)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetAreaMarkerId(int areaMarkerNumber);

        /// <summary>
        /// Color, opacity, line width and point size each have a setter keyed by cloud id, so one
        /// cloud can be restyled without removing and re-adding it.
        /// </summary>
        [DispId(37)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetPointCloudColor(int id, [In, ComAliasName("stdole.OLE_COLOR")] uint color);

        /// <summary>
        /// The return attribute tags the uint as OLE_COLOR so it round-trips with
        /// SetPointCloudColor.
        /// </summary>
        [DispId(38)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: ComAliasName("stdole.OLE_COLOR")]
        uint GetPointCloudColor(int id);

        [DispId(39)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetPointCloudOpacity(int id, double opacity);

        [DispId(40)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetPointCloudLineWidth(int id, double lineWidth);

        [DispId(41)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetPointCloudPointSize(int id, double pointSize);

        [DispId(44)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        long GetPointCloud(int id);

        [DispId(45)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetPointCloudOpacity(int id);

        [DispId(46)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetPointCloudPointSize(int id);

        [DispId(47)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetPointCloudLineWidth(int id);

        /// <summary>
        /// Takes the same handle and style values as AddPointCloudSolid, but instead of one color
        /// it takes min and max bounds for hue, saturation and value.
        /// </summary>
        [DispId(48)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool AddPointCloudVariable(long pointCloudHandle, double hueMin, double hueMax, double saturationMin, double saturationMax,
        double valueMin, double valueMax, double opacity, double pointSize, double lineWidth, int id);

        /// <summary>
        /// Tells which way a cloud was added, solid or variable, so callers know whether the
        /// LUT-range methods are meaningful for it.
        /// </summary>
        [DispId(49)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Core3DViewerVisualizationMode GetPointCloudVisualizationMode(int id);

        /// <summary>
        /// Replaces the six hue, saturation and value bounds of an existing cloud; the bool reports
        /// whether the viewer accepted them.
        /// </summary>
        [DispId(50)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool SetPointCloudLutRanges(int id, double hueMin, double hueMax, double saturationMin, double saturationMax, double valueMin, double valueMax);

        /// <summary>
        /// Mirrors SetPointCloudLutRanges, writing the current bounds into the ref arguments; check
        /// the bool before reading them.
        /// </summary>
        [DispId(51)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetPointCloudLutRanges(int id, ref double hueMin, ref double hueMax, ref double saturationMin, ref double saturationMax, ref double valueMin, ref double valueMax);

    }

    /// <summary>
    /// Source interface for events raised by the control; its own GUID and DispIds are matched
    /// independently of _DCVCore3DViewer.
    /// </summary>
    [ComImport()]
    [Guid("DA0E064C-E69C-48B0-9346-8DEB4A9CE253")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DCVCore3DViewerEvents
    {
        /// <summary>
        /// Raised with the selector box's new bounds, in the same min/max order as
        /// GetSelectedVolume.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        void OnSelectorBoxMove(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax);
    }

    /// <summary>
    /// Managed handler signature for OnSelectorBoxMove with the same six parameters;
    /// ComVisible(false) keeps it out of the COM type library.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax);
}
