using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Evtetix.Cvb.Wpf.Controls;
using Evtetix.Cvb.Wpf.Overlays;

namespace Evtetix.Cvb.Wpf.Adorners
{
    /// <summary>
    /// Represents a Thumb control that can be restricted to move its <see cref="DisplayCanvasThumbObject.Overlay" /> horizontally, vertically or both.
    /// </summary>
    public class MoveThumb : DisplayCanvasThumbObject
    {
        #region Private fields
        protected const MoveDirection MoveDirectionDefault = MoveDirection.Both;
        protected const bool IgnoreSizeDefault = false;

        #endregion Private fields

        #region Public properties
        /// <summary>
        /// Identifies the <see cref="MoveDirection"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MoveDirectionProperty = DependencyProperty.Register(
            nameof(MoveDirection),
            typeof(MoveDirection),
            typeof(MoveThumb),
            new PropertyMetadata(MoveDirectionDefault));
        /// <summary>
        /// Direction to move horizontally, vertically or both.
        /// </summary>
        public MoveDirection MoveDirection
        {
            get => (MoveDirection)GetValue(MoveDirectionProperty);
            set => SetValue(MoveDirectionProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="IgnoreSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IgnoreSizeProperty = DependencyProperty.Register(
            nameof(IgnoreSize),
            typeof(bool),
            typeof(MoveThumb),
            new PropertyMetadata(IgnoreSizeDefault));

        /// <summary>
        /// Determines whether the size of the moved object is ignored when the coordinate restrictions are applied.
        /// </summary>
        public bool IgnoreSize
        {
            get => (bool)GetValue(IgnoreSizeProperty);
            set => SetValue(IgnoreSizeProperty, value);
        }
        #endregion Public properties

        #region Event overrides


        /// <summary> Moves the <see cref="DisplayCanvasThumbObject.Overlay" /> abiding to <see cref="DisplayCanvasThumbObject.Restrictions" />. </summary>
        protected override void OnDragDelta(DragDeltaEventArgs e)
        {
            // Overlay is null when the thumb is not attached, and the drag is then ignored.
            base.OnDragDelta(e);
            if (Overlay is null) return;

            // Calculate and set the target coordinates of the overlay.
            Point change = new Point(e.HorizontalChange, e.VerticalChange);
            // If the ImageOverlay has AutoScaleContent switched off, we compensate it by changing the delta
            // accordingly.
            if (Overlay is ImageOverlay && (Overlay as ImageOverlay).AutoScaleContent == AutoScaleContent.Off)
            {
                // With auto scaling off, screen deltas are divided by the zoom factor, e.g. a 10
                // px drag at zoom 2 moves 5 units.
                change.X /= Overlay.ActualZoomFactor;
                change.Y /= Overlay.ActualZoomFactor;
            }

            // All four edges are shifted by the same amount so the restriction logic can clamp the
            // overlay as a whole.
            double left = DisplayCanvas.GetLeft(Overlay) + change.X;
            double right = DisplayCanvas.GetRight(Overlay) + change.X;
            double top = DisplayCanvas.GetTop(Overlay) + change.Y;
            double bottom = DisplayCanvas.GetBottom(Overlay) + change.Y;

            ApplyCoordinateRestrictions(ref left, ref top, ref right, ref bottom, IgnoreSize);

            // MoveDirection is a flag set, so Both passes both checks; an axis that is not allowed
            // keeps its old values.
            if ((MoveDirection & MoveDirection.Vertical) != 0)
            {
                DisplayCanvas.SetTop(Overlay, top);
                DisplayCanvas.SetBottom(Overlay, bottom);
            }
            if ((MoveDirection & MoveDirection.Horizontal) != 0)
            {
                DisplayCanvas.SetLeft(Overlay, left);
                DisplayCanvas.SetRight(Overlay, right);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // The event is marked unhandled so parent elements still receive the button release.
            e.Handled = false;
        }
        #endregion Event overrides
    }
}
