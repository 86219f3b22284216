/*
 * Draws a crosshair over a displayed image: a horizontal line at OriginY and a vertical line at
 * OriginX, each labelled on both sides with the number of pixels between the line and the image
 * edge. The overlay is resized from the image source whenever the source or the parent canvas
 * changes, and its pixel coordinate system is always Barycentric. Label font size is divided by
 * the zoom factor so the text keeps its on-screen size. Origin and zoom changes rebuild a frozen
 * guideline set, which OnRender pushes so the lines snap to device pixels.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
  public class ExtentIndicator : NonClippingImageOverlay
  {
    #region Dependency properties

    public static readonly DependencyProperty OriginXProperty =
      DependencyProperty.Register("OriginX", typeof(double), typeof(ExtentIndicator),
        new FrameworkPropertyMetadata(0d,
          FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsRender,
          OnOriginChanged));

    public static readonly DependencyProperty OriginYProperty =
      DependencyProperty.Register("OriginY", typeof(double), typeof(ExtentIndicator),
        new FrameworkPropertyMetadata(0d,
          FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsRender,
          OnOriginChanged));

    public static readonly DependencyProperty StrokeProperty =
      DependencyProperty.Register("Stroke", typeof(Brush), typeof(ExtentIndicator),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, null));

    public double OriginX
    {
      get => (double)GetValue(OriginXProperty);
      set => SetValue(OriginXProperty, value);
    }

    public double OriginY
    {
      get => (double)GetValue(OriginYProperty);
      set => SetValue(OriginYProperty, value);
    }

    private static void OnOriginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is ExtentIndicator c))
        return;
      // No explicit redraw is needed here because both origin properties are registered with
      // AffectsRender.
      c.UpdateGuideLines();
    }

    public Brush Stroke
    {
      get => (Brush)GetValue(StrokeProperty);
      set => SetValue(StrokeProperty, value);
    }

    #endregion

    static ExtentIndicator()
    {
      // The coerce callback ignores any assigned value and returns Barycentric. The NaN default
      // for the zoom factor keeps labels hidden until a real zoom value arrives, as
      // BuildFormattedText shows.
      PixelCoordinateSystemProperty.OverrideMetadata(typeof(ExtentIndicator), 
        new FrameworkPropertyMetadata(Controls.PixelCoordinateSystem.Barycentric, null, CoercePixelCoordinateSystem));
      ActualZoomFactorKey.OverrideMetadata(typeof(ExtentIndicator),
        new PropertyMetadata(double.NaN, OnActualZoomFactorChanged));
    }

    public ExtentIndicator()
    {
      ImageSourceChanged += ExtentIndicator_ImageSourceChanged;
      // A canvas swap is replayed as an image-source change carrying the new canvas's image, or
      // null if there is no canvas, so sizing follows the same path.
      ParentDisplayCanvasChanged += (s, e) =>
        ExtentIndicator_ImageSourceChanged(s, new ImageSourceChangedEventArgs(
          DisplayCanvas.ImageSourceChangedEvent, s, null, e.NewValue?.ImageSource));
    }

    private GuidelineSet _guideLines;

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);

      // draw extent indicator
      drawingContext.PushGuidelineSet(_guideLines);
      // The lines run from -0.5 to OverlayWidth - 1.5, which is PixelWidth - 0.5 given the +1
      // sizing below, so they cross the full image.
      drawingContext.DrawLine(new Pen(Stroke, EffectiveLineWidth), new Point(-0.5, OriginY), new Point(OverlayWidth - 1.5, OriginY));
      drawingContext.DrawLine(new Pen(Stroke, EffectiveLineWidth), new Point(OriginX, -0.5), new Point(OriginX, OverlayHeight - 1.5));
      if (ParentDisplayCanvas == null || ParentDisplayCanvas.ImageSource == null)
        return;

      // draw outlined pixel count labels
      var width = OriginX;
      var height = OriginY;
      // The counts leave out the origin pixel itself. For a 100-pixel-wide image with OriginX =
      // 30, the labels read 30 on the left and 69 on the right.
      var xcnt = ParentDisplayCanvas.ImageSource.PixelWidth - OriginX - 1;
      var ycnt = ParentDisplayCanvas.ImageSource.PixelHeight - OriginY - 1;

      if (width > 0)
      {
        var txt = BuildFormattedText(width.ToString());
        if (txt != null)
        {
          var p0x = (width - txt.Width) / 2;
          var p0y = OriginY;
          // Horizontal labels sit below the line unless more rows lie above than below, in which
          // case they move up by their own height.
          if (height > ycnt)
            p0y -= txt.Height;

          DrawOutlined(drawingContext, BuildFormattedText(width.ToString()), new Point(p0x, p0y));
        }
      }
      if (xcnt > 0)
      {
        var txt = BuildFormattedText(xcnt.ToString());
        if (txt != null)
        {
          var p0x = OriginX + (xcnt - txt.Width) / 2;
          var p0y = OriginY;
          if (height > ycnt)
            p0y -= txt.Height;

          DrawOutlined(drawingContext, BuildFormattedText(xcnt.ToString()), new Point(p0x, p0y));
        }
      }
      if (height > 0)
      {
        var txt = BuildFormattedText(height.ToString());
        if (txt != null)
        {
          // A 90 degree clockwise rotation puts the text between x = -Height and 0. Adding Height
          // places it just right of the vertical line, and subtracting it again moves it left when
          // more columns lie left of the origin.
          var p0x = OriginX + txt.Height;
          var p0y = (height - txt.Width) / 2;
          if (width > xcnt)
            p0x -= txt.Height;

          DrawOutlined(drawingContext, BuildFormattedText(height.ToString()), new Point(p0x, p0y), new RotateTransform(90));
        }
      }
      if (ycnt > 0)
      {
        var txt = BuildFormattedText(ycnt.ToString());
        if (txt != null)
        {
          var p0x = OriginX + txt.Height;
          var p0y = OriginY + (ycnt - txt.Width) / 2;
          if (width > xcnt)
            p0x -= txt.Height;

          DrawOutlined(drawingContext, BuildFormattedText(ycnt.ToString()), new Point(p0x, p0y), new RotateTransform(90));
        }
      }
    }

    private void ExtentIndicator_ImageSourceChanged(object sender, ImageSourceChangedEventArgs e)
    {
      OverlayX = 0;      // coordinates of guide lines are shifted by 0.5 pixel. So x and y must be set to 0 to prevent
      OverlayY = 0;      // shifting the overlay at the same time.
      if (e != null && e.NewValue != null)
      {
        // When the new source is null, the size is left as it was.
        OverlayWidth = e.NewValue.PixelWidth + 1;
        OverlayHeight = e.NewValue.PixelHeight + 1;
      }
    }

    private static object CoercePixelCoordinateSystem(DependencyObject d, object v) => 
      Controls.PixelCoordinateSystem.Barycentric;

    protected static void OnActualZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is ExtentIndicator c))
        return;

      // Zoom changes the label font size, so a redraw is forced here as well as rebuilding the
      // guidelines.
      c.UpdateGuideLines();
      c.InvalidateVisual();
    }

    private FormattedText BuildFormattedText(string txt)
    {
      // Returns null until a zoom factor is known, and every caller skips drawing on null. At zoom
      // 4, a FontSize of 12 becomes 3 image units.
      if (double.IsNaN(ActualZoomFactor))
        return null;

      return new FormattedText(txt, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
        new Typeface(FontFamily, FontStyle, FontWeights.Bold, FontStretch), FontSize / ActualZoomFactor, Stroke, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    private void DrawOutlined(DrawingContext dc, FormattedText txt, Point pos, Transform transformation = null)
    {
      if (txt == null)
        return;

      // Children apply in order, so the text rotates about its own top-left corner before it is
      // moved to pos.
      var transform = new TransformGroup();
      if (transformation != null)
        transform.Children.Add(transformation);
      transform.Children.Add(new TranslateTransform(pos.X, pos.Y));
      var geometry = txt.BuildGeometry(new Point(0, 0));
      // Drawing the black outline pen first and the Stroke fill second leaves a dark border around
      // the glyphs, so labels stay readable on any image.
      geometry.Transform = transform;

      // outline
      dc.DrawGeometry(null, new Pen(Brushes.Black, EffectiveLineWidth), geometry);
      // text
      dc.DrawGeometry(Stroke, null, geometry);
    }

    private void UpdateGuideLines()
    {
      // With a line width of 1, the offset is 1, so the guidelines sit at OriginX + 1 and OriginY
      // + 1.
      var offset = 0.5 * EffectiveLineWidth + 0.5;
      _guideLines = new GuidelineSet(
        new double[] { OriginX + offset },
        new double[] { OriginY + offset }
      );
      // Frozen, so OnRender can reuse the same instance on every redraw until the next origin or
      // zoom change.
      _guideLines.Freeze();
    }
  }
}
