namespace Evtetix.Cvb.Wpf.BitOverlays
{
    using Adorners;
    using Overlays;
    using Utility;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Adorner that previews a line dragged with the left mouse button and burns it into the
    /// editor's image on release. StartPoint and EndPoint hold image pixel coordinates, and NaN in
    /// either means no line is in progress.
    /// </summary>
    public class LineBitOverlay : BitOverlayBase
    {
        /// <summary>
        /// The radius of an indicated point.
        /// </summary>
        private const double PointRadius = 3d;

        /// <summary>
        /// The arc size of aforementined radius.
        /// </summary>
        private static readonly Size ArcSize = new Size(PointRadius, PointRadius);

        /// <summary>
        /// The background is half-transparent white (alpha 128 of 255), so the preview stays
        /// visible over both dark and light image content.
        /// </summary>
        private static readonly Color BackgroundColor = new Color { A = 128, R = 255, G = 255, B = 255 };
        /// <summary>
        /// Frozen brushes and pens are shared by every instance and every render pass, and they
        /// cannot be modified after freezing.
        /// </summary>
        private static readonly Brush BackgroundBrush = new SolidColorBrush(BackgroundColor).GetAsFrozen() as Brush;
        private static readonly Pen BackgroundPen = new Pen(BackgroundBrush, PointRadius).GetAsFrozen() as Pen;
        private static readonly Pen ForegroundPen = new Pen(Brushes.Black, 1).GetAsFrozen() as Pen;

        /// <summary>
        /// Identifies the <see cref="EndPoint"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey EndPointKey =
            DependencyProperty.RegisterReadOnly(
                "EndPoint",
                typeof(Point),
                typeof(LineBitOverlay),
                new FrameworkPropertyMetadata(
                    Controls.DisplayCanvas.NaNPoint,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    null,
                    CoercePoint
                )
            );

        public static readonly DependencyProperty EndPointProperty = EndPointKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="StartPoint"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey StartPointKey =
            DependencyProperty.RegisterReadOnly(
                "StartPoint",
                typeof(Point),
                typeof(LineBitOverlay),
                new FrameworkPropertyMetadata(
                    Controls.DisplayCanvas.NaNPoint,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    null,
                    CoercePoint
                )
            );

        public static readonly DependencyProperty StartPointProperty = StartPointKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="Thickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register(
                "Thickness",
                typeof(int),
                typeof(LineBitOverlay),
                new FrameworkPropertyMetadata(
                    1,
                    FrameworkPropertyMetadataOptions.AffectsRender
                )
            );

