using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
    /// <summary>
    /// Abstract base class for <see cref="ImageOverlay"/>s that can be moved and/or resized using
    /// mouse operations.
    /// </summary>
    public abstract class MovableImageOverlay : ImageOverlay
    {
        /// <summary>
        /// Dependency property key for the read-only dependency property
        /// <see cref="IsDragging"/>.
        /// </summary>
        protected static readonly DependencyPropertyKey IsDraggingKey =
            DependencyProperty.RegisterReadOnly(
                "IsDragging",
                typeof(bool),
                typeof(MovableImageOverlay),
                new FrameworkPropertyMetadata(false, null,
                    new CoerceValueCallback((d, baseValue) =>
                        d is MovableImageOverlay o && o._dragOperation == RectPos.Center)));
        /// <summary>
        /// Identifies the <see cref="IsDragging"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty =
            IsDraggingKey.DependencyProperty;

        /// <summary>
        /// Dependency property key for the read-only dependency property
        /// <see cref="IsResizing"/>.
        /// </summary>
        protected static readonly DependencyPropertyKey IsResizingKey =
            DependencyProperty.RegisterReadOnly(
                "IsResizing",
                typeof(bool),
                typeof(MovableImageOverlay),
                new FrameworkPropertyMetadata(false, null,
                    new CoerceValueCallback((d, baseValue) =>
                        d is MovableImageOverlay o && o._dragOperation != RectPos.None &&
                        o._dragOperation != RectPos.Center)));
        /// <summary>
        /// Identifies the <see cref="IsResizing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsResizingProperty =
            IsResizingKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="MinOverlayWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinOverlayWidthProperty =
            DependencyProperty.Register(
                "MinOverlayWidth",
                typeof(double),
                typeof(MovableImageOverlay),
                new FrameworkPropertyMetadata(0.0, OnMinOverlayWidthChanged,
                    CoerceCoordinate));

        private static void OnMinOverlayWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-coerces the width and the right edge so their coercion callbacks apply the new
            // minimum to the current rectangle now, not at the next assignment.
            d.CoerceValue(OverlayBase.OverlayWidthProperty);
            d.CoerceValue(OverlayBase.RightProperty);
        }

        /// <summary>
        /// Identifies the <see cref="MinOverlayHeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinOverlayHeightProperty =
            DependencyProperty.Register(
                "MinOverlayHeight",
                typeof(double),
                typeof(MovableImageOverlay),
                new FrameworkPropertyMetadata(0.0, OnMinOverlayHeightChanged,
                    CoerceCoordinate));

        private static void OnMinOverlayHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(OverlayBase.OverlayHeightProperty);
            d.CoerceValue(OverlayBase.BottomProperty);
        }

        /// <summary>
        /// Identifies the <see cref="Movable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MovableProperty =
            DependencyProperty.Register(
                "Movable",
                typeof(bool),
                typeof(MovableImageOverlay),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="Resizable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ResizableProperty =
            DependencyProperty.Register(
                "Resizable",
                typeof(bool),
                typeof(MovableImageOverlay),
                new FrameworkPropertyMetadata(false));

        // The current mouse operation.
        private RectPos _dragOperation;

        // Overlay rectangle at the start of a drag operation.
        private System.Windows.Rect _overlayStartRect;

        /// <summary>
        /// Gets the current value of the border breadth that is used to drag/resize the <see cref="ImageOverlay"/>.
        /// </summary>
        /// <value>
        /// The current value of the border breadth that is used to drag/resize the <see cref="ImageOverlay"/>.
        /// </value>
        protected abstract double BorderBreadth { get; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ImageOverlay"/> is in the middle of a
        /// drag operation.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the <see cref="ImageOverlay"/> is in the middle of a drag
        /// operation; otherwise <see langword="false"/>.
        /// </value>
        public bool IsDragging => (bool)GetValue(IsDraggingProperty);

        /// <summary>
        /// Gets a value indicating whether the <see cref="ImageOverlay"/> is in the middle of a
        /// resize operation.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the <see cref="ImageOverlay"/> is in the middle of a resize
        /// operation; otherwise <see langword="false"/>.
        /// </value>
        public bool IsResizing => (bool)GetValue(IsResizingProperty);

        /// <summary>
        /// Gets or sets the minimum width of the <see cref="ImageOverlay"/>. 
        /// </summary>
        /// <value>
        /// The minimum width of the <see cref="ImageOverlay"/>.
        /// </value>
        public double MinOverlayWidth
        {
            get { return (double)GetValue(MinOverlayWidthProperty); }
            set { SetValue(MinOverlayWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum height of the <see cref="ImageOverlay"/>. 
        /// </summary>
        /// <value>
        /// The minimum height of the <see cref="ImageOverlay"/>.
        /// </value>
        public double MinOverlayHeight
        {
            get { return (double)GetValue(MinOverlayHeightProperty); }
            set { SetValue(MinOverlayHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="ImageOverlay"/> can be movable.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the <see cref="ImageOverlay"/> can be movable;
        /// otherwise <see langword="false"/>.
        /// </value>
        public bool Movable
        {
            get { return (bool)GetValue(MovableProperty); }
            set { SetValue(MovableProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="ImageOverlay"/> can be resizable.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the <see cref="ImageOverlay"/> can be resizable;
        /// otherwise <see langword="false"/>.
        /// </value>
        public bool Resizable
        {
            get { return (bool)GetValue(ResizableProperty); }
            set { SetValue(ResizableProperty, value); }
        }

        // ================================================================================
        // Position where the mouse was pressed (in image coordinates).
        private Point _imageDragStartPos = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Initializes the <see cref="MovableImageOverlay"/> class.
        /// </summary>
        public MovableImageOverlay()
        {
            // These handlers form one sequence. A press captures the mouse, and gaining capture
            // fixes the operation and the start rectangle. Moves then update the rectangle, and
            // release or loss of capture resets the operation to None.
            MouseLeftButtonDown += Overlay_MouseLeftButtonDown;
            GotMouseCapture += Overlay_GotMouseCapture;
            MouseMove += Overlay_MouseMove;
            MouseLeftButtonUp += Overlay_MouseLeftButtonUp;
            LostMouseCapture += Overlay_LostMouseCapture;
            MouseLeave += Overlay_MouseLeave;
        }

        /// <summary>
        /// Gets or sets the operation used when the point is not on a border.
        /// </summary>
        /// <value>
        /// The operation used when the point is not on a border.
        /// </value>
        protected RectPos DefaultNonBorderOperation { get; set; }

        /// <summary>
        /// Translates a calculated border position based on the specified
        /// <paramref name="pt"/> and <paramref name="rectPos"/>.
        /// </summary>
        /// <param name="pt">The point location.</param>
        /// <param name="rectPos">The rectangle position.</param>
        /// <returns>
        /// If a derived class overrides this method, calculates a translated position
        /// based on the aspect values of <paramref name="pt"/> and <paramref name="rectPos"/>;
        /// otherwise, return value of <paramref name="rectPos"/>.
        /// </returns>
        protected virtual RectPos TranslateBorderRectPos(Point pt, RectPos rectPos)
        {
            // By default the hit-test result is returned unchanged. Overrides may remap a border
            // hit, for example to Center or None.
            return rectPos;
        }

        // ................................................................................
        // Determine a position within the crosshatch using pixel units.
        private RectPos GetRectPosFromPt(Point pt)
        {
            // Hit-tests in element coordinates against RenderSize. The grab band is never narrower
            // than 5: BorderBreadth 1 gives 5, and BorderBreadth 8 gives 8.
            RectPos rp = TranslateBorderRectPos(pt, new System.Windows.Rect(RenderSize).GetRectPos(pt, Math.Max(BorderBreadth, 5.0)));
            if (rp == RectPos.None)
            {
                // A point off the border falls back to DefaultNonBorderOperation, which
                // RectangleOverlay sets to Center.
                rp = DefaultNonBorderOperation;
            }
            if (rp == RectPos.None)
            {
                return rp;
            }
            else if (rp == RectPos.Center)
            {
                // A whole-overlay move needs Movable, whatever the hit test returned.
                if (!Movable)
                {
                    return RectPos.None;
                }
                return rp;
            }
            else
            {
                if (!Resizable)
                {
                    // On an overlay that is not resizable, a border hit becomes a whole-overlay
                    // move when Movable is set, so the edge still works as a grab handle.
                    return Movable ? RectPos.Center : RectPos.None;
                }
                return rp;
            }
        }

        // ................................................................................
        // Move or resize the overlay rectangle using information from the mouse. Input
        // coordinates are in canvas coordinates. The rectangle moves,
        // or the appropriate sides of the rectangle are adjusted, such that the overlay rectangle
        // remains within the display image and has a reasonable size.
        private void UpdateRect(DisplayCanvas canvas, Point point)
        {
            // All limits below (effectiveRect, Left, Right, Top, Bottom and the minimum sizes) are
            // compared in image coordinates, so the canvas point is converted first.
            Point pt = canvas.TranslatePointToImage(point);
            double halfPixel = 0;
            // In barycentric mode the pointer is shifted back by half a pixel, and halfPixel carries
            // that half pixel into the right and bottom limit tests of a move.
            if (PixelCoordinateSystem == PixelCoordinateSystem.Barycentric)
            {
                pt = new Point(pt.X - 0.5, pt.Y - 0.5);
                halfPixel = 0.5;
            }
            // Moves and resizes are confined to the rectangle supplied by the LimitedOverlayAOI
            // behavior for this overlay.
            System.Windows.Rect effectiveRect = Behaviors.LimitedOverlayAOI.GetEffectiveRect(this);
            if (_dragOperation == RectPos.Center)
            {
                // The offset is measured from the press position and applied to the rectangle
                // saved at capture time. It is not added step by step, so clamping on one move
                // does not build up over later moves.
                Vector v = pt - _imageDragStartPos;
                // A zero offset leaves the position untouched.
                if (v.X != 0 || v.Y != 0)
                {
                    // X and width: ...
                    if (_overlayStartRect.X + v.X < effectiveRect.Left)
                    {
                        // A move only changes the position; the width saved at the start is kept.
                        OverlayX = effectiveRect.Left;
                    }
                    else if (_overlayStartRect.Right + v.X + halfPixel >= effectiveRect.Right)
                    {
                        // Keeps the far edge one unit inside the limit. With a right limit of 640
                        // and a width of 100, X becomes 539.
                        OverlayX = effectiveRect.Right - _overlayStartRect.Width - 1;
                    }
                    else
                    {
                        OverlayX = _overlayStartRect.X + v.X;
                    }

                    // Y and height: ...
                    if (_overlayStartRect.Y + v.Y < effectiveRect.Top)
                    {
                        OverlayY = effectiveRect.Top;
                    }
                    else if (_overlayStartRect.Bottom + v.Y + halfPixel >= effectiveRect.Bottom)
                    {
                        // Same rule as horizontally: the bottom edge stays one unit above the
                        // limit.
                        OverlayY = effectiveRect.Bottom - _overlayStartRect.Height - 1;
                    }
                    else
                    {
                        OverlayY = _overlayStartRect.Y + v.Y;
                    }
                }
            }
            else
            {
                // Left and right are exclusive, and so are top and bottom. If both horizontal
                // flags were present, only the left edge would move. One horizontal and one
                // vertical flag update both axes in the same move.
                if ((_dragOperation & RectPos.LeftBorder) != 0)
                {
                    if (pt.X < effectiveRect.Left)
                    {
                        Left = effectiveRect.Left;
                    }
                    else if (pt.X > Right - MinOverlayWidth)
                    {
                        Left = Right - MinOverlayWidth;
                    }
                    else
                    {
                        Left = pt.X;
                    }
                }
                else if ((_dragOperation & RectPos.RightBorder) != 0)
                {
                    // The right edge stops MinOverlayWidth past Left. This check runs before the
                    // limit check, so the minimum wins if the two conflict.
                    if (pt.X < Left + MinOverlayWidth)
                    {
                        Right = Left + MinOverlayWidth;
                    }
                    else if (pt.X >= effectiveRect.Right)
                    {
                        // Stops one unit short of the limit, matching the move case.
                        Right = effectiveRect.Right - 1;
                    }
                    else
                    {
                        Right = pt.X;
                    }
                }

                if ((_dragOperation & RectPos.TopBorder) != 0)
                {
                    if (pt.Y < effectiveRect.Top)
                    {
                        Top = effectiveRect.Top;
                    }
                    else if (pt.Y > Bottom - MinOverlayHeight)
                    {
                        Top = Bottom - MinOverlayHeight;
                    }
                    else
                    {
                        Top = pt.Y;
                    }
                }
                else if ((_dragOperation & RectPos.BottomBorder) != 0)
                {
                    if (pt.Y < Top + MinOverlayHeight)
                    {
                        Bottom = Top + MinOverlayHeight;
                    }
                    else if (pt.Y >= effectiveRect.Bottom)
                    {
                        Bottom = effectiveRect.Bottom - 1;
                    }
                    else
                    {
                        Bottom = pt.Y;
                    }
                }
            }
        }

        // When the mouse moves over the rectangle then transform the cursor for both RectPos.Center
        // and the various RectPos.Border*.
        private void Overlay_MouseMove(object sender, MouseEventArgs e)
        {
            // Only events raised on the overlay itself count; events bubbling up from child
            // elements are ignored.
            if (e.OriginalSource != this)
            {
                return;
            }
            if (Movable || Resizable)
            {
                // With no operation running, a move only sets the cursor to show what a press at
                // this point would do.
                if (_dragOperation == RectPos.None)
                {
                    Cursor = GetRectPosFromPt(e.GetPosition(this)).ToCursor();
                }
                else
                {
                    // While dragging, the position is taken relative to the parent canvas, because
                    // the overlay itself moves under the pointer.
                    if (ParentDisplayCanvas is DisplayCanvas pdc)
                    {
                        UpdateRect(pdc, e.GetPosition(pdc));
                    }
                }
            }
            else
            {
                Cursor = null;
            }
        }

        // ................................................................................
        // Mouse operations.    
        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                if (Movable || Resizable)
                {
                    if (GetRectPosFromPt(e.GetPosition(this)) != RectPos.None) // cannot use _dragOperation yet (drag op on actual mouse down)
                    {
                        // Capture keeps mouse events coming to this overlay even when the pointer
                        // leaves it during a fast drag. The operation itself is fixed in
                        // GotMouseCapture.
                        CaptureMouse();
                        e.Handled = true;
                        return;
                    }
                }
            }
            // The press is left for other elements, such as the display underneath.
            e.Handled = false; // anything else will be ignored.
        }

        // The following routine may be executed AFTER the mouse up message (sequence is: * -> MouseDown -> MouseUp -> GotMouseCapture),
        // so the drag operation must be held off until GotMouseCapture happens.
        // We only set the drag information here.
        private void Overlay_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // The operation is recomputed at the position where capture arrives. A None result
            // releases capture at once, which resets the state in LostMouseCapture.
            _dragOperation = GetRectPosFromPt(e.GetPosition(this));
            if (_dragOperation == RectPos.None)
            {
                ReleaseMouseCapture();
            }
            else
            {
                if (ParentDisplayCanvas is DisplayCanvas pdc)
                {
                    // The start position and the start rectangle are the fixed reference for every
                    // later move in UpdateRect.
                    _imageDragStartPos =
                        pdc.TranslatePointToImage(e.GetPosition(pdc));
                    if (PixelCoordinateSystem == PixelCoordinateSystem.Barycentric)
                    {
                        _imageDragStartPos = new Point(
                            _imageDragStartPos.X - 0.5,
                            _imageDragStartPos.Y - 0.5);
                    }

                    _overlayStartRect = new System.Windows.Rect(
                        OverlayX, OverlayY, OverlayWidth, OverlayHeight);
                }
            }
            // IsDragging and IsResizing are computed from _dragOperation by their coerce
            // callbacks. They must therefore be re-coerced after every change to that field, or
            // they go stale.
            CoerceValue(IsDraggingProperty);
            CoerceValue(IsResizingProperty);
        }

        private void Overlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragOperation != RectPos.None)
            {
                // Releasing capture raises LostMouseCapture, where the operation is cleared. The
                // up event is marked handled only when an operation was running.
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void Overlay_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Capture can also be lost without a button release, for example when another element
            // takes it. Resetting here covers every way a drag can end.
            _dragOperation = RectPos.None;
            CoerceValue(IsDraggingProperty);
            CoerceValue(IsResizingProperty);
        }

        // "Cursor" MUST be trapped here, and set to null, which will cause the enclosing display
        // control to assert its own cursor.
        private void Overlay_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = null;
        }
    }
}
