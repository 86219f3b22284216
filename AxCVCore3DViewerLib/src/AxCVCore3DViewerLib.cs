#pragma warning disable 1591

namespace AxCVCore3DViewerLib
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;


    /// <summary>
    /// DefaultEvent makes OnSelectorBoxMove the event the designer wires up by default.
    /// ClsidAttribute must carry the same class id as the string passed to the base constructor,
    /// because both identify the COM class to create.
    /// </summary>
    [DefaultEvent("OnSelectorBoxMove")]
    [DesignTimeVisible(true)]
    [AxHost.ClsidAttribute("{122d77a6-9f5a-426f-9023-6fc2a2758018}")]
    public class AxCVCore3DViewer : AxHost
    {
        /// <summary>
        /// Stays null until AttachInterfaces succeeds. Every forwarding member except Enabled
        /// throws InvalidActiveXStateException while it is null, so callers must wait until the
        /// control has been created.
        /// </summary>
        private CVCore3DViewerLib._DCVCore3DViewer ocx;
        /// <summary>
        /// Holds the sink object for the control's events. Its OnSelectorBoxMove is the entry point
        /// the control calls back into.
        /// </summary>
        private AxCVCore3DViewerEventMulticaster eventMulticaster;
        /// <summary>
        /// Records the connection made in CreateSink so that DetachSink can disconnect exactly that
        /// sink later.
        /// </summary>
        private ConnectionPointCookie cookie;

        /// <summary>
        /// The string tells AxHost which COM class to instantiate. Changing it without also
        /// changing ClsidAttribute leaves the two out of step.
        /// </summary>
        public AxCVCore3DViewer() : base("122d77a6-9f5a-426f-9023-6fc2a2758018")
        {
            // Registers AboutBox with AxHost, so AxHost's About box request is routed to the
            // control's own about box.
            SetAboutBoxDelegate(new AboutBoxDelegate(AboutBox));
        }

        /// <summary>
        /// DispId gives the control's dispatch id for the property. Negative ids further down, such
        /// as those on Enabled and BorderStyle, are standard OLE stock-property ids rather than
        /// control-specific ones. Hidden keeps the designer from writing the value into generated
        /// code, so it must be set at run time.
        /// </summary>
        [DispId(0x1)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual CVCore3DViewerLib.Core3DViewerInteractorMode InteractorMode
        {
            get
            {
                // The guard throws rather than returning a default, and the ActiveXInvokeKind
                // argument records whether a get, a set or a method call failed. The same pattern
                // repeats in the other members.
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("InteractorMode", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.InteractorMode;
            }
            set
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("InteractorMode", AxHost.ActiveXInvokeKind.PropertySet);
                ocx.InteractorMode = value;
            }
        }

        [DispId(3)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShowAxes
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowAxes", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.ShowAxes;
            }
            set
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowAxes", AxHost.ActiveXInvokeKind.PropertySet);
                ocx.ShowAxes = value;
            }
        }

        /// <summary>
        /// Browsable(true) keeps Enabled visible in the property grid, even though it is hidden
        /// from designer serialization like the other properties.
        /// </summary>
        [Browsable(true)]
        [DispId(-514)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Enabled
        {
            // Unlike the other properties, this getter never throws. It reads from the control
            // only when ocx exists and PropsValid reports valid properties; otherwise it falls
            // back to the managed Control state.
            get
            {
                if (ocx != null && PropsValid()) return ocx.Enabled;
                return base.Enabled;
            }
            set
            {
                // The base value is set first, so the managed state changes even when no control
                // is attached yet. The value is passed to the control only when ocx exists.
                base.Enabled = value;
                if (ocx != null) ocx.Enabled = value;
            }
        }
        [DispId(-504)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual short BorderStyle
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.BorderStyle;
            }
            set
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertySet);
                ocx.BorderStyle = value;
            }
        }

        [DispId(0x8)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShowCuttingPlane
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowCuttingPlane", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.ShowCuttingPlane;
            }
            set
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowCuttingPlane", AxHost.ActiveXInvokeKind.PropertySet);
                ocx.ShowCuttingPlane = value;
            }
        }

        [DispId(27)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShowSelectorBox
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowSelectorBox", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.ShowSelectorBox;
            }
            set
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowSelectorBox", AxHost.ActiveXInvokeKind.PropertySet);
                ocx.ShowSelectorBox = value;
            }
        }

        [DispId(29)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NumLabels
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("NumLabels", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.NumLabels;
            }
        }

        [DispId(30)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NumPointMarkers
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("NumPointMarkers", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.NumPointMarkers;
            }
        }

        [DispId(31)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NumPointClouds
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("NumPointClouds", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.NumPointClouds;
            }
        }

        [DispId(32)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NumAreaMarkers
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("NumAreaMarkers", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.NumAreaMarkers;
            }
        }

        [DispId(42)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShowSelectorBoxExtent
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowSelectorBoxExtent", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.ShowSelectorBoxExtent;
            }
            set
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowSelectorBoxExtent", AxHost.ActiveXInvokeKind.PropertySet);
                ocx.ShowSelectorBoxExtent = value;
            }
        }

        [DispId(43)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShowContextMenu
        {
            get
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowContextMenu", AxHost.ActiveXInvokeKind.PropertyGet);
                return ocx.ShowContextMenu;
            }
            set
            {
                if (ocx == null) throw new AxHost.InvalidActiveXStateException("ShowContextMenu", AxHost.ActiveXInvokeKind.PropertySet);
                ocx.ShowContextMenu = value;
            }
        }

        /// <summary>
        /// This event is raised only through RaiseOnOnSelectorBoxMove, which the multicaster calls
        /// when the control fires its selector box event.
        /// </summary>
        public event _DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler OnSelectorBoxMove;

        /// <summary>
        /// This is the method registered in the constructor as the AboutBox delegate, and it throws
        /// like the others when ocx is null.
        /// </summary>
        public virtual void AboutBox()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.AboutBox();
        }

        /// <summary>
        /// The angle is passed through unchanged. Its unit and whether it is absolute or relative
        /// are decided by the control. SetCameraRoll, SetCameraAzimuth and SetCameraZoom follow the
        /// same pattern.
        /// </summary>
        public virtual void SetCameraElevation(double angle)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetCameraElevation", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetCameraElevation(angle);
        }

        public virtual void SetCameraRoll(double angle)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetCameraRoll", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetCameraRoll(angle);
        }

        public virtual void ResetCamera()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("ResetCamera", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.ResetCamera();
        }

        public virtual void SetCameraAzimuth(double angle)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetCameraAzimuth", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetCameraAzimuth(angle);
        }

        public virtual void SetCameraZoom(double factor)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetCameraZoom", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetCameraZoom(factor);
        }

        /// <summary>
        /// The caller chooses the id. HasLabel, RemoveLabel and GetLabelId refer to the label by
        /// that id. Color is an int here, while the marker and point cloud methods take uint, and
        /// the label takes only x and y, whereas markers take three coordinates.
        /// </summary>
        public virtual void AddLabel(string text, int color, int size, double opacity, CVCore3DViewerLib.Core3DViewerHorizontalTextAlignment horAlignment, CVCore3DViewerLib.Core3DViewerVerticalTextAlignment vertAlignment, int id, double x, double y)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("AddLabel", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.AddLabel(text, color, size, opacity, horAlignment, vertAlignment, id, x, y);
        }

        /// <summary>
        /// Returns whatever the control reports. It can be used to check an id before adding or
        /// removing the label.
        /// </summary>
        public virtual bool HasLabel(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("HasLabel", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.HasLabel(id);
        }

        public virtual void RemoveAllLabels()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemoveAllLabels", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemoveAllLabels();
        }

        public virtual void RemoveLabel(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemoveLabel", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemoveLabel(id);
        }

        public virtual bool HasPointMarker(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("HasPointMarker", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.HasPointMarker(id);
        }

        public virtual void RemovePointMarker(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemovePointMarker", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemovePointMarker(id);
        }

        public virtual void RemoveAllPointMarkers()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemoveAllPointMarkers", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemoveAllPointMarkers();
        }

        /// <summary>
        /// A single call that clears every kind of object in one step, as opposed to the per-kind
        /// RemoveAll… methods.
        /// </summary>
        public virtual void RemoveAllObjects()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemoveAllObjects", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemoveAllObjects();
        }

        /// <summary>
        /// The marker is placed at the 3D point x, y, z, and the caller's id later serves
        /// HasPointMarker and RemovePointMarker. The reverse flag is passed to the control without
        /// interpretation.
        /// </summary>
        public virtual void AddPointMarker(string text, uint color, double size, double opacity, int id, double x, double y, double z, bool reverse)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("AddPointMarker", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.AddPointMarker(text, color, size, opacity, id, x, y, z, reverse);
        }

        public virtual void RemoveAllPointClouds()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemoveAllPointClouds", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemoveAllPointClouds();
        }

        public virtual void RemovePointCloud(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemovePointCloud", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemovePointCloud(id);
        }

        public virtual bool HasPointCloud(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("HasPointCloud", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.HasPointCloud(id);
        }

        /// <summary>
        /// The point cloud is passed as a 64-bit handle value, not as a managed object, and drawn
        /// in a single color. The bool result comes from the control and reports whether it
        /// accepted the cloud.
        /// </summary>
        public virtual bool AddPointCloudSolid(long pointCloudHandle, uint color, double opacity, double pointSize, double lineWidth, int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("AddPointCloudSolid", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.AddPointCloudSolid(pointCloudHandle, color, opacity, pointSize, lineWidth, id);
        }

        /// <summary>
        /// Returns a 64-bit value produced by the control; what it refers to and who releases it
        /// are defined by the control.
        /// </summary>
        public virtual long RenderWindowToImage()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RenderWindowToImage", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.RenderWindowToImage();
        }

        public virtual void RemoveAllAreaMarkers()
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemoveAllAreaMarkers", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemoveAllAreaMarkers();
        }

        public virtual void RemoveAreaMarker(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("RemoveAreaMarker", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.RemoveAreaMarker(id);
        }

        public virtual bool HasAreaMarker(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("HasAreaMarker", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.HasAreaMarker(id);
        }

        public virtual void AddAreaMarker(string text, uint color, double size, double opacity, int id, double x, double y, double z, double xsize, double ysize, double zrotation, double lineWidth)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("AddAreaMarker", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.AddAreaMarker(text, color, size, opacity, id, x, y, z, xsize, ysize, zrotation, lineWidth);
        }

        /// <summary>
        /// The six ref arguments are written by the control, so callers pass variables and read
        /// them back; the bool result comes from the control.
        /// </summary>
        public virtual bool GetSelectedVolume(ref double xmin, ref double xmax, ref double ymin, ref double ymax, ref double zmin, ref double zmax)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetSelectedVolume", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetSelectedVolume(ref xmin, ref xmax, ref ymin, ref ymax, ref zmin, ref zmax);
        }

        public virtual int GetLabelId(int labelNumber)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetLabelId", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetLabelId(labelNumber);
        }

        public virtual int GetPointMarkerId(int pointMarkerNumber)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointMarkerId", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointMarkerId(pointMarkerNumber);
        }

        public virtual int GetPointCloudId(int pointCloudNumber)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloudId", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointCloudId(pointCloudNumber);
        }

        public virtual int GetAreaMarkerId(int areaMarkerNumber)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetAreaMarkerId", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetAreaMarkerId(areaMarkerNumber);
        }

        public virtual void SetPointCloudColor(int id, uint color)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetPointCloudColor", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetPointCloudColor(id, color);
        }

        /// <summary>
        /// The raw value is cast to uint and converted with AxHost's GetColorFromOleColor. OLE
        /// colors store red in the low byte, so 0x000000FF becomes Color.Red. SetPointCloudColor,
        /// by contrast, takes the raw uint, so the two methods use different types.
        /// </summary>
        public virtual Color GetPointCloudColor(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloudColor", AxHost.ActiveXInvokeKind.MethodInvoke);
            uint oleColor = (uint) ocx.GetPointCloudColor(id);
            return GetColorFromOleColor(oleColor);
        }

        public virtual void SetPointCloudOpacity(int id, double opacity)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetPointCloudOpacity", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetPointCloudOpacity(id, opacity);
        }

        public virtual void SetPointCloudLineWidth(int id, double lineWidth)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetPointCloudLineWidth", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetPointCloudLineWidth(id, lineWidth);
        }

        public virtual void SetPointCloudPointSize(int id, double pointSize)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetPointCloudPointSize", AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.SetPointCloudPointSize(id, pointSize);
        }

        /// <summary>
        /// Returns a 64-bit value for the cloud with this id, of the same type as the handle passed
        /// to AddPointCloudSolid and AddPointCloudVariable.
        /// </summary>
        public virtual long GetPointCloud(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloud", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointCloud(id);
        }

        public virtual double GetPointCloudOpacity(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloudOpacity", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointCloudOpacity(id);
        }

        public virtual double GetPointCloudPointSize(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloudPointSize", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointCloudPointSize(id);
        }

        public virtual double GetPointCloudLineWidth(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloudLineWidth", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointCloudLineWidth(id);
        }

        /// <summary>
        /// Unlike AddPointCloudSolid, this takes minimum and maximum hue, saturation and value
        /// instead of one color. The ranges can later be changed with SetPointCloudLutRanges and
        /// read with GetPointCloudLutRanges.
        /// </summary>
        public virtual bool AddPointCloudVariable(long pointCloudHandle, double hueMin, double hueMax, double saturationMin, double saturationMax, double valueMin, double valueMax, double opacity, double pointSize, double lineWidth, int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("AddPointCloudVariable", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.AddPointCloudVariable(pointCloudHandle, hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, opacity, pointSize, lineWidth, id);
        }

        /// <summary>
        /// Returns the control's enum for how the cloud is colored, which lets callers tell clouds
        /// added with AddPointCloudSolid from those added with AddPointCloudVariable before
        /// touching color or lookup table ranges.
        /// </summary>
        public virtual CVCore3DViewerLib.Core3DViewerVisualizationMode GetPointCloudVisualizationMode(int id)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloudVisualizationMode", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointCloudVisualizationMode(id);
        }

        public virtual bool SetPointCloudLutRanges(int id, double hueMin, double hueMax, double saturationMin, double saturationMax, double valueMin, double valueMax)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("SetPointCloudLutRanges", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.SetPointCloudLutRanges(id, hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax);
        }

        /// <summary>
        /// The six ref arguments are written by the control, as in GetSelectedVolume, and the bool
        /// comes from the control.
        /// </summary>
        public virtual bool GetPointCloudLutRanges(int id, ref double hueMin, ref double hueMax, ref double saturationMin, ref double saturationMax, ref double valueMin, ref double valueMax)
        {
            if (ocx == null) throw new AxHost.InvalidActiveXStateException("GetPointCloudLutRanges", AxHost.ActiveXInvokeKind.MethodInvoke);
            return ocx.GetPointCloudLutRanges(id, ref hueMin, ref hueMax, ref saturationMin, ref saturationMax, ref valueMin, ref valueMax);
        }

        /// <summary>
        /// The connection point is built on ocx, so this depends on AttachInterfaces having set it.
        /// Any exception is discarded, which leaves cookie unset and means OnSelectorBoxMove never
        /// fires.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                eventMulticaster = new AxCVCore3DViewerEventMulticaster(this);
                // Connects eventMulticaster to the control's connection point for the
                // _DCVCore3DViewerEvents interface and returns the cookie that DetachSink needs
                // later.
                cookie = new AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(CVCore3DViewerLib._DCVCore3DViewerEvents));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If CreateSink never set cookie, the call throws and the exception is discarded, so
        /// detaching without a prior connection does nothing visible.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetOcx returns the underlying COM object, and the cast selects the viewer's dispatch
        /// interface. If the cast fails, ocx stays null and the forwarding members throw
        /// InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                ocx = (CVCore3DViewerLib._DCVCore3DViewer) GetOcx();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Internal so that only the multicaster in this assembly raises the event. The sender
        /// comes from the multicaster, which passes the wrapper control.
        /// </summary>
        internal void RaiseOnOnSelectorBoxMove(object sender, _DCVCore3DViewerEvents_OnSelectorBoxMoveEvent e)
        {
            if (OnSelectorBoxMove != null) OnSelectorBoxMove(sender, e);
        }
    }

    /// <summary>
    /// Carries the selector box bounds as public fields. It does not derive from EventArgs, so
    /// handlers read the fields directly.
    /// </summary>
    public class _DCVCore3DViewerEvents_OnSelectorBoxMoveEvent
    {
        public double xmin;
        public double xmax;
        public double ymin;
        public double ymax;
        public double zmin;
        public double zmax;

        /// <summary>
        /// Copies the six values unchanged, in the same min/max order per axis that the control's
        /// callback supplies.
        /// </summary>
        public _DCVCore3DViewerEvents_OnSelectorBoxMoveEvent(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax)
        {
            this.xmin = xmin;
            this.xmax = xmax;
            this.ymin = ymin;
            this.ymax = ymax;
            this.zmin = zmin;
            this.zmax = zmax;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None makes COM see only the implemented events interface, which is the
    /// interface the connection point expects.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxCVCore3DViewerEventMulticaster : CVCore3DViewerLib._DCVCore3DViewerEvents
    {
        /// <summary>
        /// The wrapper that receives forwarded events. It is set once in the constructor and is
        /// never null when CreateSink builds this object.
        /// </summary>
        private AxCVCore3DViewer parent;

        public AxCVCore3DViewerEventMulticaster(AxCVCore3DViewer parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// The control calls this through the events interface. The bounds are packed into one
        /// object, and the parent is passed as sender, so handlers see the wrapper control, not the
        /// multicaster.
        /// </summary>
        public virtual void OnSelectorBoxMove(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax)
        {
            _DCVCore3DViewerEvents_OnSelectorBoxMoveEvent e = new _DCVCore3DViewerEvents_OnSelectorBoxMoveEvent(xmin, xmax, ymin, ymax, zmin, zmax);
            parent.RaiseOnOnSelectorBoxMove(parent, e);
        }
    }

    /// <summary>
    /// The signature handlers of AxCVCore3DViewer.OnSelectorBoxMove must match. The sender is the
    /// wrapper control.
    /// </summary>
    public delegate void _DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler(object sender, _DCVCore3DViewerEvents_OnSelectorBoxMoveEvent e);
}
