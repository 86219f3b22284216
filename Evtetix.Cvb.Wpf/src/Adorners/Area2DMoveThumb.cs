/*
 * Moves one of three corner points of an Area2DOverlay while the user drags this thumb.
 * OnDragDelta scales the raw delta by the overlay's inverse zoom and passes it to the base class.
 * It then asks GetDragDelta for the final offset, adds that offset to the point chosen by
 * HookPoint, clamps the result with ApplyCoordinateRestrictions and writes it back. The point is
 * only read and written after the base class has handled the drag.
 */
namespace Evtetix.Cvb.Wpf.Adorners
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public class Area2DMoveThumb : DisplayCanvasThumbObject
    {
        /// <summary>
        /// With the default None, neither switch in OnDragDelta matches, so the drag changes no
        /// point.
        /// </summary>
        private const HookPoint HookPointDefault = HookPoint.None;
        public static readonly DependencyProperty HookPointProperty =
            DependencyProperty.Register(
                nameof(HookPoint),
                typeof(HookPoint),
                typeof(Area2DMoveThumb),
                new PropertyMetadata(HookPointDefault)
            );


        protected override void OnDragDelta(DragDeltaEventArgs e)
        {
            // Correct the drag delta in respect of the actual zoom factor
            var overlay = Overlay as Overlays.Area2DOverlay;
            // Deltas arrive in display pixels and are scaled into image units here. The cast above
            // assumes an Area2DOverlay; a null or other overlay is passed on unscaled and not moved.
            if (overlay == null)
            {
                base.OnDragDelta(e);
                return;
            }

            // For example, with InverseActualZoomFactor 0.5 a 10-pixel horizontal drag becomes 5
            // units.
            e = new DragDeltaEventArgs(
                e.HorizontalChange * overlay.InverseActualZoomFactor,
                e.VerticalChange * overlay.InverseActualZoomFactor
            );

            // The base class receives the already scaled arguments.
            base.OnDragDelta(e);

            if (Overlay == null)
            {
                return;
            }

            // This can divide by the zoom factor a second time, as GetDragDelta shows.
            var delta = GetDragDelta(e);

            double x = 0, y = 0;

            // Reads the point that is moving, so the delta is applied relative to its current
            // position.
            switch (HookPoint)
            {
                case HookPoint.P0:
                    x = overlay.P0X;
                    y = overlay.P0Y;
                    break;

                case HookPoint.P1:
                    x = overlay.P1X;
                    y = overlay.P1Y;
                    break;

                case HookPoint.P2:
                    x = overlay.P2X;
                    y = overlay.P2Y;
                    break;
            }

            x += delta.X;
            y += delta.Y;

            // Clamping happens before the write-back, so under StayInsideImage the overlay only
            // receives in-range coordinates.
            ApplyCoordinateRestrictions(ref x, ref y);

            switch (HookPoint)
            {
                case HookPoint.P0:
                    overlay.P0X = x;
                    overlay.P0Y = y;
                    break;

                case HookPoint.P1:
                    overlay.P1X = x;
                    overlay.P1Y = y;
                    break;

                case HookPoint.P2:
                    overlay.P2X = x;
                    overlay.P2Y = y;
                    break;
            }
        }

        protected virtual Point GetDragDelta(DragDeltaEventArgs e)
        {
            if (Overlay == null)
            {
                return new Point(0, 0);
            }

            var result = new Point(e.HorizontalChange, e.VerticalChange);

            // Only overlays with AutoScaleContent Off are divided again; with ActualZoomFactor 2,
            // an offset of 5 becomes 2.5.
            if (Overlay is Overlays.ImageOverlay
                && ((Overlays.ImageOverlay)Overlay).AutoScaleContent == Controls.AutoScaleContent.Off)
            {
                result.X /= Overlay.ActualZoomFactor;
                result.Y /= Overlay.ActualZoomFactor;
            }

            return result;
        }

        protected virtual void ApplyCoordinateRestrictions(ref double x, ref double y)
        {
            // Other placement modes leave x and y unchanged; the lower bound of zero applies even
            // when no image is loaded.
            if (PlacementLimits == PlacementMode.StayInsideImage)
            {
                if (x < 0)
                {
                    x = 0;
                }

                if (y < 0)
                {
                    y = 0;
                }

                if (Canvas != null
                    && (Canvas.ImageSource != null))
                {
                    // The limit is the last pixel index; for an image 640 pixels wide, an x of 700
                    // becomes 639.
                    var pixelMaxX = Canvas.ImageSource.PixelWidth - 1;
                    var pixelMaxY = Canvas.ImageSource.PixelHeight - 1;

                    if (x > pixelMaxX)
                    {
                        x = pixelMaxX;
                    }

                    if (y > pixelMaxY)
                    {
                        y = pixelMaxY;
                    }
                }
            }
        }

    
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // Resetting Handled after the base call lets the button-up event keep routing to other
            // handlers.
            e.Handled = false;
        }

        /// <summary>
        /// Read by both switches in OnDragDelta to choose which point pair is read and then
        /// written.
        /// </summary>
        public HookPoint HookPoint
        {
            get { return (HookPoint)GetValue(HookPointProperty); }
            set { SetValue(HookPointProperty, value); }
        }
    }
}
