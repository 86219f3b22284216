using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Adorners
{
    using Geometry = System.Windows.Media.Geometry; // Evtetix.Cvb.Geometry is a namespace
    /// <summary>
    /// Adorner that measures the distance between two points.
    /// </summary>
    public class MeasureLineAdorner : TextAdorner
    {
        #region Private fields

        /// <summary>
        /// Radius of the end point circles and the length of the arrow head strokes, in adorner
        /// units.
        /// </summary>
        const double PointRadius = 3;
        static readonly Size ArcSize = new Size(PointRadius, PointRadius);
        /// <summary>
        /// Radius of the arc that marks the angle at the start point; also used as the degree limit
        /// above which the angle text is rotated and the arrow head is drawn.
        /// </summary>
        const double AngleRadius = 20;
        static readonly Size AngleSize = new Size(AngleRadius, AngleRadius);

        #endregion Private fields

        #region Public properties

        #region Angle

        /// <summary>
        /// Angle between start and end point.
        /// </summary>
        public Angle Angle
        {
            get => (Angle)GetValue(AngleProperty);
        }

        static readonly DependencyPropertyKey AngleKey = DependencyProperty.RegisterReadOnly(
            nameof(Angle),
            typeof(Angle),
            typeof(MeasureLineAdorner),
            new PropertyMetadata(
                Cvb.Angle.FromRadians(double.NaN),
                null,
                CoerceAngle));
        /// <summary>
        /// Identifies the <see cref="Angle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = AngleKey.DependencyProperty;
        /// <summary>
        /// Angle is never set directly; it is only recomputed here when EndPoint changes, and stays
        /// NaN while either point is undefined.
        /// </summary>
        static object CoerceAngle(DependencyObject d, object value)
        {
            if (d is MeasureLineAdorner instance
                && !instance.StartPoint.IsNaN()
                && !instance.EndPoint.IsNaN())
            {
                // The angle follows the vector from start to end, so swapping the points changes
                // the angle's sign or direction.
                return (instance.EndPoint - instance.StartPoint).CalculatePhi();
            }
            return Cvb.Angle.FromRadians(double.NaN);
        }

        #endregion Angle

        #region CoordinateMode

        /// <summary>
        /// Coordinate mode for the measurement.
        /// </summary>
        public CoordinateMode CoordinateMode
        {
            get => (CoordinateMode)GetValue(CoordinateModeProperty);
            set => SetValue(CoordinateModeProperty, value);
        }
        /// <summary>
        /// Identifies the <see cref="CoordinateMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CoordinateModeProperty = DependencyProperty.Register(
            nameof(CoordinateMode),
            typeof(CoordinateMode),
            typeof(MeasureLineAdorner),
            new PropertyMetadata(CoordinateMode.Pixel));

        #endregion CoordinateMode

        #region Distance

        /// <summary>
        /// Distance between start and end point.
        /// </summary>
        public double Distance
        {
            get => (double)GetValue(DistanceProperty);
        }

        static readonly DependencyPropertyKey DistanceKey = DependencyProperty.RegisterReadOnly(
            nameof(Distance),
            typeof(double),
            typeof(MeasureLineAdorner),
            new PropertyMetadata(
                double.NaN,
                null,
                CoerceDistance));

        /// <summary>
        /// Identifies the <see cref="Distance"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DistanceProperty = DistanceKey.DependencyProperty;

        /// <summary>
        /// Same rule as CoerceAngle: NaN unless both points are defined, otherwise the length in
        /// image pixels, e.g. (0,0) to (3,4) gives 5.
        /// </summary>
        static object CoerceDistance(DependencyObject d, object value)
        {
            if (d is MeasureLineAdorner instance
                && !instance.StartPoint.IsNaN()
                && !instance.EndPoint.IsNaN())
            {
                return (instance.EndPoint - instance.StartPoint).Length;
            }
            return double.NaN;
        }

        #endregion Distance

        #region The start point

        #region EndPoint

        /// <summary>
        /// End point of the measurement, image coordinates.
        /// </summary>
        public Point EndPoint
        {
            get => (Point)GetValue(EndPointProperty);
            private set => SetValue(EndPointKey, value);
        }

        static readonly DependencyPropertyKey EndPointKey = DependencyProperty.RegisterReadOnly(
            nameof(EndPoint),
            typeof(Point),
            typeof(MeasureLineAdorner),
            new FrameworkPropertyMetadata(
                DisplayCanvas.NaNPoint,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnEndPointChanged,
                CoercePoint));
        /// <summary>
        /// Identifies the <see cref="EndPoint"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndPointProperty = EndPointKey.DependencyProperty;

        /// <summary>
        /// Only EndPoint changes trigger recomputing Angle and Distance, so setting StartPoint
        /// alone leaves both as they were until the mouse moves.
        /// </summary>
        static void OnEndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (Point)e.OldValue;
            var newValue = (Point)e.NewValue;
            if (oldValue != newValue)
            {
                d.CoerceValue(AngleProperty);
                d.CoerceValue(DistanceProperty);
            }
        }
        /// <summary>
        /// Shared by StartPoint and EndPoint, so both points follow the same clamping rules.
        /// </summary>
        static object CoercePoint(DependencyObject d, object value)
        {
            if (d is MeasureLineAdorner instance)
            {
                var p = (Point)value;

                // Flooring happens before clamping, so -0.4 becomes -1 and is then clamped to 0.
                if (instance.CoordinateMode == CoordinateMode.Pixel)
                {
                    // Floor the point so we hit the exact pixel.
                    p.X = Math.Floor(p.X);
                    p.Y = Math.Floor(p.Y);
                }

                // Image coordinates can never be less than zero.
                if (p.X < 0) p.X = 0;
                if (p.Y < 0) p.Y = 0;

                // Without an image source only the lower bound applies; the upper bound is the
                // last pixel, e.g. width 640 clamps X to 639.
                if (instance.AdornedElement is Display display && display.ImageSource != null)
                {
                    // If a subsampling factor larger than one was used,
                    // the pixel width of the unsampled image may be larger than
                    // the actual pixel width of the image source.
                    if (p.X >= display.ImageSource.PixelWidth) p.X = display.ImageSource.PixelWidth - 1;
                    if (p.Y >= display.ImageSource.PixelHeight) p.Y = display.ImageSource.PixelHeight - 1;
                }

                return p;
            }
            return value;
        }

        #endregion EndPoint

        #region StartPoint

        /// <summary>
        /// Start point of the measurement, image coordinates.
        /// </summary>
        public Point StartPoint
        {
            get => (Point)GetValue(StartPointProperty);
            set => SetValue(StartPointProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="StartPoint"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register(
            nameof(StartPoint),
            typeof(Point),
            typeof(MeasureLineAdorner),
            new FrameworkPropertyMetadata(
                DisplayCanvas.NaNPoint,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnStartPointChanged,
                CoercePoint));

        /// <summary>
        /// Setting a defined StartPoint while none was set starts a measurement and needs mouse
        /// capture; if capture fails the measurement is reset to NaN. Setting NaN ends the
        /// measurement and releases capture.
        /// </summary>
        static void OnStartPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (Point)e.OldValue;
            var newPointIsNaN = ((Point)e.NewValue).IsNaN();

            if (oldValue.IsNaN() && !newPointIsNaN)
            {
                // The null-conditional yields null for a non-adorner, and "?? true" then treats
                // that as a failed capture.
                if (!(d as MeasureLineAdorner)?.CaptureMouse() ?? true)
                {
                    (d as MeasureLineAdorner).StartPoint = DisplayCanvas.NaNPoint;
                }
            }
            else if (newPointIsNaN)
            {
                (d as MeasureLineAdorner).ReleaseMouseCapture();
            }
        }

        #endregion StartPoint

        #endregion The start point

        #endregion Public properties

        #region Construtor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureLineAdorner"/> class.
        /// </summary>
        /// <param name="adornedDisplay">The wrapper around the object being adorned.</param>
        public MeasureLineAdorner(Display adornedDisplay) : base(adornedDisplay)
        {
            // Monitor mouse movements and clicks.
            AddHandler(MouseMoveEvent, new MouseEventHandler(MeasureLineAdorner_MouseMove), true);
            // Handlers are registered with handledEventsToo so the measurement still follows the
            // mouse when another element has already handled the event.
            AddHandler(MouseUpEvent, new MouseButtonEventHandler(MeasureLineAdorner_MouseUp), true);
            // Losing capture, for example by releasing it on mouse up, clears both points and so
            // ends the measurement.
            AddHandler(LostMouseCaptureEvent, new MouseEventHandler(MeasureLineAdorner_LostMouseCapture), true);
        }

        #endregion Construtor(s)

        #region Event handlers

        void MeasureLineAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            if (!StartPoint.IsNaN() && AdornedElement is Display display && display.OverlayCanvas != null)
            {
                // While a start point exists, the end point follows the mouse in image coordinates
                // and is clamped by CoercePoint.
                EndPoint = display.OverlayCanvas.TranslatePointToImage(e.GetPosition(display.OverlayCanvas));
            }
            else if (!EndPoint.IsNaN())
            {
                EndPoint = DisplayCanvas.NaNPoint;
            }
        }

        void MeasureLineAdorner_LostMouseCapture(object sender, MouseEventArgs e)
        {
            StartPoint = DisplayCanvas.NaNPoint;
            EndPoint = DisplayCanvas.NaNPoint;
        }

        void MeasureLineAdorner_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!StartPoint.IsNaN() && e.LeftButton == MouseButtonState.Released)
            {
                // Releasing capture raises LostMouseCapture, which clears both points.
                ReleaseMouseCapture();
            }
        }

        #endregion Event handlers

        #region Event overrides

        /// <summary>
        /// Returns the end point circles, the connecting line and, for long enough lines, the angle
        /// arc with its arrow head. The out values are in adorner coordinates and are reused by
        /// OnRender for text placement.
        /// </summary>
        Geometry CreateMeasureGeometry(FormattedText distanceText, FormattedText angleText, out Point startPoint, out Point endPoint, out Vector direction, out double distance)
        {
            var display = AdornedElement as Display;

            // Map image coordinates to adorner coordinates.
            // It is better to define the points in adorner coordinates, because we need to deal with the overlay canvas
            // lines that are pixel aligned rather than subsampled image coordinates.
            // Screen pixels are usually much smaller than image pixels, meaning that a difference in position in image coordinates
            // can be a max of one pixel while deciding the drawing object length and/or could be real precision of the measurement.
            // Translating from the image coordinates is safer as the rounding issue is done in screen pixels instead of image pixel size.
            startPoint = display.TranslatePointFromImage(new Point(StartPoint.X + 0.5, StartPoint.Y + 0.5));
            endPoint = display.TranslatePointFromImage(new Point(EndPoint.X + 0.5, EndPoint.Y + 0.5));

            // All overlay lines are pixel aligned (at least they're set up to be), so they always get rendered in the middle of a pixel
            // with a width of one pixel. As a result, the middle of the pixel is where the measurement actually is.
            // To get more accurate measurement of distance and angles, all points are offset by half a pixel.

            direction = endPoint - startPoint;
            distance = direction.Length;
            // Normalizing a zero vector gives NaN components, so coincident points give NaN
            // geometry offsets.
            direction.Normalize();
            // Offsetting by the radius along the line makes the line start and stop on the circle
            // edges instead of their centres.
            var dirRadius = direction * PointRadius;

            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(startPoint + dirRadius, true, false);
                // Two half arcs are drawn because one ArcTo cannot draw a full circle when its
                // start and end points coincide.
                ctx.ArcTo(startPoint - dirRadius, ArcSize, 0, false, SweepDirection.Clockwise, true, false);
                ctx.ArcTo(startPoint + dirRadius, ArcSize, 0, false, SweepDirection.Clockwise, true, true);
                ctx.LineTo(endPoint - dirRadius, true, true);
                ctx.ArcTo(endPoint + dirRadius, ArcSize, 0, false, SweepDirection.Clockwise, true, true);
                ctx.ArcTo(endPoint - dirRadius, ArcSize, 0, false, SweepDirection.Clockwise, true, true);

                // Calculate what the angle is going to be.
                var a = Angle.Deg;
                var absA = Math.Abs(a);

                // Both limits are in adorner units and degrees: lines of 25 units or less, or
                // angles of 1 degree or less, get no angle arc.
                if (distance > 25 && absA > 1) // Don't draw if too small to avoid bunching.
                {
                    Point p0 = startPoint;
                    // The arc starts on the horizontal reference ray, AngleRadius to the right of
                    // the start point.
                    p0.X += AngleRadius;
                    // The sign of the angle picks the sweep so the arc runs from the horizontal
                    // ray toward the line.
                    var sweepDirection = a < 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    Point p1 = startPoint + direction * AngleRadius;

                    ctx.BeginFigure(new Point(p0.X - PointRadius, p0.Y), false, false);
                    ctx.LineTo(new Point(p0.X + PointRadius, p0.Y), true, false);
                    ctx.LineTo(p0, false, false);
                    ctx.ArcTo(p1, AngleSize, 0, false, sweepDirection, true, false);

                    // AngleRadius is reused here as a degree limit: only angles of 20 degrees or
                    // more get an arrow head on the arc.
                    if (absA >= AngleRadius)
                    {
                        // Perpendicular to the line, flipped by the sign of the angle so the arrow
                        // head points along the sweep.
                        var ortho = new Vector(direction.Y, -direction.X) * PointRadius * Math.Sign(a);
                        Point p2 = p1 + (direction * PointRadius) + ortho;
                        Point p3 = p1 - (direction * PointRadius) + ortho;
                        ctx.LineTo(p2, true, false);
                        ctx.LineTo(p3, false, false);
                        ctx.LineTo(p1, true, false);
                    }
                }
            }
            // Frozen so the geometry can be reused during rendering without change tracking.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Performs the actual adorning work if <see cref="TextAdorner.AdornedElement"/> is a <see cref="Display"/> and
        /// the start and end point are both defined.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific <see cref="T:System.Windows.UIElement" />. This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (StartPoint.IsNaN() || EndPoint.IsNaN())
            {
                return;
            }

            if (!(AdornedElement is Display display) || display.OverlayCanvas == null)
            {
                return;
            }            

            // Invariant culture keeps the dot as the decimal separator, e.g. 12.3456 shows as
            // "d=12.346".
            var distanceText = NewDefaultText($"d={Distance.ToString("0.###", CultureInfo.InvariantCulture)}");
            var angleText = NewDefaultText($"α={Angle}");
            Point startPos, endPos;
            Vector direction;
            double distance;
            var a = Angle.Deg;
            Geometry geometry = CreateMeasureGeometry(distanceText, angleText, out startPos, out endPos, out direction, out distance);
            // Brush and pen are frozen copies, so later changes to Foreground do not affect this
            // drawn frame.
            var pen = (new Pen((Foreground.GetAsFrozen() as Brush), 1)).GetAsFrozen() as Pen;
            Color bgColor = FontBackgroundColor;
            // Alpha 96 of 255 makes the fill about 38% opaque so the image stays visible
            // underneath.
            bgColor.A = 96;
            var brush = (new SolidColorBrush(bgColor)).GetAsFrozen() as Brush;
            drawingContext.DrawGeometry(brush, pen, geometry);

            var startText = NewDefaultText($"({(int)StartPoint.X},{(int)StartPoint.Y})");
            Point startCoordPos;

            // The start label goes below the start point for negative angles and above it
            // otherwise, to keep it off the line.
            startCoordPos = a < 0 ? new Point(startPos.X - startText.Width / 2, startPos.Y - startText.Height / 2) + new Vector(0, startText.Height) :
                                    new Point(startPos.X - startText.Width / 2, startPos.Y - startText.Height / 2) - new Vector(0, startText.Height);

            DrawString(drawingContext, startText, startCoordPos);

            var endText = NewDefaultText($"({(int)EndPoint.X},{(int)EndPoint.Y})");
            Point endCoordPos;

            // The end label is placed on the side away from the line, beyond the end circle (3 ×
            // radius).
            endCoordPos = direction.X < 0 ? new Point(endPos.X - 3 * PointRadius - endText.Width, endPos.Y - endText.Height / 2) :
                                            new Point(endPos.X + 3 * PointRadius, endPos.Y - endText.Height / 2);

            DrawString(drawingContext, endText, endCoordPos);

            // We place the distance text horizontally if it fits beside the start or end text.
            bool distanceTextFrontal = distance <= distanceText.Width || (a < 0 || distance <= distanceText.Width + startText.Width) && a >= 0;
            if (distanceTextFrontal)
            {
                // Start looking from the startPos or endPos and check if there is room. If not, then the text has to be placed diagonal.
                var ptD = endCoordPos;
                ptD += direction.X < 0 ? new Vector(-distanceText.Width - PointRadius , 0) : new Vector(endText.Width + PointRadius, 0);
                DrawString(drawingContext, distanceText, ptD);
            }
            else
            {
                // Rotating about the start point aligns the distance text with the line; the
                // offset centres it along the line.
                drawingContext.PushTransform(new RotateTransform(a, startPos.X, startPos.Y));                   
                var d = new Point(startPos.X + (distance - distanceText.Width) / 2, startPos.Y - distanceText.Height / 2);

                d += a < 0 ? new Vector(0, - distanceText.Height) : new Vector(0, distanceText.Height);

                // For lines pointing left the text is turned a further 180° about its own centre
                // so it does not read upside down.
                if (direction.X < 0)
                    drawingContext.PushTransform(new RotateTransform(180, d.X + distanceText.Width / 2, d.Y + distanceText.Height / 2));
                // Each PushTransform needs one Pop; try/finally keeps the stack balanced if
                // drawing throws.
                try
                {
                    DrawString(drawingContext, distanceText, d);
                }
                finally
                {
                    if (direction.X < 0)
                        drawingContext.Pop();
                    drawingContext.Pop();
                }
            }

            // We place the angle text horizontally if it fits beside the start or end text.
            var angleTextFits = Math.Abs(a) <= AngleRadius || distance <= angleText.Width;
            if (angleTextFits)
            {
                // Start looking from the endPos and check if there is room. If not, then the text has to be placed diagonal
                var ptA = endCoordPos;
                // If the distance text sits beside the end label, the angle text goes one line
                // below it.
                if (distanceTextFrontal)
                {
                    ptA += direction.X < 0 ? new Vector(-distanceText.Width - PointRadius, 0) : new Vector(endText.Width + PointRadius, 0);
                    ptA.Y += distanceText.Height;
                }
                else
                {
                    ptA += direction.X < 0 ? new Vector(-angleText.Width - PointRadius, 0) : new Vector(endText.Width + PointRadius, 0);
                }

                DrawString(drawingContext, angleText, ptA);
            }
            else
            {
                // Rotating by half the angle places the text in the middle of the angle arc.
                drawingContext.PushTransform(new RotateTransform(a / 2, startPos.X, startPos.Y));
                try
                {
                    DrawString(drawingContext, angleText, new Point(startPos.X + AngleRadius + 3 * PointRadius, startPos.Y - angleText.Height / 2));
                }
                finally
                {
                    drawingContext.Pop();
                }
            }
        }

        #endregion Event overrides
    }
}
