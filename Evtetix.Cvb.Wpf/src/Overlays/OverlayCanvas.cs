using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
    /// <summary>
    /// Defines an area in which you can explicitly position child elements (typically one
    /// or more <see cref="ImageOverlay"/>s) within the coordinate system of a <see cref="DisplayCanvas"/>.
    /// </summary>
    public class OverlayCanvas : Panel
    {
        // ActualZoomFactor: default value: NaN; do not remove this member as it is required for the dependency property!
        private const double ActualZoomFactorDefault = double.NaN;

        /// <summary>
        /// Dependency property key for the read-only <see cref="ActualZoomFactor"/>
        /// dependency property.
        /// </summary>
        protected static readonly DependencyPropertyKey ActualZoomFactorKey =
            DependencyProperty.RegisterReadOnly("ActualZoomFactor",
                typeof(double), typeof(OverlayCanvas),
                new FrameworkPropertyMetadata(ActualZoomFactorDefault,
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentArrange));
        /// <summary>
        /// Identifies the <see cref="ActualZoomFactor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActualZoomFactorProperty = ActualZoomFactorKey.DependencyProperty;

        /// <summary>
        /// Gets the actual zoom factor for the panel. Determines how much the coordinate system has been
        /// stretched (i.e. the factor with which to multiply a coordinate in "image space" and obtain the number of pixels
        /// that it corresponds to on screen.)
        /// </summary>
        /// <value>
        /// The actual zoom factor for the panel.
        /// </value>
        [TypeConverter(typeof(LengthConverter))]
        public double ActualZoomFactor
        {
            get { return (double)GetValue(ActualZoomFactorProperty); }
            private set { SetValue(ActualZoomFactorKey, value); }
        }

        private void DisplayCanvas_ActualZoomFactorChanged(object sender, DisplayZoomEventArgs e)
        {
            // Setting this property invalidates the parent's arrange through AffectsParentArrange.
            ActualZoomFactor = e.ZoomFactor;
        }

        // ================================================================================
        /// <summary>
        /// Dependency property key for the read-only
        /// <see cref="ParentDisplayCanvas"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey ParentDisplayCanvasKey =
            DependencyProperty.RegisterAttachedReadOnly("ParentDisplayCanvas",
                typeof(DisplayCanvas),
                typeof(OverlayCanvas),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Identifies the <see cref="ParentDisplayCanvas"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ParentDisplayCanvasProperty = ParentDisplayCanvasKey.DependencyProperty;

        /// <summary>
        /// Gets <see cref="OverlayCanvas"/>'s parent display canvas.
        /// </summary>
        /// <value>
        /// <see cref="OverlayCanvas"/>'s parent display canvas.
        /// </value>
        public DisplayCanvas ParentDisplayCanvas
        {
            get { return (DisplayCanvas)GetValue(ParentDisplayCanvasProperty); }
            private set { SetValue(ParentDisplayCanvasKey, value); }
        }

        // ================================================================================
        /// <summary>
        /// Initializes the <see cref="OverlayCanvas"/> class.
        /// </summary>
        public OverlayCanvas()
        {
            // Loaded and Unloaded share this one handler, so each load adds and each unload
            // removes the same subscription.
            var actualZoomFactorChangedHandler = new EventHandler<DisplayZoomEventArgs>(
                DisplayCanvas_ActualZoomFactorChanged);

            // Registered with handledEventsToo, so it runs even when Loaded was already marked
            // handled.
            AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(
                (sender, e) =>
                {
                    // Looked up on every load, so a panel moved under another display picks up the
                    // new parent.
                    ParentDisplayCanvas = this.FindVisualParent<DisplayCanvas>();
                    if (ParentDisplayCanvas != null)
                    {
                        // Initiate the actual zoom factor
                        ActualZoomFactor = ParentDisplayCanvas.ActualZoomFactor;

                        // Watch the change in zoom factor
                        ParentDisplayCanvas.AddHandler(DisplayCanvas.ActualZoomFactorChangedEvent,
                            actualZoomFactorChangedHandler, true);
                    }
                }), true);

            AddHandler(FrameworkElement.UnloadedEvent, new RoutedEventHandler(
                (sender, e) =>
                {
                    // Resetting to NaN makes ArrangeOverride treat the zoom as 0 until the next
                    // load.
                    if (ParentDisplayCanvas != null)
                    {
                        // Do not watch the change in zoom factor
                        ParentDisplayCanvas.RemoveHandler(DisplayCanvas.ActualZoomFactorChangedEvent,
                            actualZoomFactorChangedHandler);

                        // Reset the actual zoom factor
                        ActualZoomFactor = double.NaN;
                    }
                }), true);
        }

        // ------------------------------------------------------------------------------
        // Translate a location from "image space" to panel space (multiply by zoom factor).
        private Point TranslatePointFromImage(Point point, double zoomFactor)
        {
            // A NaN zoom, meaning no display is attached, yields NaNPoint instead of a scaled
            // point.
            if (double.IsNaN(zoomFactor))
            {
                return DisplayCanvas.NaNPoint;
            }
            else
            {
                return new Point(point.X * zoomFactor, point.Y * zoomFactor);
            }
        }

        // Translate a location from panel space to "image space" (divide by zoom factor).
        private Point TranslatePointToImage(Point point, double zoomFactor)
        {
            if (double.IsNaN(zoomFactor))
            {
                return DisplayCanvas.NaNPoint;
            }

            if (zoomFactor == 0)
            {
                return new Point();
            }
            else
            {
                return new Point(point.X / zoomFactor, point.Y / zoomFactor);
            }
        }

        // Translate a Size from "image space" to panel space.
        private static Size TranslateSizeFromImage(Size size, double zoomFactor)
        {
            // A zero zoom simply gives a zero size here, with no special case.
            return new Size(size.Width * zoomFactor, size.Height * zoomFactor);
        }

        // Translate a Size from panel space to "image space"
        private static Size TranslateSizeToImage(Size size, double zoomFactor)
        {
            // A zero zoom gives Size.Empty instead of infinite dimensions from dividing by zero.
            if (zoomFactor == 0)
            {
                return Size.Empty;
            }
            return new Size(size.Width / zoomFactor, size.Height / zoomFactor);
        }

        // ------------------------------------------------------------------------------
        //Tell child to measure unconstrained
        protected override Size MeasureOverride(Size availableSize)
        {
            // Children are measured without limits, so DesiredSize is their natural size. The
            // panel itself reports Size.Empty.
            Size sz = new Size(
                double.PositiveInfinity,
                double.PositiveInfinity);

            foreach (UIElement element in InternalChildren)
            {
                element?.Measure(sz);
            }

            return Size.Empty;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Vector halfPixelOffset = new Vector(0.5, 0.5);
            Size imageCanvasSize = Size.Empty;
            // Prevent Divide-By-0 exception -> Default to panel size
            double zf = ActualZoomFactor;
            // With a NaN zoom, image-space children are placed at the origin with zero size, or
            // scaled by zero when AutoScaleContent is on.
            if (double.IsNaN(zf))
            {
                zf = 0;
            }

            // Use ParentDisplayCanvas to determine "explicit size"
            if (ParentDisplayCanvas != null && ParentDisplayCanvas.ImageSource != null)
            {
                // The panel size in image units: an 800-unit panel at zoom 2 gives 400. Without an
                // image this stays Size.Empty.
                imageCanvasSize = TranslateSizeToImage(finalSize, zf);
            }

            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                {
                    //Get the child's location and size (size desired in Measure above)
                    LengthUnit lu = DisplayCanvas.GetLengthUnit(element);

                    Point childLocation = new Point();
                    Size childSize = element.DesiredSize;
                    double childLeft = DisplayCanvas.GetLeft(element);
                    double childRight = DisplayCanvas.GetRight(element);
                    bool notRight = double.IsNaN(childRight);
                    // Left takes precedence over Right. Right alone anchors the far edge: with an
                    // image width of 400, Right 10 and a child width of 50, X is 340.
                    if (double.IsNaN(childLeft))
                    {
                        if (notRight == false)
                        {
                            if (lu == LengthUnit.ImagePixel)
                            {
                                childLocation.X = imageCanvasSize.Width;
                            }
                            else
                            {
                                childLocation.X = finalSize.Width + 0;
                            }

                            childLocation.X -= (childRight + childSize.Width);
                        }
                    }
                    else
                    {
                        childLocation.X = childLeft;
                        if (notRight == false)
                        {
                            // With both edges set, their distance replaces DesiredSize. Math.Abs
                            // keeps the width positive if the two are swapped.
                            childSize.Width = Math.Abs(childRight - childLeft);
                        }
                    }

                    double childTop = DisplayCanvas.GetTop(element);
                    double childBottom = DisplayCanvas.GetBottom(element);
                    bool notBottom = double.IsNaN(childBottom);
                    if (double.IsNaN(childTop))
                    {
                        if (notBottom == false)
                        {
                            if (lu == LengthUnit.ImagePixel)
                            {
                                childLocation.Y = imageCanvasSize.Height;
                            }
                            else
                            {
                                childLocation.Y = finalSize.Height + 0;
                            }

                            childLocation.Y -= (childBottom + childSize.Height);
                        }
                    }
                    else
                    {
                        childLocation.Y = childTop;
                        if (notBottom == false)
                        {
                            childSize.Height = Math.Abs(childBottom - childTop);
                        }
                    }

                    // Determine if translation is required for the ImageOverlay
                    if (lu == LengthUnit.ImagePixel)
                    {
                        // Barycentric coordinates refer to pixel centres. A child from 10 to 20 is
                        // shifted to 10.5 and its width shrinks from 10 to 9, so it ends at 19.5.
                        if (DisplayCanvas.GetPixelCoordinateSystem(element) == PixelCoordinateSystem.Barycentric)
                        {
                            childLocation += halfPixelOffset;
                            // Only reduce size by one pixel if size is greater than 1
                            if (childSize.Height >= 1)
                            {
                                childSize.Height -= 1;
                            }

                            if (childSize.Width >= 1)
                            {
                                childSize.Width -= 1;
                            }
                        }

                        // The location is always scaled by the zoom. The size is scaled either by
                        // a render transform or here, never both.
                        childLocation = TranslatePointFromImage(childLocation, zf);
                        if (DisplayCanvas.GetAutoScaleContent(element) == AutoScaleContent.RenderTransform)
                        {
                            element.RenderTransform = new ScaleTransform(zf, zf);
                        }
                        else
                        {
                            childSize = TranslateSizeFromImage(childSize, zf);
                        }
                    }

                    element.Arrange(new System.Windows.Rect(childLocation, childSize));
                }
            }
            return finalSize;
        }
    }
}