        /// <summary>
        /// Gets the ending point of the line to draw.
        /// </summary>
        /// <value>
        /// A <see cref="Point"/> containing the coordinates of the line ending point.
        /// </value>
        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            private set { SetValue(EndPointKey, value); }
        }

        /// <summary>
        /// Both point properties snap to whole pixels, clamp at zero and, when the adorned display
        /// has an image, clamp to the last pixel index. For example, (-2.7, 640.4) on a 640x480
        /// image becomes (0, 479). NaN passes through unchanged, because every comparison with NaN
        /// is false and Floor keeps NaN, so the "no point" sentinel survives coercion.
        /// </summary>
        private static object CoercePoint(DependencyObject d, object value)
        {
            if (d is LineBitOverlay overlay)
            {
                var point = (Point)value;

                // Floor is applied before clamping, so -0.5 becomes -1 and is then raised to 0,
                // rather than being truncated toward zero.
                point.X = Math.Floor(point.X);
                point.Y = Math.Floor(point.Y);

                // Coerce against negative coordinates
                if (point.X < 0)
                {
                    point.X = 0;
                }

                if (point.Y < 0)
                {
                    point.Y = 0;
                }

                // Coerce against an existing image
                if (overlay.AdornedElement is Controls.Display display
                    && (display.ImageSource != null))
                {
                    // Coerce against image size maximum
                    if (point.X >= display.ImageSource.PixelWidth)
                    {
                        point.X = display.ImageSource.PixelWidth - 1;
                    }

                    if (point.Y >= display.ImageSource.PixelHeight)
                    {
                        point.Y = display.ImageSource.PixelHeight - 1;
                    }
                }

                return point;
            }

            // A non-LineBitOverlay owner never occurs for these keys, so the value is returned
            // untouched.
            return value;
        }

        /// <summary>
        /// Gets the starting point of the line to draw.
        /// </summary>
        /// <value>
        /// A <see cref="Point"/> containing the coordinates of the line starting point.
        /// </value>
        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            private set { SetValue(StartPointKey, value); }
        }

        /// <summary>
        /// Gets or sets the thickness of the line to be drawn.
        /// </summary>
        /// <value>
        /// The thickness of the plotted line defaults to 1 pixel.
        /// </value>
        public int Thickness
        {
            get { return (int)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LineBitOverlay"/> class.
        /// </summary>
        /// <param name="editor">
        /// The <see cref="ImageEditor"/> containing the display of the edited image. This value will
        /// be assigned to the <see cref="Overlays.OverlayBase.ParentEditor"/> property and cannot be changed
        /// thereafter.</param>
        public LineBitOverlay(Controls.ImageEditor editor)
            : base(editor)
        {
            // Add local event handlers
            AddHandler(LoadedEvent, new RoutedEventHandler((sender, e) =>
            {
                // Add general event handlers
                ParentActualZoomFactorChanged += ParentEditor_ActualZoomChanged;
                // A change to either the zoom factor or the zoom center moves the screen position
                // of the image points, so both trigger a redraw.
                ParentActualZoomCenterChanged += ParentEditor_ActualZoomChanged;

                // Add specific (mouse) event handlers
                ParentEditor.MouseMove += ParentEditor_MouseMove;
                ParentEditor.MouseDown += ParentEditor_MouseDown;
                ParentEditor.MouseUp += ParentEditor_MouseUp;

                // Losing capture, including when another control takes it, resets both points and
                // so cancels the drag.
                ParentEditor.LostMouseCapture += ParentEditor_LostMouseCapture;
            }), true);

            // Unloaded detaches everything that Loaded attached, so the editor holds no references
            // to an unloaded overlay. A reload attaches the handlers once again.
            AddHandler(UnloadedEvent, new RoutedEventHandler((sender, e) =>
            {
                ParentEditor.LostMouseCapture -= ParentEditor_LostMouseCapture;

                // Remove specific (mouse) event handlers
                ParentEditor.MouseMove -= ParentEditor_MouseMove;
                ParentEditor.MouseDown -= ParentEditor_MouseDown;
                ParentEditor.MouseUp -= ParentEditor_MouseUp;

                // Remove general event handlers
                ParentActualZoomCenterChanged -= ParentEditor_ActualZoomChanged;
                ParentActualZoomFactorChanged -= ParentEditor_ActualZoomChanged;
            }), true);
        }

        #region Parent editor event handlers

        /// <summary>
        /// Only the rendering depends on zoom, and the stored points are in image coordinates, so
        /// they stay valid.
        /// </summary>
        private void ParentEditor_ActualZoomChanged(object sender, Controls.DisplayZoomEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Starts a drag only on a press over the display canvas, inside the image bounds, and
        /// without Ctrl. Ctrl-clicks are left for other behaviors.
        /// </summary>
        private void ParentEditor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a line.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // Abort when the surface is not the part we are interested in.
            if (!(e.OriginalSource is Controls.DisplayCanvas canvas))
            {
                return;
            }

            // Translate mouse button down position to image coordinates
            var pos = GetImagePosition(e);

            // Abort when we are not inside of image
            if (!ParentEditor.Image.Bounds.Contains(pos))
            {
                return;
            }

            // Abort when control key pressed
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                return;
            }

            // Try to capture the mouse now, if that fails abort
            if (!ParentEditor.CaptureMouse())
            {
                // If capture fails, the start point is cleared so that later moves do not draw a
                // preview.
                StartPoint = Controls.DisplayCanvas.NaNPoint;
                return;
            }

            // Consider the event as handled then and load the start point
            StartPoint = pos;
        }

        /// <summary>
        /// While a start point exists, EndPoint follows the mouse inside the image. Leaving the
        /// image, or moving without a start point, clears EndPoint, which hides the preview and
        /// turns a release into a plain click.
        /// </summary>
        private void ParentEditor_MouseMove(object sender, MouseEventArgs e)
        {
            if (!StartPoint.IsNaN())
            {
                // Translate mouse button down position to image coordinates
                var pos = GetImagePosition(e);

                // Stay inside of image limits
                if (ParentEditor.Image.Bounds.Contains(pos))
                {
                    // Update end point and request redraw
                    EndPoint = pos;
                    return;
                }
            }

            if (!EndPoint.IsNaN())
            {
                EndPoint = Controls.DisplayCanvas.NaNPoint;
            }
        }

        private void ParentEditor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases of other buttons during a left drag are ignored.
            if (!StartPoint.IsNaN() && e.LeftButton == MouseButtonState.Released)
            {
                // The integer casts are exact because coercion has already floored both points.
                var p0 = new Point2D((int)StartPoint.X, (int)StartPoint.Y);
                var p1 = new Point2D((int)EndPoint.X, (int)EndPoint.Y);

                // Draw ROI on underlying image if this was no simple click
                if (!StartPoint.IsNaN() && !EndPoint.IsNaN())
                {
                    // Edit underlying image content
                    OverlayBitDrawer.DrawLine(ParentEditor.Image, DrawMode, Thickness, p0, p1);
                }
                
                // Releasing capture raises LostMouseCapture, and that handler resets both points
                // to NaN.
                ParentEditor.ReleaseMouseCapture();
            }
        }

        private void ParentEditor_LostMouseCapture(object sender, MouseEventArgs e)
        {
            StartPoint = Controls.DisplayCanvas.NaNPoint;
            EndPoint = Controls.DisplayCanvas.NaNPoint;
        }

        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // The preview is drawn only once both ends exist, so a press without a move draws
            // nothing.
            if (StartPoint.IsNaN() || EndPoint.IsNaN())
            {
                return;
            }

            var geometry = CreateLineGeometry();

            // The wide translucent pen behind the thin black pen acts as a halo, keeping the
            // outline readable on any background.
            drawingContext.DrawGeometry(BackgroundBrush, BackgroundPen, geometry);
            drawingContext.DrawGeometry(null, ForegroundPen, geometry);
        }

        /// <summary>
        /// Builds the preview in display coordinates. The 0.5 offset aims at the pixel centers, so
        /// for example pixel (10, 4) maps from image point (10.5, 4.5).
        /// </summary>
        private Geometry CreateLineGeometry()
        {
            var p0 = ParentEditor.TranslatePointFromImage(new Point(StartPoint.X + 0.5d, StartPoint.Y + 0.5d));
            var p1 = ParentEditor.TranslatePointFromImage(new Point(EndPoint.X + 0.5d, EndPoint.Y + 0.5d));

            var geometry = new StreamGeometry();

            using (var context = geometry.Open())
            {
                // Calculate the line thickness in display pixels
                var pixelThickness = Thickness * ParentEditor.ActualZoomFactor;

                // Do simple rendering for thickness up to 1 px
                if (pixelThickness <= 1)
                {
                    // At one display pixel or less, a single segment is enough. Marking the figure
                    // closed only adds a return stroke over the same line.
                    context.BeginFigure(p0, isClosed: true, isFilled: false);
                    context.LineTo(p1, isStroked: true, isSmoothJoin: false);
                }
                else
                {
                    // Build up line vector
                    var lineVector = p1 - p0;

                    // Length of the line
                    var lineLength = lineVector.Length;

                    // Normalize line vector
                    var lineNormVector = lineVector / lineLength;

                    // Reduce thickness by 1 px
                    var numPixelsSmaller = pixelThickness - 1;

                    // Calculate the counterclockwise ortogonal vector with length of rectangle's height (line thickness)
                    var orthoLineVector = lineNormVector.GetOrthogonal(Direction.CounterClockwise) * (pixelThickness - 1);

                    // Calculate virtual rectangle edge points
                    var p00 = p0 - lineNormVector * (pixelThickness / 2) + lineNormVector.GetOrthogonal(Direction.Clockwise) * (numPixelsSmaller / 2d);
                    var p01 = p00 + lineNormVector * (lineLength + pixelThickness);
                    var p10 = p01 + orthoLineVector;
                    var p11 = p00 + orthoLineVector;

                    context.BeginFigure(p00, isClosed: true, isFilled: true);
                    context.LineTo(p01, isStroked: true, isSmoothJoin: true);
                    context.LineTo(p10, isStroked: true, isSmoothJoin: true);
                    context.LineTo(p11, isStroked: true, isSmoothJoin: true);
                }
            }

            // Freezing lets WPF render the geometry without tracking changes. It is rebuilt on
            // every render pass.
            geometry.Freeze();

            return geometry;
        }
    }
}
