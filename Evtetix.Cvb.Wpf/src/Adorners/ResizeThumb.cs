using Evtetix.Cvb.Wpf.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Evtetix.Cvb.Wpf.Adorners
{
    /// <summary>
    /// Defines the role of a <see cref="ResizeThumb"/>.
    /// </summary>
    /// <since>
    /// 23.09.2015
    /// </since>
    public enum ResizerRole
    {
        /// <summary>
        /// The role is undefined
        /// </summary>
        Undefined,

        /// <summary>
        /// Controls the top area of the overlay
        /// </summary>
        CenterTop,

        /// <summary>
        /// Controls the bottom area of the overlay
        /// </summary>
        CenterBottom,

        /// <summary>
        /// Controls the left area of the overlay
        /// </summary>
        LeftCenter,

        /// <summary>
        /// Controls the right area of the overlay
        /// </summary>
        RightCenter,

        /// <summary>
        /// Controls the left-right area of the overlay
        /// </summary>
        HorizontalCenter,

        /// <summary>
        /// Controls the top-bottom area of the overlay
        /// </summary>
        VerticalCenter,

        /// <summary>
        /// Controls the top-left corner of the overlay
        /// </summary>
        LeftTop,

        /// <summary>
        /// Controls the bottom-left corner of the overlay
        /// </summary>
        LeftBottom,

        /// <summary>
        /// Controls the top-right corner of the overlay
        /// </summary>
        RightTop,

        /// <summary>
        /// Controls the bottom-right corner of the overlay
        /// </summary>
        RightBottom,

        /// <summary>
        /// Controls the center of the overlay (moves it)
        /// </summary>
        All
    }

    /// <summary>
    /// Provides a thumb to resize a <see cref="FrameworkElement"/> that is positioned on a <see cref="DisplayCanvas"/>-
    /// </summary>
    /// <since>
    /// 23.09.2015
    /// </since>
    public class ResizeThumb : DisplayCanvasThumbObject
    {
        #region Static functions

        /// <summary>
        /// The role follows from the thumb's own alignments: horizontal picks the column and
        /// vertical picks the row. Centre/Centre gives All. Stretch in either direction gives
        /// Undefined.
        /// </summary>
        private static ResizerRole IdentifyResizerRole(Control ctrl)
        {
            // A null control throws instead of yielding Undefined.
            if (ctrl == null)
                throw new ArgumentNullException("ctrl");

            switch (ctrl.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    {
                        switch (ctrl.VerticalAlignment)
                        {
                            case VerticalAlignment.Top:
                                return ResizerRole.LeftTop;
                            case VerticalAlignment.Center:
                                return ResizerRole.LeftCenter;
                            case VerticalAlignment.Bottom:
                                return ResizerRole.LeftBottom;
                            default:
                                return ResizerRole.Undefined;
                        }
                    }

                case HorizontalAlignment.Center:
                    {
                        switch (ctrl.VerticalAlignment)
                        {
                            case VerticalAlignment.Top:
                                return ResizerRole.CenterTop;
                            case VerticalAlignment.Center:
                                return ResizerRole.All;
                            case VerticalAlignment.Bottom:
                                return ResizerRole.CenterBottom;
                            default:
                                return ResizerRole.Undefined;
                        }
                    }

                case HorizontalAlignment.Right:
                    {
                        switch (ctrl.VerticalAlignment)
                        {
                            case VerticalAlignment.Top:
                                return ResizerRole.RightTop;
                            case VerticalAlignment.Center:
                                return ResizerRole.RightCenter;
                            case VerticalAlignment.Bottom:
                                return ResizerRole.RightBottom;
                            default:
                                return ResizerRole.Undefined;
                        }
                    }

                default:
                    return ResizerRole.Undefined;
            }
        }

        #endregion


        /// <summary>
        /// Gets the role of this <see cref="ResizeThumb"/>
        /// </summary>
        /// <since>
        /// 23.09.2015
        /// </since>
        public ResizerRole Role { get; private set; }

        /// <summary>
        /// Instantiates a new <see cref="ResizeThumb"/>
        /// </summary>
        /// <since>
        /// 23.09.2015
        /// </since>
        public ResizeThumb()
            : base()
        {
            // Role is Undefined outside a drag. It is worked out when a drag starts and reset when
            // it completes, so alignment changes take effect on the next drag.
            Role = ResizerRole.Undefined;

            DragCompleted += ResizeThumb_DragCompleted;
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Role = ResizerRole.Undefined;
        }

        /// <summary>
        /// Starts the dragging process
        /// </summary>
        /// <param name="e">An instance of <see cref="DragStartedEventArgs"/></param>
        /// <since>
        /// 23.09.2015
        /// </since>
        protected override void OnDragStarted(DragStartedEventArgs e)
        {
            base.OnDragStarted(e);

            Role = ResizeThumb.IdentifyResizerRole(this);
        }

        /// <summary>
        /// Executes the movement logic
        /// </summary>
        /// <param name="e">An instance of <see cref="DragDeltaEventArgs"/></param>
        /// <since>
        /// 23.09.2015
        /// </since>
        protected override void OnDragDelta(DragDeltaEventArgs e)
        {
            base.OnDragDelta(e);

            if (Overlay == null)
                return;

            Point translation = new Point(e.HorizontalChange, e.VerticalChange);

            // Drag deltas are in screen units; dividing by the overlay's zoom turns them into
            // image units. At zoom 2, a 10-unit drag moves an edge by 5.
            translation = new Point(translation.X / Overlay.ActualZoomFactor, translation.Y / Overlay.ActualZoomFactor);


            double left, top, right, bottom;

            // Edge handles lock the axis they do not control, so a side handle cannot shift the
            // shape vertically, nor a top or bottom handle horizontally.
            switch (Role)
            {
                case ResizerRole.LeftCenter:
                case ResizerRole.RightCenter:
                    {
                        translation.Y = 0;
                        break;
                    }
                case ResizerRole.CenterTop:
                case ResizerRole.CenterBottom:
                    {
                        translation.X = 0;
                        break;
                    }

            }

            // All four values are treated alike: a positive change moves an edge right or down.
            left = DisplayCanvas.GetLeft(Overlay);
            top = DisplayCanvas.GetTop(Overlay);
            right = DisplayCanvas.GetRight(Overlay);
            bottom = DisplayCanvas.GetBottom(Overlay);

            // Horizontal and vertical edges are handled in separate switches. A corner role
            // therefore matches once in each and moves one horizontal and one vertical edge.
            switch (Role)
            {
                case ResizerRole.LeftTop:
                case ResizerRole.LeftCenter:
                case ResizerRole.LeftBottom:
                    left += translation.X;
                    break;
                case ResizerRole.RightTop:
                case ResizerRole.RightCenter:
                case ResizerRole.RightBottom:
                    right += translation.X;
                    break;
                case ResizerRole.All:
                    left += translation.X;
                    right += translation.X;
                    break;
            }

            switch (Role)
            {
                case ResizerRole.LeftTop:
                case ResizerRole.CenterTop:
                case ResizerRole.RightTop:
                    top += translation.Y;
                    break;
                case ResizerRole.LeftBottom:
                case ResizerRole.CenterBottom:
                case ResizerRole.RightBottom:
                    bottom += translation.Y;
                    break;
                case ResizerRole.All:
                    top += translation.Y;
                    bottom += translation.Y;
                    break;
            }

            // The edges are restricted as a set before any of them is written back, so the overlay
            // only ever receives the restricted values.
            this.ApplyCoordinateRestrictions(ref left, ref top, ref right, ref bottom, false);

            DisplayCanvas.SetLeft(Overlay, left);
            DisplayCanvas.SetTop(Overlay, top);
            DisplayCanvas.SetRight(Overlay, right);
            DisplayCanvas.SetBottom(Overlay, bottom);
        }

    }
}
