/*
 * Places a one-pixel-high horizontal line across the full width of the image shown in the parent
 * DisplayCanvas, at image row Row. When the image source, the parent canvas or Row changes,
 * DisplayCanvas_ImageSourceChanged recomputes OverlayX, OverlayY, OverlayWidth and OverlayHeight
 * in left-top image pixels, first clamping Row to the image height. Without a canvas or image, all
 * four become NaN. OnRender then draws the line with a pen whose thickness is StrokeThickness
 * divided by the actual zoom factor.
 */
using Evtetix.Cvb.Wpf.Controls;
using System.Windows;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Overlays
{
    using Geometry = System.Windows.Media.Geometry; // Evtetix.Cvb.Geometry is a namespace
    public partial class HorizontalRulerOverlay : ImageOverlay
    {
        private const double StrokeThicknessDefault = 1.0;

        #region constructors

        static HorizontalRulerOverlay()
        {
            // Left-top pixel coordinates make OverlayX/OverlayY image column and row, and
            // AffectsParentArrange makes the parent re-arrange when the system changes.
            PixelCoordinateSystemProperty.OverrideMetadata(typeof(HorizontalRulerOverlay),
                new FrameworkPropertyMetadata(PixelCoordinateSystem.LeftTop,
                    FrameworkPropertyMetadataOptions.AffectsParentArrange));

            // NaN marks the zoom as not yet known, and OnRender skips drawing while it is NaN;
            // AffectsRender redraws the line when the zoom changes, so the pen width follows it.
            ActualZoomFactorKey.OverrideMetadata(typeof(HorizontalRulerOverlay),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public HorizontalRulerOverlay()
        {
            InitializeComponent();

            // The handler reads the image from the canvas passed as sender rather than from the
            // event args, so the current parent canvas is passed here.
            ImageSourceChanged += (s, e) => DisplayCanvas_ImageSourceChanged(ParentDisplayCanvas, e);

            ParentDisplayCanvasChanged += delegate (object s, PropertyValueChangedEventArgs<DisplayCanvas> e)
            {
                // A null NewValue (overlay detached) fails the DisplayCanvas pattern in the
                // handler and sets the placement to NaN.
                DisplayCanvas_ImageSourceChanged(e.NewValue, null);
            };
        }

        #endregion

        #region DependencyProperties

        #region Row

        /// <summary>
        /// With the NaN default, Row &gt; PixelHeight is false, so placement sets OverlayY to NaN
        /// while X, Width and Height get real values.
        /// </summary>
        public static readonly DependencyProperty RowProperty = DependencyProperty.Register(
            nameof(Row), typeof(double), typeof(HorizontalRulerOverlay),
            new FrameworkPropertyMetadata(double.NaN,
                FrameworkPropertyMetadataOptions.AffectsArrange, OnRowChanged));

        public double Row
        {
            get => (double)GetValue(RowProperty);
            set => SetValue(RowProperty, value);
        }

        /// <summary>
        /// Setting Row inside DisplayCanvas_ImageSourceChanged re-enters here; the inner pass sees
        /// an already clamped Row and finishes, then the outer pass writes the same values again.
        /// </summary>
        private static void OnRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var overlay = (HorizontalRulerOverlay)d;
            overlay.DisplayCanvas_ImageSourceChanged(overlay.ParentDisplayCanvas, null);
        }

        #endregion

        #region Stroke

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(HorizontalRulerOverlay));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        #endregion

        #region StrokeThickness

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(HorizontalRulerOverlay),
            new PropertyMetadata(StrokeThicknessDefault, null, CoerceStrokeThickness));

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        /// Negative thickness becomes 0; NaN passes unchanged because NaN &lt; 0 is false, which is
        /// why OnRender checks for NaN.
        /// </summary>
        private static object CoerceStrokeThickness(DependencyObject d, object value)
        {
            var valueCopy = (double)value;

            if (valueCopy < 0)
            {
                valueCopy = 0;
            }

            return valueCopy;
        }


        #endregion

        #endregion

        #region methods

        /// <summary>
        /// Clamps Row to the image height, not height minus one, so Row may equal PixelHeight.
        /// Example: a 480-row image with Row 600 sets Row to 480, and the overlay becomes x 0, y
        /// 480, width PixelWidth, height 1.
        /// </summary>
        private void DisplayCanvas_ImageSourceChanged(object sender, ImageSourceChangedEventArgs e)
        {
            if (sender is DisplayCanvas displayCanvas && displayCanvas.ImageSource != null)
            {
                if (Row > displayCanvas.ImageSource.PixelHeight)
                {
                    Row = displayCanvas.ImageSource.PixelHeight;
                }

                OverlayX = 0;
                OverlayY = Row;
                OverlayWidth = displayCanvas.ImageSource.PixelWidth;
                OverlayHeight = 1;
            }
            else
            {
                // NaN for all four removes the overlay's placement until an image is available
                // again.
                OverlayX = double.NaN;
                OverlayY = double.NaN;
                OverlayWidth = double.NaN;
                OverlayHeight = double.NaN;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            //ACHTUNG: StrokeThickness and ActualZoomFactor may be NaN as OnRender can be called before
            if (double.IsNaN(StrokeThickness) || double.IsNaN(ActualZoomFactor))
            {
                return;
            }

            // Example: StrokeThickness 2 at ActualZoomFactor 4 gives a pen 0.5 units thick in
            // overlay space.
            var limitedPen = new Pen(Stroke, StrokeThickness / ActualZoomFactor);

            //align to pixel grid
            drawingContext.PushGuidelineSet(new GuidelineSet(null, new[] { 0.5 + limitedPen.Thickness / 2 }));
            // The guideline at 0.5 plus half the pen thickness lets WPF snap that horizontal edge
            // to device pixels, and the finally block pops it even if DrawLine throws.
            try
            {
                // y 0.5 is the vertical middle of the one-unit-high overlay, and the line spans
                // its whole render width.
                var start = new Point(0,
                    0.5);
                var end = new Point(RenderSize.Width,
                    0.5);

                drawingContext.DrawLine(limitedPen, start, end);
            }
            finally
            {
                //explicitly pop: ACHTUNG: local drawing context is not valid anymore
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// A null layout clip lets a pen wider than the one-unit layout slot draw outside it
        /// instead of being cut off.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }

        #endregion
    }
}
