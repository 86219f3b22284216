/*
 * Lets the user paint the image's overlay mask with a rectangular or elliptical brush. While the
 * tool is loaded, mouse handlers on the parent editor keep PixelLocation at the image pixel under
 * the cursor, or NaN when the cursor is off the image, and OnRender outlines the brush there. A
 * left press or drag with no modifier keys calls DrawBits, which stamps the brush at each point on
 * the line from _lastLocation to PixelLocation. _lastLocation is set on press, advanced after each
 * drag stamp and reset to NaN on release.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Evtetix.Cvb.Imaging;
using Evtetix.Cvb.Wpf.Controls;
using Evtetix.Cvb.Wpf.ImageEditorTools;
using Evtetix.Cvb.Wpf.Utility;

namespace Evtetix.Cvb.Wpf.BitOverlays
{
    /// <summary>
    /// A tool that draws bits to the image overlay mask with various brush settings.
    /// </summary>
    public class BrushBitOverlay : BitOverlayBase
    {
        /// <summary>
        /// Gets or sets the height in pixels of the brush shape.
        /// </summary>
        public int PixelHeight
        {
            get { return (int)GetValue(PixelHeightProperty); }
            set { SetValue(PixelHeightProperty, value); }
        }
        public static readonly DependencyProperty PixelHeightProperty = DependencyProperty.Register(
            "PixelHeight", typeof(int), typeof(BrushBitOverlay), new FrameworkPropertyMetadata(3, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the location of the brush shape in pixel coordinates.
        /// </summary>
        /// <value>The preview pixel location.</value>
        public Point PixelLocation
        {
            get { return (Point)GetValue(PixelLocationProperty); }
            private set { SetValue(PixelLocationKey, value); }
        }
        private static readonly DependencyPropertyKey PixelLocationKey = DependencyProperty.RegisterReadOnly("PixelLocation",
            typeof(Point), typeof(BrushBitOverlay),
            new FrameworkPropertyMetadata(DisplayCanvas.NaNPoint, FrameworkPropertyMetadataOptions.AffectsRender, null, CoercePixelLocation));
        public static readonly DependencyProperty PixelLocationProperty = PixelLocationKey.DependencyProperty;

        /// <summary>
        /// Floors to whole pixels so the preview and the stamps share one pixel grid, e.g. (4.7,
        /// 2.2) becomes (4, 2); NaN stays NaN, which keeps the preview hidden.
        /// </summary>
        private static object CoercePixelLocation(DependencyObject d, object baseValue)
        {
            if (baseValue != null)
            {
                Point p = (Point)baseValue;
                return new Point(Math.Floor(p.X), Math.Floor(p.Y));
            }
            return DisplayCanvas.NaNPoint;
        }

        /// <summary>
        /// Gets or sets the width in pixels of the brush shape.
        /// </summary>
        public int PixelWidth
        {
            get { return (int)GetValue(PixelWidthProperty); }
            set { SetValue(PixelWidthProperty, value); }
        }
        public static readonly DependencyProperty PixelWidthProperty = DependencyProperty.Register(
            "PixelWidth", typeof(int), typeof(BrushBitOverlay), new FrameworkPropertyMetadata(3, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the shape of the brush, defaults to <see cref="BitBrushShape.Ellipse"/>.
        /// </summary>
        public BitBrushShape Shape
        {
            get { return (BitBrushShape)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }
        public static readonly DependencyProperty ShapeProperty = DependencyProperty.Register("Shape",
            typeof(BitBrushShape), typeof(BrushBitOverlay), new FrameworkPropertyMetadata(BitBrushShape.Ellipse, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The outline is drawn twice, a 3 px half-transparent white pen under a 1 px black pen, so
        /// it stays visible on dark and light images; both pens are frozen once and shared by all
        /// instances.
        /// </summary>
        private static readonly Pen BackgroundPen;
        private static readonly Pen ForegroundPen;

        static BrushBitOverlay()
        {
            Brush backgroundBrush = new SolidColorBrush(new Color() { A = 128, R = 255, G = 255, B = 255 }).GetAsFrozen() as Brush;
            BackgroundPen = new Pen(backgroundBrush, 3).GetAsFrozen() as Pen;

            ForegroundPen = new Pen(Brushes.Black, 1).GetAsFrozen() as Pen;

            // CoerceToolCursor replaces this pen cursor with Arrow while CanDraw is false.
            ToolCursorProperty.OverrideMetadata(typeof(BrushBitOverlay),
                new PropertyMetadata(Cursors.Pen, null, CoerceToolCursor));
        }

        /// <summary>
        /// Image pixel where the current stroke last stamped; NaN means no stroke is in progress,
        /// so DrawBits stamps a single point.
        /// </summary>
        private Point _lastLocation = DisplayCanvas.NaNPoint;

        /// <summary>
        /// Creates a new <see cref="BrushBitOverlay"/>.
        /// </summary>
        /// <param name="editor">The parent image editor the tool will attach itself to.</param>
        public BrushBitOverlay(ImageEditor editor)
            : base(editor)
        {
            // Subscribing on Loaded and unsubscribing on Unloaded means a tool outside the visual
            // tree gets no editor mouse or zoom events.
            AddHandler(LoadedEvent, new RoutedEventHandler((sender, e) =>
                {
                    ParentActualZoomFactorChanged += ParentEditor_ActualZoomChanged;
                    ParentActualZoomCenterChanged += ParentEditor_ActualZoomChanged;

                    ParentEditor.MouseMove += ParentEditor_MouseMove;
                    ParentEditor.MouseDown += ParentEditor_MouseDown;
                    ParentEditor.MouseUp += ParentEditor_MouseUp;
                }), true);

            AddHandler(UnloadedEvent, new RoutedEventHandler((sender, e) =>
            {
                ParentEditor.MouseMove -= ParentEditor_MouseMove;
                ParentEditor.MouseDown -= ParentEditor_MouseDown;
                ParentEditor.MouseUp -= ParentEditor_MouseUp;

                ParentActualZoomCenterChanged -= ParentEditor_ActualZoomChanged;
                ParentActualZoomFactorChanged -= ParentEditor_ActualZoomChanged;
            }), true);
        }

        /// <summary>
        /// The preview is placed in screen coordinates derived from image coordinates, so every
        /// zoom or pan change must re-render it.
        /// </summary>
        private void ParentEditor_ActualZoomChanged(object sender, DisplayZoomEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Starts a stroke at the clicked pixel and stamps at once. Marking the event handled stops
        /// handlers that skip handled events from acting on the same click; other buttons or held
        /// modifiers leave it unhandled.
        /// </summary>
        private void ParentEditor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed &&
                Keyboard.Modifiers == 0 &&
                e.OriginalSource is DisplayCanvas)
            {
                _lastLocation = GetImagePosition(e);

                DrawBits();

                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        private void ParentEditor_MouseMove(object sender, MouseEventArgs e)
        {
            // Reset first so the event passes on unless a drag stamp consumes it.
            e.Handled = false;

            if (CanDraw && e.OriginalSource is DisplayCanvas)
            {
                Point position = GetImagePosition(e);
                if (ParentEditor.Image.Bounds.Contains(position))
                {
                    PixelLocation = position;

                    if (e.LeftButton == MouseButtonState.Pressed &&
                        Keyboard.Modifiers == 0)
                    {
                        // Stamping before advancing _lastLocation makes the segment run from the
                        // previous pixel to this one.
                        DrawBits();

                        _lastLocation = position;

                        e.Handled = true;
                    }
                    return;
                }
            }

            // Off the image, over another element or without an overlay mask, the preview is
            // hidden and DrawBits does nothing.
            PixelLocation = DisplayCanvas.NaNPoint;
        }

        private void ParentEditor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the stroke so the next press does not join the previous one.
            _lastLocation = DisplayCanvas.NaNPoint;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Null makes the tool invisible to hit testing, so input reaches the DisplayCanvas
            // that the handlers expect as OriginalSource.
            return null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Double.IsNaN(PixelLocation.X) || Double.IsNaN(PixelLocation.Y))
            {
                return;
            }

            // Clips the outline to the image viewport; the finally pops the clip even if drawing
            // throws.
            drawingContext.PushClip(new RectangleGeometry(ImageViewportRect));
            try
            {
                System.Windows.Rect rect;

                if (Shape == BitBrushShape.Ellipse)
                {
                    // Centres on the pixel's middle with radii of half the size plus 0.5, so the
                    // outline encloses whole pixels: width 5 at x = 10 gives centre 10.5 and
                    // radius 2.5, spanning 8 to 13, i.e. pixels 8 to 12. The translated rect's
                    // location and size serve as centre and radii.
                    rect = ParentEditor.TranslateRectFromImage(new System.Windows.Rect(
                        new Point(PixelLocation.X + 0.5, PixelLocation.Y + 0.5),
                        new Size(PixelWidth / 2 + 0.5, PixelHeight / 2 + 0.5)));
                    drawingContext.DrawEllipse(null, BackgroundPen, rect.Location, rect.Width, rect.Height);
                    drawingContext.DrawEllipse(null, ForegroundPen, rect.Location, rect.Width, rect.Height);
                }
                else
                {
                    // Uses the same offset as the rectangle stamp in DrawBits: width 4 at x = 10
                    // starts at 8 and covers pixels 8 to 11, so even sizes reach one pixel further
                    // left.
                    rect = ParentEditor.TranslateRectFromImage(
                        new System.Windows.Rect(new Point(PixelLocation.X - PixelWidth / 2, PixelLocation.Y - PixelHeight / 2), new Size(PixelWidth, PixelHeight)));
                    drawingContext.DrawRectangle(null, BackgroundPen, rect);
                    drawingContext.DrawRectangle(null, ForegroundPen, rect);
                }
            }
            finally
            {
                drawingContext.Pop();
            }
        }

        private void DrawBits()
        {
            if (Double.IsNaN(PixelLocation.X) ||
                Double.IsNaN(PixelLocation.Y) ||
                ParentEditor.OverlayCanvas == null ||
                ParentEditor.Image == null)
            {
                return;
            }

            Point2D[] positions;
            // With no stroke in progress, only the current pixel is stamped; otherwise each point
            // that CalculatePointsOnLine gives between the two pixels is stamped.
            if (Double.IsNaN(_lastLocation.X) ||
                Double.IsNaN(_lastLocation.Y))
            {
                positions = new Point2D[] { new Point2D((int)PixelLocation.X, (int)PixelLocation.Y) };
            }
            else
            {
                var line = new Geometry2D.LineSegment((int)_lastLocation.X, (int)_lastLocation.Y,
                    (int)PixelLocation.X, (int)PixelLocation.Y);
                positions = line.CalculatePointsOnLine();
            }

            // All stamps of one call fall inside a single pixel-content change block, which is
            // disposed even if a fill throws.
            using (ParentEditor.Image.StartPixelContentChangeBlock())
            {
                // Ellipses need both sizes to be at least 3, and smaller brushes fall back to
                // rectangles. Radii are integer halves, so widths 5 and 4 both give radius 2.
                if (Shape == BitBrushShape.Ellipse &&
                    PixelWidth >= 3 && PixelHeight >= 3)
                {
                    foreach (var position in positions)
                    {
                        OverlayBitDrawer.FillEllipse(ParentEditor.Image, DrawMode,
                            position.X, position.Y, PixelWidth / 2, PixelHeight / 2);
                    }
                }
                else
                {
                    foreach (var position in positions)
                    {
                        OverlayBitDrawer.FillRectangle(ParentEditor.Image, DrawMode,
                            new Rect(
                                new Point2D(position.X - PixelWidth / 2, position.Y - PixelHeight / 2),
                                new Size2D(PixelWidth, PixelHeight)));
                    }
                }
            }
        }
    }
}
