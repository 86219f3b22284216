using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Adorners
{
    using Rect = System.Windows.Rect; // Evtetix.Cvb.Rect is a type of the enclosing namespace
    /// <summary>
    /// An adorner that draws a selection rectangle in a display.
    /// </summary>
    /// <since>
    /// 29.10.2015
    /// </since>
    public class RectangleAdorner : TextAdorner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleAdorner"/> class and adds it to the given display
        /// </summary>
        /// <param name="adornedDisplay">The display that is the target of the <see cref="RectangleAdorner"/></param>
        /// <since>
        /// 29.03.2016
        /// </since>
        /// <history>
        /// 29.03.2016  created
        /// </history>
        public RectangleAdorner(Display adornedDisplay)
            :base(adornedDisplay)
        {
            // Loaded and Unloaded are taken even when another handler has already marked them
            // handled, so the mouse handlers below are always attached and removed in step with
            // the adorner's lifetime.
            AddHandler(
                FrameworkElement.LoadedEvent,
                new RoutedEventHandler(RectangleAdorner_Loaded),
                handledEventsToo: true);

            AddHandler(
                FrameworkElement.UnloadedEvent,
                new RoutedEventHandler(RectangleAdorner_Unloaded),
                handledEventsToo: true);
        }

        /// <summary>
        /// These are assigned in Loaded and handed back to RemoveHandler in Unloaded; they are null
        /// until the first Loaded.
        /// </summary>
        private MouseEventHandler _mouseMoveHandler = null;

        private MouseButtonEventHandler _mouseUpHandler = null;

        private MouseEventHandler _lostCaptureHandler = null;

        /// <summary>
        /// Mouse handlers are added here and removed in Unloaded, so a load/unload cycle leaves no
        /// extra registration behind. handledEventsToo lets the drag keep tracking while child
        /// elements mark mouse events handled.
        /// </summary>
        private void RectangleAdorner_Loaded(object sender, RoutedEventArgs e)
        {
            AddHandler(
                MouseMoveEvent,
                _mouseMoveHandler = new MouseEventHandler(RectangleAdorner_MouseMove),
                handledEventsToo: true);

            AddHandler(
                MouseUpEvent,
                _mouseUpHandler = new MouseButtonEventHandler(RectangleAdorner_MouseUp),
                handledEventsToo: true);

            AddHandler(
                LostMouseCaptureEvent,
                _lostCaptureHandler = new MouseEventHandler(RectangleAdorner_LostMouseCapture),
                handledEventsToo: true);
        }

        private void RectangleAdorner_Unloaded(object sender, RoutedEventArgs e)
        {
            RemoveHandler(MouseMoveEvent, _mouseMoveHandler);
            RemoveHandler(MouseUpEvent, _mouseUpHandler);
            RemoveHandler(LostMouseCaptureEvent, _lostCaptureHandler);
        }

        void RectangleAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            // P1 is tracked only while P0 holds a point, that is while a selection drag is
            // running.
            if (!(P0.IsNaN()))
            {
                Display display = AdornedElement as Display;
                if (display != null && display.OverlayCanvas != null)
                {
                    var position = e.GetPosition(display.OverlayCanvas);

                    // The position is floored to whole overlay-canvas units before it is
                    // translated into image coordinates, e.g. (12.7, 3.2) becomes (12, 3). Setting
                    // P1 then runs CoercePoint.
                    P1 = display.OverlayCanvas.TranslatePointToImage(new Point(Math.Floor(position.X), Math.Floor(position.Y)));
                }
            }
        }

        /// <summary>
        /// Resetting both points to NaN ends the drag and hides the rectangle, because OnRender
        /// draws nothing while either point is NaN. ReleaseMouseCapture in MouseUp also raises this
        /// event, so finishing a drag clears the selection as well.
        /// </summary>
        private void RectangleAdorner_LostMouseCapture(object sender, MouseEventArgs e)
        {
            P0 = DisplayCanvas.NaNPoint;
            P1 = DisplayCanvas.NaNPoint;
        }

        private void RectangleAdorner_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button release ends the drag.
            if (e.ChangedButton != MouseButton.Left)
                return;

            // Capture is released only once P1 holds a point, that is after at least one mouse
            // move during the drag.
            if (!P1.IsNaN() && e.LeftButton == MouseButtonState.Released)
            {
                ReleaseMouseCapture();
            }
        }

        #region Dependency properties

        /// <summary>
        /// Identifies the <see cref="PlacementMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlacementModeProperty =
            DependencyProperty.Register(
                nameof(PlacementMode),
                typeof(PlacementMode),
                typeof(RectangleAdorner),
                new FrameworkPropertyMetadata(
                    PlacementMode.StayInsideImage,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPlacementModeChanged));

        /// <summary>
        /// Gets or sets the <see cref="PlacementMode"/>.
        /// </summary>
        public PlacementMode PlacementMode
        {
            get { return (PlacementMode)GetValue(PlacementModeProperty); }
            set { SetValue(PlacementModeProperty, value); }
        }

        private static void OnPlacementModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-running coercion on both points applies the new placement rule to points that are
            // already set.
            d.CoerceValue(P0Property);
            d.CoerceValue(P1Property);
        }

        /// <summary>
        /// Identifies the <see cref="CoordinateMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CoordinateModeProperty =
            DependencyProperty.Register(
                nameof(CoordinateMode),
                typeof(CoordinateMode),
                typeof(RectangleAdorner),
                new FrameworkPropertyMetadata(
                    CoordinateMode.Pixel,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnCoordinateModeChanged));


        /// <summary>
        /// Gets or sets the <see cref="CoordinateMode"/>.
        /// </summary>
        public CoordinateMode CoordinateMode
        {
            get { return (CoordinateMode)GetValue(CoordinateModeProperty); }
            set { SetValue(CoordinateModeProperty, value); }
        }

        private static void OnCoordinateModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-running coercion rounds or unrounds existing points according to the new
            // coordinate mode.
            d.CoerceValue(P0Property);
            d.CoerceValue(P1Property);
        }

        /// <summary>
        /// Identifies the <see cref="PixelCoordinateSystem"/> dependency property.
        /// </summary>
        /// <since>1.1.0.1</since>
        public static readonly DependencyProperty PixelCoordinateSystemProperty =
            DependencyProperty.Register(
                nameof(PixelCoordinateSystem),
                typeof(PixelCoordinateSystem),
                typeof(RectangleAdorner),
                new PropertyMetadata(
                    PixelCoordinateSystem.LeftTop));

        /// <summary>
        /// Gets or sets the <see cref="PixelCoordinateSystem"/>.
        /// </summary>
        /// <since>1.1.0.1</since>
        public PixelCoordinateSystem PixelCoordinateSystem
        {
            get { return (PixelCoordinateSystem)GetValue(PixelCoordinateSystemProperty); }
            set { SetValue(PixelCoordinateSystemProperty, value); }
        }


        /// <summary>
        /// Identifies the <see cref="P0"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty P0Property =
            DependencyProperty.Register(
                nameof(P0),
                typeof(Point),
                typeof(RectangleAdorner),
                new FrameworkPropertyMetadata(
                    DisplayCanvas.NaNPoint,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnP0Changed,
                    CoerceP0));


        /// <summary>
        /// Gets or sets the <see cref="P0"/>.
        /// </summary>
        public Point P0
        {
            get { return (Point)GetValue(P0Property); }
            set { SetValue(P0Property, value); }
        }

        private static void OnP0Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rect = d as RectangleAdorner;
            if (rect == null)
                return;

            // Setting P0 to a real point starts the drag by capturing the mouse, so moves and the
            // button release still arrive when the cursor leaves the adorner. Setting it back to
            // NaN does not release capture here.
            if (!rect.P0.IsNaN())
            {
                rect.CaptureMouse();
            }
        }

        /// <summary>
        /// Cooerces the value of <see cref="P0"/>.
        /// </summary>
        /// <param name="d">The dependency object that raised the event.</param>
        /// <param name="baseValue">The original base value calculated by the property provider.</param>
        /// <returns>The coerced value</returns>
        public static object CoerceP0(DependencyObject d, object baseValue)
        {
            RectangleAdorner adorner = d as RectangleAdorner;
            if (adorner != null)
            {
                return adorner.CoercePoint((Point)baseValue);
            }

            return null;
        }

        /// <summary>
        /// Identifies the <see cref="P1"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty P1Property =
            DependencyProperty.Register(
                nameof(P1),
                typeof(Point),
                typeof(RectangleAdorner),
                new FrameworkPropertyMetadata(
                    DisplayCanvas.NaNPoint,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    null,
                    CoerceP1));


        /// <summary>
        /// Gets or sets the <see cref="P1"/>.
        /// </summary>
        public Point P1
        {
            get { return (Point)GetValue(P1Property); }
            set { SetValue(P1Property, value); }
        }

        /// <summary>
        /// Cooerces the value of <see cref="P1"/>.
        /// </summary>
        /// <param name="d">The dependency object that raised the event.</param>
        /// <param name="baseValue">The original base value calculated by the property provider.</param>
        /// <returns>The coerced value</returns>
        public static object CoerceP1(DependencyObject d, object baseValue)
        {
            RectangleAdorner adorner = d as RectangleAdorner;
            if (adorner != null)
            {
                return adorner.CoercePoint((Point)baseValue);
            }

            return null;
        }

        #endregion

        #region Overrides of UIElement

        /// <summary>
        /// Draws the <see cref="RectangleAdorner"/>.
        /// </summary>
        /// <param name="drawingContext">An instance of <see cref="DrawingContext"/></param>
        /// <since>29.10.2015</since>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // call base implementation
            base.OnRender(drawingContext);

            // Nothing is drawn until both corners are set.
            if ( P0.IsNaN() || P1.IsNaN() )
                return;
            Display display = AdornedElement as Display;
            if (display == null)
                return;

            Point p0p;
            Point p1p;
            // In barycentric coordinates a point names a pixel centre, so half a pixel is added
            // before translating; pixel (3, 4) is drawn at image position (3.5, 4.5). Otherwise
            // the point is taken as-is.
            if (PixelCoordinateSystem == PixelCoordinateSystem.Barycentric)
            {
                p0p = display.TranslatePointFromImage(new Point(P0.X + 0.5, P0.Y + 0.5));
                p1p = display.TranslatePointFromImage(new Point(P1.X + 0.5, P1.Y + 0.5));
            }
            else
            {
                p0p = display.TranslatePointFromImage(P0);
                p1p = display.TranslatePointFromImage(P1);
            }

            // Pen and brush are frozen copies, made again on every render from the current
            // Foreground.
            Pen pen =
                new Pen(
                    Foreground.GetAsFrozen() as Brush,
                    thickness: 1.0).
                    GetAsFrozen() as Pen;

            // Rect(Point, Point) spans the two points in any order, so dragging up or to the left
            // also yields a valid rectangle.
            drawingContext.DrawRectangle(null, pen, new Rect(p0p, p1p));
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Prevents the points from leaving the allowed area.
        /// </summary>
        /// <param name="p"></param>
        /// <returns>The coerced point</returns>
        /// <history>
        /// 08.11.2015 Created
        /// </history>
        protected virtual Point CoercePoint(Point p)
        {
            // Math.Round uses round-half-to-even, so 2.5 becomes 2 and 3.5 becomes 4.
            if (CoordinateMode == CoordinateMode.Pixel)
            {
                p.X = Math.Round(p.X);
                p.Y = Math.Round(p.Y);
            }

            Display display = AdornedElement as Display;

            if (display != null)
            {
                // Points are clamped to the last pixel index, not to the image size. With a width
                // of 640, x = 640 becomes 639 and x = -3 becomes 0. A non-integer x such as 639.6
                // (in non-pixel mode) is left as it is. Without an image, or with another
                // placement mode, nothing is clamped.
                if ( display.ImageSource != null && PlacementMode == PlacementMode.StayInsideImage)
                {
                    if ( p.X < 0.0 )
                    {
                        p.X = 0.0;
                    }
                    if ( p.Y < 0.0 )
                    {
                        p.Y = 0.0;
                    }
                    if (p.X >= display.ImageSource.PixelWidth)
                    {
                        p.X = display.ImageSource.PixelWidth - 1;
                    }
                    if (p.Y >= display.ImageSource.PixelHeight)
                    {
                        p.Y = display.ImageSource.PixelHeight - 1;
                    }
                }
            }

            return p;
        }

        #endregion
    }
}
