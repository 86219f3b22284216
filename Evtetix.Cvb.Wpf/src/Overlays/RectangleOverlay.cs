using System;
using System.Windows;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
    /// <summary>
    /// An <see cref="ImageOverlay"/> that draws a rectangle using the specified pens.
    /// </summary>
    public class RectangleOverlay : MovableImageOverlay
    {
        /// <summary>
        /// Identifies the <see cref="CanCenterDrag"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanCenterDragProperty =
            DependencyProperty.Register(
                "CanCenterDrag",
                typeof(bool),
                typeof(RectangleOverlay),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(
                "Stroke",
                typeof(Brush),
                typeof(RectangleOverlay),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPenPropsChanged));

        /// <summary>
        /// The default value of the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        protected const double StrokeThicknessDefault = 1.0;
        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(
                "StrokeThickness",
                typeof(double),
                typeof(RectangleOverlay),
                new FrameworkPropertyMetadata(StrokeThicknessDefault,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPenPropsChanged));

        // ================================================================================
        /// <summary>
        /// Initializes the <see cref="RectangleOverlay"/> class.
        /// </summary>
        static RectangleOverlay()
        {
            // Rectangles default to left-top pixel coordinates. A change re-arranges the
            // OverlayCanvas holding them.
            PixelCoordinateSystemProperty.OverrideMetadata(typeof(RectangleOverlay),
                new FrameworkPropertyMetadata(PixelCoordinateSystem.LeftTop,
                    FrameworkPropertyMetadataOptions.AffectsParentArrange));
            // Coerced to Off whatever is set, so the canvas converts the size and the stroke keeps
            // its screen thickness instead of growing with the zoom.
            AutoScaleContentProperty.OverrideMetadata(typeof(RectangleOverlay),
                new FrameworkPropertyMetadata(AutoScaleContent.Off, null,
                    new CoerceValueCallback((d, v) => AutoScaleContent.Off)));
        }

        // ------------------------------------------------------------------------------
        private Pen _borderPen;
        private Pen _borderShadowPen;
        private GuidelineSet _guidelineSet;

        /// <summary>
        /// Gets or sets a value indicating whether the whole <see cref="RectangleOverlay"/>
        /// can be dragged with the mouse.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the whole <see cref="RectangleOverlay"/> can be
        /// dragged with the mouse; otherwise <see langword="false"/>.
        /// </value>
        public bool CanCenterDrag
        {
            get { return (bool)GetValue(CanCenterDragProperty); }
            set { SetValue(CanCenterDragProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush used to rendering the border of the <see cref="RectangleOverlay"/>.
        /// </summary>
        /// <value>
        /// The brush used to rendering the border of the <see cref="RectangleOverlay"/>.
        /// </value>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        private static void OnPenPropsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (!(d is RectangleOverlay o))
            {
                return;
            }

            // Both pens are rebuilt whenever Stroke or StrokeThickness changes. The shadow is the
            // stroke brush at 0.3 opacity and 2 units wider, so a 1-unit stroke gets a 3-unit
            // shadow.
            Pen pen = null, shadowPen = null;
            if (e.Property == StrokeProperty)
            {
                Brush brush = e.NewValue as Brush;
                Brush shadowBrush = null;
                if (brush != null)
                {
                    // The clone allows Opacity to be set without changing the caller's brush,
                    // which may itself be frozen.
                    shadowBrush = brush.Clone();
                    shadowBrush.Opacity = 0.3;
                    shadowBrush.Freeze();
                }

                pen = new Pen(brush, o.StrokeThickness);

                shadowPen = new Pen(shadowBrush, o.StrokeThickness + 2);
            }
            else
            {
                Brush shadowBrush = null;
                if (o.Stroke != null)
                {
                    shadowBrush = o.Stroke.Clone();
                    shadowBrush.Opacity = 0.3;
                    shadowBrush.Freeze();
                }

                pen = new Pen(o.Stroke, (double) e.NewValue);
                shadowPen = new Pen(shadowBrush, (double) e.NewValue + 2);
            }
            pen.Freeze();
            o._borderPen = pen;
            o._borderShadowPen = shadowPen;
        }

        /// <summary>
        /// Gets or sets the thickness of the border of the <see cref="RectangleOverlay"/>.
        /// </summary>
        /// <value>
        /// The thickness of the border of the <see cref="RectangleOverlay"/>.
        /// </value>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleOverlay"/> class.
        /// </summary>
        public RectangleOverlay()
        {
            // A press inside the border starts a whole-rectangle move when Movable is set.
            DefaultNonBorderOperation = RectPos.Center;
        }

        // ------------------------------------------------------------------------------
        /// <summary>
        /// Gets the selection rectangle value enclosed by the <see cref="RectangleOverlay"/>.
        /// </summary>
        /// <value>
        /// The selection rectangle value enclosed by the <see cref="RectangleOverlay"/>.
        /// </value>
        public Rect Selection
        {
            get
            {
                // Each edge is rounded separately. X 10.4 with width 5.4 gives a left of 10 and a
                // far edge of 16, from 15.8.
                return new Rect(
                    (int)Math.Round(OverlayX),
                    (int)Math.Round(OverlayY),
                    (int)Math.Round(OverlayX + OverlayWidth),
                    (int)Math.Round(OverlayY + OverlayHeight));
            }
        }

        /// <summary>
        /// Gets the current value of the border breadth that is used to drag/resize the <see cref="RectangleOverlay"/>.
        /// </summary>
        /// <value>
        /// The current value of the border breadth that is used to drag/resize the <see cref="RectangleOverlay"/>.
        /// </value>
        protected override double BorderBreadth => StrokeThickness;

        // ------------------------------------------------------------------------------
        /// <summary>
        /// When overridden in a derived class, participates in rendering operations
        /// that are directed by the layout system. The rendering instructions for
        /// this element are not used directly when this method is invoked, and are
        /// instead preserved for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing instructions for a specific element. This context is provided
        /// to the layout system.
        /// </param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Size size = RenderSize;
            if (double.IsNaN(size.Width) || double.IsNaN(size.Height))
            {
                return;
            }

            // Applies the guidelines built in ArrangeOverride. Pop in finally keeps the push and
            // pop balanced if drawing throws.
            drawingContext.PushGuidelineSet(_guidelineSet);
            try
            {
                System.Windows.Rect rect = new System.Windows.Rect(size);

                // Until Stroke or StrokeThickness changes, both pens are null and no outline is
                // drawn. The shadow goes first so the main stroke sits on top of it.
                drawingContext.DrawRectangle(null, _borderShadowPen, rect);

                Brush fill = null;
                if (CanCenterDrag)
                {
                    // Transparent ensures hit testing and thumb cursor is ok.
                    // Null would pass through and the underlying parent framework was not considered for hit testing and thumb cursor.
                    fill = Brushes.Transparent;
                }

                drawingContext.DrawRectangle(fill, _borderPen, rect);
            }
            finally
            {
                drawingContext.Pop();
            }
        }

        // ................................................................................
        /// <summary>
        /// When overridden in a derived class, positions child elements and determines 
        /// a size for a <see cref="FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="arrangeBounds">The final area within the parent that this
        /// object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Rebuilt on every arrange because it depends on both the arranged size and the
            // stroke. With thickness 2 and width 100, the vertical guidelines sit at 1 and 101.
            double half = StrokeThickness / 2;
            _guidelineSet = new GuidelineSet(
                new double[]
                {
                    half, arrangeBounds.Width + half
                },
                new double[]
                {
                    half, arrangeBounds.Height + half
                });
            // Frozen, so the set built here is not changed after it is pushed in OnRender.
            _guidelineSet.Freeze();
            return base.ArrangeOverride(arrangeBounds);
        }
    }
}
