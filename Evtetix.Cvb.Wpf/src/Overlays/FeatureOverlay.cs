/*
 * Keeps a rectangular overlay in step with a reference feature point. The box edges
 * Left/Top/Right/Bottom follow from FeatureX/FeatureY plus the FeatureExtent offsets, with Right
 * and Bottom one past the inclusive extent. Each changed callback recomputes the other side of
 * that relation, and the shared _coordinateUpdate flag stops the resulting property writes from
 * echoing back. While resizing, coerce callbacks on the edges normally keep the feature pixel
 * inside the box and the box at least MinWidth/MinHeight wide; during a drag, edge changes move
 * the feature point instead of the extents. The crosshair and a small move box are frozen
 * geometries drawn at the feature pixel's centre in OnRender, with pen and guidelines rebuilt on
 * stroke, zoom and extent changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
  /// <summary>
  /// This class can be used to show a feature box with a crosshair in the CVB wpf controls.
  /// </summary>
  /// <remarks>
  /// This is a more specialized derivation from <see cref="OverlayBase"/>.
  /// The main purpose is to highlight a region of interest around a certain reference feature location,
  /// and possibly being able to manipulate the values of that reference feature.
  /// Hence, the <see cref="OverlayBase.Left"/>, <see cref="OverlayBase.Right"/>, <see cref="OverlayBase.Top"/> and <see cref="OverlayBase.Bottom"/>
  /// are re-interpreted as <see cref="FeatureExtentLeft"/>, <see cref="FeatureExtentTop"/>, <see cref="FeatureExtentRight"/> and <see cref="FeatureExtentBottom"/>
  /// relative to the <see cref="FeatureX"/> and <see cref="FeatureY"/> coordinates.
  /// </remarks>
  [Localizability(LocalizationCategory.Ignore)]
  public class FeatureOverlay : LabeledRectOverlay
  {
    /// <summary>the name of the CrosshairPath part</summary>
    public const string PART_Crosshair = "PART_Crosshair";
    // ReSharper disable once InconsistentNaming
    /// <summary>the default size of the crosshair (in pixel at zoom 100%)</summary>
    protected const double CrosshairSizeDefault = 20;

    /// <summary>Identifies the <see cref="CrosshairSize"/> dependency property.</summary>
    public static readonly DependencyProperty CrosshairSizeProperty =
      DependencyProperty.Register(
        nameof(CrosshairSize), typeof(double), typeof(FeatureOverlay),
        new FrameworkPropertyMetadata(
          CrosshairSizeDefault,
          FrameworkPropertyMetadataOptions.AffectsRender,
          OnCrosshairSizeChanged));
    /// <summary>the size of the crosshair (in pixel at zoom 100%)</summary>
    public double CrosshairSize
    {
      get => (double) GetValue(CrosshairSizeProperty);
      set => SetValue(CrosshairSizeProperty, value);
    }


    /// <summary>
    /// Rebuilds both frozen geometries for the new crosshair size. They are in unscaled units with
    /// the centre at (size/2, size/2), and OnRender only translates them. The call to
    /// OnStrokeThicknessChanged at the end means one call from the constructor also produces the
    /// guidelines and the pen.
    /// </summary>
    private static void OnCrosshairSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var fov=d as FeatureOverlay;
      if (fov == null) return;

      var crosshair = (double) e.NewValue;
      // cc is the crosshair centre in its own coordinates; for the default size 20, cc is 10.
      var cc = crosshair/2;

      {
        var geom = new StreamGeometry();
        using (var gc = geom.Open())
        {
          // Draws the horizontal arm from (0,cc) to (size,cc), jumps unstroked to (cc,0), then
          // draws the vertical arm to (cc,size); for size 20 that gives two 20-unit lines crossing
          // at (10,10). The figure is not filled, so only the pen shows it.
          gc.BeginFigure(new Point(0, cc), false, true);
          gc.LineTo(new Point(crosshair, cc), true, false);
          gc.LineTo(new Point(cc, 0), false, false);
          gc.LineTo(new Point(cc, crosshair), true, false);
          gc.LineTo(new Point(0, cc), false, false);
        }
        // A frozen geometry is read-only, so the same instance is reused by every OnRender call
        // without change tracking.
        geom.Freeze();
        fov._crosshairGeometry = geom;
      }

      {
        // The move box is a filled square centred on the crosshair, at most 6 units wide.
        var geom = new StreamGeometry();
        using (var gc = geom.Open())
        {
          // rr is the half-width, capped at 3. With size 20, cc is 10 and the square spans 7 to
          // 13; with size 4, cc and rr are both 2, so the square spans 0 to 4 and covers the whole
          // crosshair.
          var rr = Math.Min(cc, 3);
          var x1 = cc-rr;
          var x2 = cc+rr;

          gc.BeginFigure(new Point(x1, x1), true, true);
          gc.LineTo(new Point(x2, x1), true, true);
          gc.LineTo(new Point(x2, x2), true, true);
          gc.LineTo(new Point(x1, x2), true, true);
        }
        geom.Freeze();
        fov._moveBoxGeometry = geom;
      }

      // NaN is only a placeholder old value; the handler reads just the new thickness.
      OnStrokeThicknessChanged(d, new DependencyPropertyChangedEventArgs(StrokeThicknessProperty, double.NaN, fov.StrokeThickness));
    }


    /// <summary>Identifies the <see cref="FeatureX"/> dependency property.</summary>
    public static readonly DependencyProperty FeatureXProperty =
      DependencyProperty.Register(
        nameof(FeatureX), typeof(double), typeof(FeatureOverlay),
        new FrameworkPropertyMetadata(
          double.NaN,
          FrameworkPropertyMetadataOptions.AffectsParentArrange,
          OnFeatureXChanged,
          CoerceCoordinate));
    /// <summary>the x-value of the overlay's feature coordinate</summary>
    public double FeatureX
    {
      get => (double) GetValue(FeatureXProperty);
      set => SetValue(FeatureXProperty, value);
    }

    /// <summary>
    /// Guideline positions are derived from RelativeFeatureX/Y, the zoom and the thickness, so this
    /// must run whenever one of them changes; it also rebuilds the pen.
    /// </summary>
    private void UpdateCrosshairGuidelines()
    {
      OnStrokeThicknessChanged(this, new DependencyPropertyChangedEventArgs(StrokeThicknessProperty, double.NaN, StrokeThickness));
    }

    /// <summary>
    /// Moves the whole box with the feature point and keeps both extents. Example: FeatureX 100
    /// with extents -10 and +10 gives Left 90 and Right 111.
    /// </summary>
    private static void OnFeatureXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      // While the flag is set, the Left/Right changes this handler causes are not converted back
      // into extents by their own callbacks.
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        var x=(double) e.NewValue;
        // Left is set before Right, so CoerceLeft may see the old Right. Example: FeatureX moving
        // from 50 to 100 with old Right 61 gives Right < FeatureX, which takes CoerceLeft's
        // pass-through branch instead of clamping against the stale edge. CoerceRight then sees
        // the updated Left.
        overlay.Left = x + overlay.FeatureExtentLeft;
        // Right is exclusive. An extent of +10 includes pixel FeatureX+10, so the edge lies one
        // further.
        overlay.Right = x + overlay.FeatureExtentRight + 1;
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>Identifies the <see cref="FeatureY"/> dependency property.</summary>
    public static readonly DependencyProperty FeatureYProperty =
      DependencyProperty.Register(
        nameof(FeatureY), typeof(double), typeof(FeatureOverlay),
        new FrameworkPropertyMetadata(
          double.NaN,
          FrameworkPropertyMetadataOptions.AffectsParentArrange,
          OnFeatureYChanged,
          CoerceCoordinate));
    /// <summary>the y-value of the overlay's feature coordinate</summary>
    public double FeatureY
    {
      get => (double) GetValue(FeatureYProperty);
      set => SetValue(FeatureYProperty, value);
    }

    private static void OnFeatureYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        var y=(double) e.NewValue;
        overlay.Top = y + overlay.FeatureExtentTop;
        overlay.Bottom = y + overlay.FeatureExtentBottom + 1;
      }
      finally { overlay._coordinateUpdate = false; }
    }


    /// <summary>Identifies the <see cref="FeatureExtentLeft"/> dependency property.</summary>
    public static readonly DependencyProperty FeatureExtentLeftProperty =
      DependencyProperty.Register(
        nameof(FeatureExtentLeft), typeof(double), typeof(FeatureOverlay),
        new PropertyMetadata(double.NaN, OnFeatureExtentLeftChanged, CoerceCoordinate));
    /// <summary>the x-value of the left-upper corner of the overlay relative to the FearureX property value</summary>
    public double FeatureExtentLeft
    {
      get => (double) GetValue(FeatureExtentLeftProperty);
      set => SetValue(FeatureExtentLeftProperty, value);
    }

    /// <summary>
    /// A new left extent moves only the left edge. The crosshair's offset from that edge is
    /// -FeatureExtentLeft, so RelativeFeatureX is re-coerced and the guidelines rebuilt.
    /// </summary>
    private static void OnFeatureExtentLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        var extentLeft=(double) e.NewValue;
        overlay.Left = overlay.FeatureX + extentLeft;
        // RelativeFeatureX has no setter path; re-running its coerce callback is the only way it
        // picks up the new extent.
        overlay.CoerceValue(RelativeFeatureXProperty);
        overlay.UpdateCrosshairGuidelines();
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>Identifies the <see cref="FeatureExtentTop"/> dependency property.</summary>
    public static readonly DependencyProperty FeatureExtentTopProperty =
      DependencyProperty.Register(
        nameof(FeatureExtentTop), typeof(double), typeof(FeatureOverlay),
        new PropertyMetadata(double.NaN, OnFeatureExtentTopChanged, CoerceCoordinate));
    /// <summary>the y-value of the left-upper corner of the overlay relative to the FearureY property value</summary>
    public double FeatureExtentTop
    {
      get => (double) GetValue(FeatureExtentTopProperty);
      set => SetValue(FeatureExtentTopProperty, value);
    }

    private static void OnFeatureExtentTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        var extentTop=(double) e.NewValue;
        overlay.Top = overlay.FeatureY + extentTop;
        overlay.CoerceValue(RelativeFeatureYProperty);
        overlay.UpdateCrosshairGuidelines();
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>Identifies the <see cref="FeatureExtentRight"/> dependency property.</summary>
    public static readonly DependencyProperty FeatureExtentRightProperty =
      DependencyProperty.Register(
        nameof(FeatureExtentRight), typeof(double), typeof(FeatureOverlay),
        new PropertyMetadata(double.NaN, OnFeatureExtentRightChanged, CoerceCoordinate));
    /// <summary>the x-value of the right-lower corner of the overlay relative to the FearureX property value</summary>
    public double FeatureExtentRight
    {
      get => (double) GetValue(FeatureExtentRightProperty);
      set => SetValue(FeatureExtentRightProperty, value);
    }

    private static void OnFeatureExtentRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        // Example: FeatureX 100 and extent 5 give Right 106. The crosshair offset does not depend
        // on the right extent, so nothing else is refreshed.
        overlay.Right = overlay.FeatureX + (double) e.NewValue + 1;
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>Identifies the <see cref="FeatureExtentBottom"/> dependency property.</summary>
    public static readonly DependencyProperty FeatureExtentBottomProperty =
      DependencyProperty.Register(
        nameof(FeatureExtentBottom), typeof(double), typeof(FeatureOverlay),
        new PropertyMetadata(double.NaN, OnFeatureExtentBottomChanged, CoerceCoordinate));
    /// <summary>the y-value of the right-lower corner of the overlay relative to the FearureY property value</summary>
    public double FeatureExtentBottom
    {
      get => (double) GetValue(FeatureExtentBottomProperty);
      set => SetValue(FeatureExtentBottomProperty, value);
    }

    private static void OnFeatureExtentBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        overlay.Bottom = overlay.FeatureY + (double) e.NewValue + 1;
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>
    /// Read-only value supplied only by CoerceRelativeFeatureX and refreshed through CoerceValue.
    /// It is the feature's x offset from the box's left edge, in image pixels.
    /// </summary>
    private static readonly DependencyPropertyKey RelativeFeatureXKey =
      DependencyProperty.RegisterReadOnly(
        nameof(RelativeFeatureX), typeof(double), typeof(FeatureOverlay),
        new FrameworkPropertyMetadata(
          double.NaN,
          FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceRelativeFeatureX));
    /// <summary>Identifies the <see cref="RelativeFeatureX"/> dependency property.</summary>
    public static readonly DependencyProperty RelativeFeatureXProperty =
      RelativeFeatureXKey.DependencyProperty;
    /// <summary>the x-value offset of the crosshair</summary>
    public double RelativeFeatureX
    {
      get => (double) GetValue(RelativeFeatureXProperty);
    }

    /// <summary>
    /// Ignores the proposed value. Since Left = FeatureX + FeatureExtentLeft, FeatureX - Left is
    /// -FeatureExtentLeft; an extent of -10 gives 10.
    /// </summary>
    private static object CoerceRelativeFeatureX(DependencyObject d, object value)
    {
      return d is FeatureOverlay overlay
        ? -overlay.FeatureExtentLeft
        : value;
    }

    private static readonly DependencyPropertyKey RelativeFeatureYKey =
      DependencyProperty.RegisterReadOnly(
        nameof(RelativeFeatureY), typeof(double), typeof(FeatureOverlay),
        new FrameworkPropertyMetadata(
          double.NaN,
          FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceRelativeFeatureY));
    /// <summary>Identifies the <see cref="RelativeFeatureY"/> dependency property.</summary>
    public static readonly DependencyProperty RelativeFeatureYProperty =
      RelativeFeatureYKey.DependencyProperty;
    /// <summary>the y-value offset of the crosshair</summary>
    public double RelativeFeatureY
    {
      get => (double) GetValue(RelativeFeatureYProperty);
    }

    private static object CoerceRelativeFeatureY(DependencyObject d, object value)
    {
      return d is FeatureOverlay overlay
        ? -overlay.FeatureExtentTop
        : value;
    }


    /// <summary>
    /// Re-entrancy guard shared by every coordinate callback. It is set for the length of one
    /// handler so its own property writes don't trigger the inverse conversion, and each handler
    /// clears it in finally so an exception cannot leave updates blocked.
    /// </summary>
    private bool _coordinateUpdate;
    /// <summary>
    /// OnRender draws no crosshair while this geometry or the pen is null.
    /// </summary>
    private StreamGeometry _crosshairGeometry;
    private StreamGeometry _moveBoxGeometry;
    /// <summary>
    /// Rebuilt and frozen by OnStrokeThicknessChanged together with the pen.
    /// </summary>
    private GuidelineSet _guidelines;
    private Pen _geometryPen;

    /// <summary>
    /// A left edge change has two meanings. While dragging, the whole box moves, so FeatureX
    /// follows at the same offset. Otherwise the edge is being resized: the feature point stays and
    /// the left extent absorbs the change.
    /// </summary>
    private static void OnLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        var left=(double) e.NewValue;
        if (overlay.IsDragging)
        {
          // Example: Left 40 with RelativeFeatureX 10 gives FeatureX 50. Because the flag is set,
          // OnFeatureXChanged returns early, so this handler does not touch Right.
          overlay.FeatureX = left + overlay.RelativeFeatureX;
        }
        else
        {
          // Example: Left 35 with FeatureX 50 gives FeatureExtentLeft -15 and then
          // RelativeFeatureX 15.
          overlay.FeatureExtentLeft = left - overlay.FeatureX;
          overlay.CoerceValue(RelativeFeatureXProperty);
          overlay.UpdateCrosshairGuidelines();
        }
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>
    /// Clamps a resized left edge to lie at or left of FeatureX and more than MinWidth before
    /// Right. The local named extentLeft holds the proposed Left, not an extent. While dragging,
    /// only CoerceCoordinate applies.
    /// </summary>
    private static object CoerceLeft(DependencyObject d, object value)
    {
      if (!(d is FeatureOverlay overlay) || overlay.IsDragging)
        return CoerceCoordinate(d, value);
      var extentLeft=(double) value;
      var featureX=overlay.FeatureX;
      var right=overlay.Right;
      // If any of the three values is NaN, or Right is still left of FeatureX (an intermediate
      // state while FeatureX moves the box), no clamping is attempted.
      if (double.IsNaN(extentLeft) || double.IsNaN(featureX) || double.IsNaN(right) || right<featureX)
        return CoerceCoordinate(d, value);
      if (extentLeft<=featureX && extentLeft<(right-overlay.MinWidth))
        return CoerceCoordinate(overlay, extentLeft);
      // Example: FeatureX 50, Right 100, MinWidth 10, so a proposed 60 becomes min(50, 90) = 50.
      // With FeatureX 95, a proposed 93 becomes 90, so MinWidth wins over the feature position.
      // This result bypasses CoerceCoordinate.
      return Math.Min(featureX, right-overlay.MinWidth);
    }

    private static void OnTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        var top=(double) e.NewValue;
        if (overlay.IsDragging)
        {
          overlay.FeatureY = top + overlay.RelativeFeatureY;
        }
        else
        {
          overlay.FeatureExtentTop = top - overlay.FeatureY;
          overlay.CoerceValue(RelativeFeatureYProperty);
          overlay.UpdateCrosshairGuidelines();
        }
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>
    /// Vertical counterpart of CoerceLeft, using FeatureY, Bottom and MinHeight.
    /// </summary>
    private static object CoerceTop(DependencyObject d, object value)
    {
      if (!(d is FeatureOverlay overlay) || overlay.IsDragging)
        return CoerceCoordinate(d, value);
      var extentTop=(double) value;
      var featureY=overlay.FeatureY;
      var bottom=overlay.Bottom;
      if (double.IsNaN(extentTop) || double.IsNaN(featureY) || double.IsNaN(bottom) || bottom<featureY)
        return CoerceCoordinate(d, value);
      if (extentTop<=featureY && extentTop<(bottom-overlay.MinHeight))
        return CoerceCoordinate(overlay, extentTop);
      return Math.Min(featureY, bottom-overlay.MinHeight);
    }

    /// <summary>
    /// A right edge change only ever updates the right extent, dragging or not, by inverting Right
    /// = FeatureX + FeatureExtentRight + 1 against the current FeatureX.
    /// </summary>
    private static void OnRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        overlay.FeatureExtentRight = (double) e.NewValue - overlay.FeatureX - 1;
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>
    /// Keeps Right at least one past FeatureX and more than MinWidth beyond Left. Unlike
    /// CoerceLeft, this also applies while dragging. It passes the value through when any input is
    /// NaN or Left is right of FeatureX.
    /// </summary>
    private static object CoerceRight(DependencyObject d, object value)
    {
      if (!(d is FeatureOverlay overlay))
        return CoerceCoordinate(d, value);
      var extentRight=(double) value;
      var featureX=overlay.FeatureX;
      var left=overlay.Left;
      if (double.IsNaN(extentRight) || double.IsNaN(featureX) || double.IsNaN(left) || left>featureX)
        return CoerceCoordinate(d, value);
      if (extentRight>=(overlay.FeatureX+1) && extentRight>(left+overlay.MinWidth))
        return CoerceCoordinate(overlay, extentRight);
      // Example: FeatureX 50, Left 40, MinWidth 10, so a proposed 45 becomes max(51, 50) = 51 and
      // the feature pixel stays inside. A proposed 55 is kept, since 55 >= 51 and 55 > 50.
      return Math.Max(overlay.FeatureX+1, left+overlay.MinWidth);
    }

    private static void OnBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      if (overlay._coordinateUpdate) return;

      overlay._coordinateUpdate = true;
      try
      {
        overlay.FeatureExtentBottom = (double) e.NewValue - overlay.FeatureY - 1;
      }
      finally { overlay._coordinateUpdate = false; }
    }

    /// <summary>
    /// Vertical counterpart of CoerceRight, using FeatureY, Top and MinHeight.
    /// </summary>
    private static object CoerceBottom(DependencyObject d, object value)
    {
      if (!(d is FeatureOverlay overlay))
        return CoerceCoordinate(d, value);
      var extentBottom=(double) value;
      var featureY=overlay.FeatureY;
      var top=overlay.Top;
      if (double.IsNaN(extentBottom) || double.IsNaN(featureY) || double.IsNaN(top) || top>featureY)
        return CoerceCoordinate(d, value);
      if (extentBottom>=(overlay.FeatureY+1) && extentBottom>(top+overlay.MinHeight))
        return CoerceCoordinate(overlay, extentBottom);
      return Math.Max(overlay.FeatureY+1, top+overlay.MinHeight);
    }

    /// <inheritdoc />
    protected static void OnPenPropsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;
      // Builds a new frozen pen from whichever of Stroke or StrokeThickness changed, taking the
      // other from the current value. Any property other than Stroke is read as a thickness, which
      // is how OnStrokeThicknessChanged reuses this method.
      Pen pen = null;
      if (e.Property == StrokeProperty)
        pen=new Pen(e.NewValue as Brush, overlay.StrokeThickness);
      else
        pen=new Pen(overlay.Stroke, (double) e.NewValue);
      pen.Freeze();
      overlay._geometryPen = pen;
    }

    /// <summary>
    /// Runs for thickness changes and is also called directly after extent, crosshair size and zoom
    /// changes, since the guidelines depend on all of them.
    /// </summary>
    private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is FeatureOverlay overlay)) return;

      var st=((double)e.NewValue) /2;
      // One vertical and one horizontal guideline, each at the crosshair's zoomed offset minus
      // half the stroke. Example: RelativeFeatureX 5, zoom 2 and thickness 1 put the x guideline
      // at 9.5.
      var guidelines=new GuidelineSet(
        new[] {overlay.RelativeFeatureX*overlay.ActualZoomFactor - st},
        new[] {overlay.RelativeFeatureY*overlay.ActualZoomFactor - st}
      );
      guidelines.Freeze();
      overlay._guidelines = guidelines;
      OnPenPropsChanged(d, e);
    }


    /// <summary>
    /// Overrides the inherited edge metadata for this type so every edge change goes through the
    /// feature-aware callbacks and coercions above, with NaN defaults like the feature properties.
    /// </summary>
    static FeatureOverlay()
    {
      LeftProperty.OverrideMetadata(typeof(FeatureOverlay), new FrameworkPropertyMetadata(
        double.NaN,
        FrameworkPropertyMetadataOptions.AffectsParentArrange,
        OnLeftChanged,
        CoerceLeft));

      TopProperty.OverrideMetadata(typeof(FeatureOverlay), new FrameworkPropertyMetadata(
        double.NaN,
        FrameworkPropertyMetadataOptions.AffectsParentArrange,
        OnTopChanged,
        CoerceTop));

      RightProperty.OverrideMetadata(typeof(FeatureOverlay), new FrameworkPropertyMetadata(
        double.NaN,
        FrameworkPropertyMetadataOptions.AffectsParentArrange,
        OnRightChanged,
        CoerceRight));

      BottomProperty.OverrideMetadata(typeof(FeatureOverlay), new FrameworkPropertyMetadata(
        double.NaN,
        FrameworkPropertyMetadataOptions.AffectsParentArrange,
        OnBottomChanged,
        CoerceBottom));

      // Stroke and thickness changes rebuild the cached pen, and thickness also rebuilds the
      // guidelines; AffectsRender triggers a redraw with them.
      StrokeProperty.OverrideMetadata(typeof(FeatureOverlay), new FrameworkPropertyMetadata(
        null,
        FrameworkPropertyMetadataOptions.AffectsRender,
        OnPenPropsChanged));

      StrokeThicknessProperty.OverrideMetadata(typeof(FeatureOverlay), new FrameworkPropertyMetadata(
        1d,
        FrameworkPropertyMetadataOptions.AffectsRender,
        OnStrokeThicknessChanged));

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureOverlay"/> class.
    /// </summary>
    public FeatureOverlay()
    {
      // WPF raises no changed callback for a default value, so the geometries, guidelines and pen
      // for the default crosshair size are built here explicitly.
      OnCrosshairSizeChanged(this, new DependencyPropertyChangedEventArgs(CrosshairSizeProperty, double.NaN, CrosshairSize));
      // Guideline positions and the crosshair's translation both scale with ActualZoomFactor, so
      // both are refreshed and the overlay redrawn when the zoom changes.
      ActualZoomFactorChanged+=(s,e) =>
      {
        UpdateCrosshairGuidelines();
        InvalidateVisual();
      };

      // Registered with handledEventsToo set to true, so the redraw after loading happens even if
      // another handler marks Loaded as handled.
      AddHandler(LoadedEvent, new RoutedEventHandler((sender, e) =>
      {
        InvalidateVisual();
      }), true);
    }

    /// <summary>
    /// gets or sets the location of the feature as a <see cref="Point"/>
    /// </summary>
    public Point FeatureLocation { get => new Point(FeatureX, FeatureY); set { FeatureX=value.X; FeatureY=value.Y;} }

    /// <summary>
    /// gets or sets the offsets between the feature location and the overlay box.
    /// </summary>
    public Thickness FeatureExtent
    {
      get => new Thickness(FeatureExtentLeft, FeatureExtentTop, FeatureExtentRight, FeatureExtentBottom);
      set
      {
        // Each assignment runs its own extent callback, moving one edge at a time in the order
        // left, top, right, bottom.
        FeatureExtentLeft=value.Left;
        FeatureExtentTop=value.Top;
        FeatureExtentRight=value.Right;
        FeatureExtentBottom=value.Bottom;
      }
    }

    /// <inheritdoc />
    protected override void OnRender(DrawingContext drawingContext)
    {
      // Base rendering runs first so the crosshair is drawn on top of it.
      base.OnRender(drawingContext);
      var zf = ActualZoomFactor;
      if (_geometryPen != null && _crosshairGeometry != null && !double.IsNaN(zf))
      {
        var rs=RenderSize;
        if (double.IsNaN(rs.Width) || double.IsNaN(rs.Height)) return;

        // Each Push is paired with a Pop in finally, so the drawing context's stack stays balanced
        // even if drawing throws.
        drawingContext.PushGuidelineSet(_guidelines);
        try
        {
          var cs = CrosshairSize/2;
          // Places the crosshair centre (cs, cs) at the centre of the feature pixel. Example:
          // RelativeFeatureX 5, zoom 2 and size 20 give an x offset of 5.5*2 - 10 = 1, so the
          // centre lands at 11. The geometry is not scaled, so the crosshair keeps its size at any
          // zoom.
          drawingContext.PushTransform(new TranslateTransform((RelativeFeatureX+0.5) * zf - cs, (RelativeFeatureY+0.5) * zf - cs));
          try
          {
            drawingContext.DrawGeometry(null, _geometryPen, _crosshairGeometry);

            // The move box has a transparent fill and no pen. It stays invisible, but as a filled
            // area it gives the crosshair centre a surface that hit testing can find.
            if (Movable)
              drawingContext.DrawGeometry(Brushes.Transparent, null, _moveBoxGeometry);
          }
          finally { drawingContext.Pop(); }
        }
        finally { drawingContext.Pop(); }
      }
    }
  }
}
