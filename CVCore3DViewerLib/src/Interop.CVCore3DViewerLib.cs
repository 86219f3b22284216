/*
 * Exposes a COM 3D viewer control to managed code through a set of enums, a coclass and the
 * plumbing for its OnSelectorBoxMove event. The coclass's extern members have no managed bodies,
 * so each property or method call goes to the COM object under the dispatch id on it. Subscribing
 * to the event through the provider finds the container's connection point on first use, advises
 * one new sink helper per handler and keeps that helper with its cookie. The COM object then calls
 * the sink, which passes the six box bounds on to the handler. Unsubscribing unadvises the
 * matching sink, and once the last sink is gone the connection point is released, so the next
 * subscription runs Init again.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CVCore3DViewerLib {
    /// <summary>
    /// These values go to and from the control as plain integers through InteractorMode; Undefined
    /// is -1, while the real modes count up from 0.
    /// </summary>
    public enum Core3DViewerInteractorMode {
        InteractorMode_Undefined = -1,
        InteractorMode_JoystickCamera = 0,
        InteractorMode_JoystickActor = 1,
        InteractorMode_TrackballCamera = 2,
        InteractorMode_TrackballActor = 3,
        InteractorMode_Flight = 4
    }
    /// <summary>
    /// GetPointCloudVisualizationMode reports one of these for each cloud; 0 is the undefined
    /// value.
    /// </summary>
    public enum Core3DViewerVisualizationMode {
        VisualizationUndefined = 0,
        VisualizationSolidColor = 1,
        VisualizationColorRange = 2
    }
    /// <summary>
    /// AddLabel takes this as horAlignment, paired with the vertical enum below.
    /// </summary>
    public enum Core3DViewerHorizontalTextAlignment {
        HorizontalAlignmentLeft = 0,
        HorizontalAlignmentCenter = 1,
        HorizontalAlignmentRight = 2
    }
    public enum Core3DViewerVerticalTextAlignment {
        VerticalAlignmentTop = 0,
        VerticalAlignmentCenter = 1,
        VerticalAlignmentBottom = 2
    }
    /// <summary>
    /// One helper exists per subscribed handler; the COM object calls OnSelectorBoxMove on it
    /// through the connection point it was advised on.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DCVCore3DViewerEvents_SinkHelper : _DCVCore3DViewerEvents {
        public _DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler m_OnSelectorBoxMoveDelegate;
        /// <summary>
        /// This is the cookie Advise returned; Unadvise needs it to detach this exact sink and no
        /// other.
        /// </summary>
        public int m_dwCookie;
        public void OnSelectorBoxMove(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax) {
            // add_OnSelectorBoxMove advises the helper before it assigns the delegate, so a
            // callback that arrives in that gap finds null and is dropped rather than throwing.
            if (m_OnSelectorBoxMoveDelegate != null) {
                m_OnSelectorBoxMoveDelegate(xmin, xmax, ymin, ymax, zmin, zmax);
            }
        }
        /// <summary>
        /// The helper starts with cookie 0 and no delegate; add_OnSelectorBoxMove fills both in
        /// after Advise succeeds.
        /// </summary>
        internal _DCVCore3DViewerEvents_SinkHelper() => (m_dwCookie, m_OnSelectorBoxMoveDelegate) = (0, null);
    }
    internal sealed partial class _DCVCore3DViewerEvents_EventProvider : _DCVCore3DViewerEvents_Event, IDisposable {
        /// <summary>
        /// The constructor sets this and Init queries it; it is not released here.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds every advised sink helper; it is null before the first subscription and again
        /// after the last one is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// A null value means the provider is not connected, and add_OnSelectorBoxMove then calls
        /// Init first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        private void Init() {
            IConnectionPoint pCP = null;
            // These 16 bytes form the interface id of the outgoing event interface whose
            // connection point is requested.
            Guid guid = new Guid(new byte[] { 0x4c, 6, 14, 0xda, 0x9c, 230, 0xb0, 0x48, 0x93, 70, 0x8d, 0xeb, 0x4a, 0x9c, 0xe2, 0x53 });
            m_ConnectionPointContainer.FindConnectionPoint(ref guid, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        public void add_OnSelectorBoxMove(_DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler handler) {
            // Locking serializes add and remove, so the sink list and the connection point always
            // change together.
            lock (this) {
                if (this.m_ConnectionPoint == null) {
                    Init();
                }
                _DCVCore3DViewerEvents_SinkHelper sinkHelper = new _DCVCore3DViewerEvents_SinkHelper();
                int cookie = 0;
                // Advise hands the helper to the COM object and returns the cookie needed to
                // unadvise it later.
                this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnSelectorBoxMoveDelegate = handler;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
        }
        public void remove_OnSelectorBoxMove(_DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler handler) {
            lock (this) {
                // A null list means nothing is subscribed, so removing a handler is a no-op.
                if (m_aEventSinkHelpers != null) {
                    // The count is read once before the loop; after a RemoveAt the loop always
                    // breaks, so the stale count is never used to index again.
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++) {
                        _DCVCore3DViewerEvents_SinkHelper sinkHelper = (_DCVCore3DViewerEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        // Delegate equality compares target and method, so a new delegate built
                        // from the same method matches too; each call removes only the first
                        // matching sink.
                        if (sinkHelper.m_OnSelectorBoxMoveDelegate != null && sinkHelper.m_OnSelectorBoxMoveDelegate.Equals(handler)) {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // A count above 1 means other sinks remain. For example, removing one
                            // of 3 sinks leaves 2 and keeps the connection point, while removing
                            // the only sink falls through to the release.
                            if (count > 1) {
                                break;
                            }
                            // Releasing the connection point and nulling both fields returns the
                            // provider to its unconnected state, so a later add calls Init again.
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
        }
        // The add_/remove_ methods above carry out the _DCVCore3DViewerEvents_Event event.
        event _DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler _DCVCore3DViewerEvents_Event.OnSelectorBoxMove {
            add { add_OnSelectorBoxMove(value); }
            remove { remove_OnSelectorBoxMove(value); }
        }
        /// <summary>
        /// The cast throws InvalidCastException if the object does not implement
        /// IConnectionPointContainer; the connection point itself is not looked up until the first
        /// subscription.
        /// </summary>
        public _DCVCore3DViewerEvents_EventProvider(object pContainer) {
            m_ConnectionPointContainer = (IConnectionPointContainer)pContainer;
        }
        public void Dispose() {
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// ComImport with a Guid lets new create the registered COM class; ComSourceInterfaces names
    /// the event interface that its OnSelectorBoxMove event maps to.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("122D77A6-9F5A-426F-9023-6FC2A2758018")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("CVCore3DViewerLib._DCVCore3DViewerEvents\0\0")]
    public class CVCore3DViewerClass : _DCVCore3DViewer, CVCore3DViewer, _DCVCore3DViewerEvents_Event {
        [DispId(1)]
        public virtual extern Core3DViewerInteractorMode InteractorMode { get; set; }
        [DispId(3)]
        public virtual extern bool ShowAxes { get; set; }
        /// <summary>
        /// -514 is the standard COM dispatch id for the stock Enabled property, and -504 below is
        /// the one for BorderStyle.
        /// </summary>
        [DispId(-514)]
        public virtual extern bool Enabled { get; set; }
        [DispId(-504)]
        public virtual extern short BorderStyle { get; set; }
        [DispId(8)]
        public virtual extern bool ShowCuttingPlane { get; set; }
        [DispId(27)]
        public virtual extern bool ShowSelectorBox { get; set; }
        [DispId(29)]
        public virtual extern int NumLabels { get; }
        [DispId(30)]
        public virtual extern int NumPointMarkers { get; }
        [DispId(31)]
        public virtual extern int NumPointClouds { get; }
        [DispId(32)]
        public virtual extern int NumAreaMarkers { get; }
        [DispId(42)]
        public virtual extern bool ShowSelectorBoxExtent { get; set; }
        [DispId(43)]
        public virtual extern bool ShowContextMenu { get; set; }
        public virtual extern event _DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler OnSelectorBoxMove;
        /// <summary>
        /// -552 is the standard COM dispatch id for AboutBox.
        /// </summary>
        [DispId(-552)]
        public virtual extern void AboutBox();
        [DispId(2)]
        public virtual extern void SetCameraElevation(double angle);
        [DispId(4)]
        public virtual extern void SetCameraRoll(double angle);
        [DispId(5)]
        public virtual extern void ResetCamera();
        [DispId(6)]
        public virtual extern void SetCameraAzimuth(double angle);
        [DispId(7)]
        public virtual extern void SetCameraZoom(double factor);
        /// <summary>
        /// The text is marshaled as a BSTR; the caller picks the id, and HasLabel and RemoveLabel
        /// later take that same id.
        /// </summary>
        [DispId(9)]
        public virtual extern void AddLabel([MarshalAs(UnmanagedType.BStr)] string text, int color, int size, double opacity,
            Core3DViewerHorizontalTextAlignment horAlignment, Core3DViewerVerticalTextAlignment vertAlignment, int id, double x, double y);
        [DispId(10)]
        public virtual extern bool HasLabel(int id);
        [DispId(11)]
        public virtual extern void RemoveAllLabels();
        [DispId(12)]
        public virtual extern void RemoveLabel(int id);
        [DispId(13)]
        public virtual extern bool HasPointMarker(int id);
        [DispId(14)]
        public virtual extern void RemovePointMarker(int id);
        [DispId(15)]
        public virtual extern void RemoveAllPointMarkers();
        [DispId(0x10)]
        public virtual extern void RemoveAllObjects();
        /// <summary>
        /// The color is a uint typed as the well-known OLE_COLOR alias, the same form the point
        /// cloud color members use.
        /// </summary>
        [DispId(0x11)]
        public virtual extern void AddPointMarker(
            [MarshalAs(UnmanagedType.BStr)] string text,
            [ComAliasName("stdole.OLE_COLOR")] uint color,
            double size,
            double opacity,
            int id,
            double x,
            double y,
            double z,
            bool reverse);
        [DispId(0x12)]
        public virtual extern void RemoveAllPointClouds();
        [DispId(0x13)]
        public virtual extern void RemovePointCloud(int id);
        [DispId(20)]
        public virtual extern bool HasPointCloud(int id);
        /// <summary>
        /// The cloud is passed as a 64-bit handle value rather than as an object, and the result
        /// tells whether the control accepted it.
        /// </summary>
        [DispId(0x15)]
        public virtual extern bool AddPointCloudSolid(
            long pointCloudHandle,
            [ComAliasName("stdole.OLE_COLOR")] uint color,
            double opacity,
            double pointSize,
            double lineWidth,
            int id);
        [DispId(0x16)]
        public virtual extern long RenderWindowToImage();
        /// <summary>
        /// FHidden keeps the area marker members out of type library browsers; they can still be
        /// called from code.
        /// </summary>
        [DispId(0x17), TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void RemoveAllAreaMarkers();
        [DispId(0x18), TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void RemoveAreaMarker(int id);
        [DispId(0x19), TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern bool HasAreaMarker(int id);
        [TypeLibFunc(TypeLibFuncFlags.FHidden), DispId(0x1a)]
        public virtual extern void AddAreaMarker(
            [MarshalAs(UnmanagedType.BStr)] string text,
            [ComAliasName("stdole.OLE_COLOR")] uint color,
            double size,
            double opacity,
            int id,
            double x,
            double y,
            double z,
            double xsize,
            double ysize,
            double zrotation,
            double lineWidth);
        /// <summary>
        /// The control writes the six bounds back through the ref parameters, in the same order
        /// OnSelectorBoxMove delivers them, and returns a bool alongside.
        /// </summary>
        [DispId(0x1c)]
        public virtual extern bool GetSelectedVolume(
            ref double xmin,
            ref double xmax,
            ref double ymin,
            ref double ymax,
            ref double zmin,
            ref double zmax);
        [DispId(0x21)]
        public virtual extern int GetLabelId(int labelNumber);
        [DispId(0x22)]
        public virtual extern int GetPointMarkerId(int pointMarkerNumber);
        [DispId(0x23)]
        public virtual extern int GetPointCloudId(int pointCloudNumber);
        [DispId(0x24), TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern int GetAreaMarkerId(int areaMarkerNumber);
        [DispId(0x25)]
        public virtual extern void SetPointCloudColor(int id, [ComAliasName("stdole.OLE_COLOR")] uint color);
        [DispId(0x26)]
        [return: ComAliasName("stdole.OLE_COLOR")]
        public virtual extern uint GetPointCloudColor(int id);
        [DispId(0x27)]
        public virtual extern void SetPointCloudOpacity(int id, double opacity);
        [DispId(40)]
        public virtual extern void SetPointCloudLineWidth(int id, double lineWidth);
        [DispId(0x29)]
        public virtual extern void SetPointCloudPointSize(int id, double pointSize);
        [DispId(0x2c)]
        public virtual extern long GetPointCloud(int id);
        [DispId(0x2d)]
        public virtual extern double GetPointCloudOpacity(int id);
        [DispId(0x2e)]
        public virtual extern double GetPointCloudPointSize(int id);
        [DispId(0x2f)]
        public virtual extern double GetPointCloudLineWidth(int id);
        /// <summary>
        /// Instead of one color this takes min and max ranges for hue, saturation and value, with
        /// the same opacity, size, width and id inputs as AddPointCloudSolid.
        /// </summary>
        [DispId(0x30)]
        public virtual extern bool AddPointCloudVariable(
            long pointCloudHandle,
            double hueMin,
            double hueMax,
            double saturationMin,
            double saturationMax,
            double valueMin,
            double valueMax,
            double opacity,
            double pointSize,
            double lineWidth,
            int id);
        [DispId(0x31)]
        public virtual extern Core3DViewerVisualizationMode GetPointCloudVisualizationMode(int id);
        /// <summary>
        /// This changes the hue, saturation and value ranges of an existing cloud, chosen by id,
        /// and reports success as a bool.
        /// </summary>
        [DispId(50)]
        public virtual extern bool SetPointCloudLutRanges(
            int id,
            double hueMin,
            double hueMax,
            double saturationMin,
            double saturationMax,
            double valueMin,
            double valueMax);
        /// <summary>
        /// This is the read side of SetPointCloudLutRanges; the six ranges come back through ref
        /// parameters.
        /// </summary>
        [DispId(0x33)]
        public virtual extern bool GetPointCloudLutRanges(
            int id,
            ref double hueMin,
            ref double hueMax,
            ref double saturationMin,
            ref double saturationMax,
            ref double valueMin,
            ref double valueMax);
    }
}
