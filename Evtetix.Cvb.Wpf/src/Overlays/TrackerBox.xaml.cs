/*
 * Draws a tracker marker centered at PositionX, PositionY: four rounded corner brackets around a
 * BoxSize square plus four crosshair arms pointing outward. OnRender computes twelve points for
 * one quarter, the top-left bracket and the left arm. It adds them as figures, rotates the points
 * 90 degrees about the position and repeats, four quarters in all. The resulting StreamGeometry is
 * filled with Stroke and never stroked, so StrokeThickness sets the width of brackets and arms.
 * Any exception while rendering is swallowed, and the marker is then not drawn.
 */
using Evtetix.Cvb.Wpf.Controls;
using System;
using System.Windows;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Overlays
{
    public partial class TrackerBox : NonClippingImageOverlay
    {
        private const double BoxSizeDefault = 10.0;

        private const double CrosshairLengthDefault = 10.0;

        #region constructors

        public TrackerBox()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Center of the marker in overlay coordinates; AffectsRender redraws on change, as for the
        /// other properties here.
        /// </summary>
        public static readonly DependencyProperty PositionXProperty = DependencyProperty.Register(
            nameof(PositionX), typeof(double), typeof(TrackerBox),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender,
                OnPositionChanged));

        public double PositionX
        {
            get => (double)GetValue(PositionXProperty);
            set => SetValue(PositionXProperty, value);
        }

        public static readonly DependencyProperty PositionYProperty = DependencyProperty.Register(
            nameof(PositionY), typeof(double), typeof(TrackerBox),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender,
                OnPositionChanged));

        public double PositionY
        {
            get => (double)GetValue(PositionYProperty);
            set => SetValue(PositionYProperty, value);
        }

        protected static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Edge length of the square framed by the brackets; the curve, arc, gap and crosshair-gap
        /// sizes in OnRender are fixed fractions of it.
        /// </summary>
        public static readonly DependencyProperty BoxSizeProperty = DependencyProperty.Register(
            nameof(BoxSize), typeof(double), typeof(TrackerBox),
            new FrameworkPropertyMetadata(BoxSizeDefault, FrameworkPropertyMetadataOptions.AffectsRender,
                OnBoxSizeChanged));

        public double BoxSize
        {
            get => (double)GetValue(BoxSizeProperty);
            set => SetValue(BoxSizeProperty, value);
        }

        protected static void OnBoxSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Length of each crosshair arm, measured outward from where it starts, outside the box.
        /// </summary>
        public static readonly DependencyProperty CrosshairLengthProperty = DependencyProperty.Register(
            nameof(CrosshairLength), typeof(double), typeof(TrackerBox),
            new FrameworkPropertyMetadata(CrosshairLengthDefault, FrameworkPropertyMetadataOptions.AffectsRender, OnCrosshairLengthChanged));

        public double CrosshairLength
        {
            get => (double)GetValue(CrosshairLengthProperty);
            set => SetValue(CrosshairLengthProperty, value);
        }

        protected static void OnCrosshairLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static readonly Brush StrokeDefault = Brushes.Black;

        /// <summary>
        /// Used as the fill brush; when it is null the figures are also marked unfilled.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(TrackerBox),
            new FrameworkPropertyMetadata(StrokeDefault, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>
        /// Not coerced; it sets the width of the bracket walls, while each crosshair arm gets half
        /// of it.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(TrackerBox),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        #endregion

        #region public methods

        /// <summary>
        /// The first figure walks the bracket outline. It runs along the outer top edge, around the
        /// outer arc, down the outer side, across the wall, back up the inner side, around the
        /// inner arc and back. Closing returns it to points[0]. The second figure is the arm
        /// rectangle from points 8 to 11. Segments are unstroked, so only the fill shows.
        /// </summary>
        private void PaintSegment(StreamGeometryContext dc, Point[] points, Size outerCurveSize, Size innerCurveSize)
        {
            dc.BeginFigure(points[0], Stroke != null, true);
            dc.LineTo(points[1], false, false);
            dc.ArcTo(points[2], outerCurveSize, 0.0, false, SweepDirection.Counterclockwise, false, false);
            dc.LineTo(points[3], false, false);
            dc.LineTo(points[4], false, false);
            dc.LineTo(points[5], false, false);
            dc.ArcTo(points[6], innerCurveSize, 0.0, false, SweepDirection.Clockwise, false, false);
            dc.LineTo(points[7], false, false);
            dc.BeginFigure(points[8], Stroke != null, true);
            dc.LineTo(points[9], false, false);
            dc.LineTo(points[10], false, false);
            dc.LineTo(points[11], false, false);
        }

        /// <summary>
        /// Rotates every point in place by 90 degrees about the position, moving left to top and
        /// top to right. Example: with position (100, 50), point (90, 50) becomes (100, 40).
        /// </summary>
        private void RotateBy90(Point[] points)
        {
            for (int i = 0; i < points.Length; ++i)
            {
                var rotatedX = PositionX - (points[i].Y - PositionY);
                var rotatedY = PositionY + (points[i].X - PositionX);
                points[i].X = rotatedX;
                points[i].Y = rotatedY;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            try
            {
                var streamGeometry = new StreamGeometry();
                using (var ctx = streamGeometry.Open())
                {
                    // Example with BoxSize 10: curve 2.5, arc radius 1.875, gap between the top
                    // brackets 1.25, gap before the crosshair 1.
                    var curveSize = 0.25 * BoxSize;
                    var arcRadius = 0.1875 * BoxSize;
                    var bracketGap = 0.125 * BoxSize;
                    var crosshairGap = 0.1 * BoxSize;
                    var points = new Point[12];
                    // Example with position (0,0), BoxSize 10 and thickness 1: points 0 to 7 are
                    // (-0.625,-6), (-3.125,-6), (-6,-3.125), (-6,-0.625), (-5,-0.625),
                    // (-5,-3.125), (-3.125,-5) and (-0.625,-5). That is a bracket one unit thick,
                    // just outside the box's top-left corner.
                    points[0].X = PositionX - 0.5 * bracketGap;
                    points[0].Y = PositionY - 0.5 * BoxSize - StrokeThickness;
                    points[1].X = points[0].X - curveSize;
                    points[1].Y = points[0].Y;
                    points[2].X = PositionX - 0.5 * BoxSize - StrokeThickness;
                    points[2].Y = points[0].Y + arcRadius + StrokeThickness;
                    points[3].X = points[2].X;
                    points[3].Y = points[2].Y + curveSize;
                    points[4].X = points[3].X + StrokeThickness;
                    points[4].Y = points[3].Y;
                    points[5].X = points[4].X;
                    points[5].Y = points[2].Y;
                    points[6].X = points[1].X;
                    points[6].Y = points[1].Y + StrokeThickness;
                    points[7].X = points[0].X;
                    points[7].Y = points[0].Y + StrokeThickness;
                    // The outer arc radius adds the thickness to the inner one, so both arcs bend
                    // around the same corner and the wall keeps its width through the curve.
                    var outerCurveSize = new Size(arcRadius + StrokeThickness, arcRadius + StrokeThickness);
                    var innerCurveSize = new Size(arcRadius, arcRadius);
                    // The crosshair arm starts crosshairGap outside the box edge and reaches
                    // CrosshairLength farther out.
                    points[8].X = PositionX - 0.5 * BoxSize - crosshairGap;
                    // The arm is half StrokeThickness tall, from a quarter thickness above
                    // PositionY to a quarter below, so it is centered on the marker's row.
                    points[8].Y = PositionY - 0.25 * StrokeThickness;
                    points[9].X = points[8].X - CrosshairLength;
                    points[9].Y = points[8].Y;
                    points[10].X = points[9].X;
                    points[10].Y = points[9].Y + 0.5 * StrokeThickness;
                    points[11].X = points[8].X;
                    points[11].Y = points[10].Y;
                    PaintSegment(ctx, points, outerCurveSize, innerCurveSize);
                    RotateBy90(points);
                    PaintSegment(ctx, points, outerCurveSize, innerCurveSize);
                    RotateBy90(points);
                    PaintSegment(ctx, points, outerCurveSize, innerCurveSize);
                    RotateBy90(points);
                    PaintSegment(ctx, points, outerCurveSize, innerCurveSize);
                    ctx.Close();
                }

                // Fill only, with no pen, matching the unstroked segments.
                drawingContext.DrawGeometry(Stroke, null, streamGeometry);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
