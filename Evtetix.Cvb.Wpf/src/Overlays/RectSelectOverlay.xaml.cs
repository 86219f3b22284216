/*
 * Lets the user pick a rectangle in the displayed image by dragging its borders, its corners or
 * its inside. The overlay covers the whole image in left-top pixel coordinates: image-source and
 * parent-canvas changes resize it and, when MaximizeOnNewImage is set, reset SelectedRect to the
 * full image. The mouse handlers form a drag cycle. MouseDown hit-tests the selection in canvas
 * coordinates and captures the mouse. MouseMove either updates SizeCursor or edits SelectedRect in
 * image pixels. MouseUp and lost capture end the drag. Each SelectedRect change recoerces
 * UnselectedMargin, the space between the selection and the overlay edges.
 */
using Evtetix.Cvb.Extensions;
using Evtetix.Cvb.Wpf.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Overlays
{
    /// <summary>
    /// Interaction logic for RectSelectOverlay.xaml
    /// </summary>
    public partial class RectSelectOverlay : ImageOverlay
    {
        private const double StrokeThicknessDefault = 3.0;

        #region state

        /// <summary>
        /// Part of the selection grabbed at mouse down; None means no drag is running, and every
        /// mouse handler branches on it.
        /// </summary>
        private RectPos _draggedBorder;

        /// <summary>
        /// SelectedRect as it was at mouse down; moving the whole rectangle is computed from this,
        /// not from the current value, so per-move rounding does not add up.
        /// </summary>
        private Rect _dragStartRect;

        /// <summary>
        /// Mouse-down position converted to image coordinates, the origin for the offset of a
        /// whole-rectangle move.
        /// </summary>
        private Point _dragStartPoint;

        #endregion

        #region constructors

        static RectSelectOverlay()
        {
            PixelCoordinateSystemProperty.OverrideMetadata(typeof(RectSelectOverlay),
                new FrameworkPropertyMetadata(PixelCoordinateSystem.LeftTop,
                    FrameworkPropertyMetadataOptions.AffectsParentArrange));
        }

        public RectSelectOverlay()
        {
            InitializeComponent();

            ImageSourceChanged += RectSelectOverlay_ImageSourceChanged;

            ParentDisplayCanvasChanged += delegate (object s, PropertyValueChangedEventArgs<DisplayCanvas> e)
            {
                // Builds ImageSourceChanged args carrying the new canvas's image, or null when
                // there is no canvas, so one handler covers both events.
                RectSelectOverlay_ImageSourceChanged(s, new ImageSourceChangedEventArgs(DisplayCanvas.ImageSourceChangedEvent, s,
                    null, e.NewValue?.ImageSource));
            };
        }

        #endregion

        #region properties

        #region UnselectedMargin

        /// <summary>
        /// Read-only property whose value always comes from CoerceUnselectedMargin; it is recoerced
        /// whenever SelectedRect or the overlay size changes.
        /// </summary>
        private static readonly DependencyPropertyKey UnselectedMarginKey = DependencyProperty.RegisterReadOnly(nameof(UnselectedMargin), typeof(Thickness), typeof(RectSelectOverlay),
            new FrameworkPropertyMetadata(default(Thickness), null, CoerceUnselectedMargin));

        public static readonly DependencyProperty UnselectedMarginProperty = UnselectedMarginKey.DependencyProperty;

        public Thickness UnselectedMargin => (Thickness)GetValue(UnselectedMarginProperty);

        /// <summary>
        /// Right and Bottom subtract one more pixel, matching drags that keep Right below
        /// OverlayWidth. Example: overlay 640x480 with Left 10, Top 20, Right 109, Bottom 69 gives
        /// a margin of 10, 20, 640-109-1 = 530 and 480-69-1 = 410. A NaN overlay size gives NaN
        /// Right and Bottom.
        /// </summary>
        private static object CoerceUnselectedMargin(DependencyObject d, object value)
        {
            var overlay = d as RectSelectOverlay;

            if (overlay == null)
            {
                return default(Thickness);
            }

            var selectedRect = overlay.SelectedRect;

            return new Thickness
            {
                Left = selectedRect.Left,
                Top = selectedRect.Top,
                Right = overlay.OverlayWidth - selectedRect.Right - 1,
                Bottom = overlay.OverlayHeight - selectedRect.Bottom - 1
            };
        }

        #endregion

        #region SizeCursor

        /// <summary>
        /// Cursor for whatever part of the selection the mouse is over; it changes only while no
        /// drag is running.
        /// </summary>
        private static readonly DependencyPropertyKey SizeCursorKey = DependencyProperty.RegisterReadOnly(
            nameof(SizeCursor), typeof(Cursor), typeof(RectSelectOverlay),
            new FrameworkPropertyMetadata(Cursors.Arrow));

        public static readonly DependencyProperty SizeCursorProperty = SizeCursorKey.DependencyProperty;

        public Cursor SizeCursor
        {
            get => (Cursor)GetValue(SizeCursorProperty);
            private set => SetValue(SizeCursorKey, value);
        }

        #endregion

        #region Stroke

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(RectSelectOverlay),
            new FrameworkPropertyMetadata(Brushes.Orange));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        #endregion

        #region StrokeThickness

        /// <summary>
        /// Also sets the hit margin in GetBorderEdgeFromPoint once it exceeds 10.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(RectSelectOverlay),
            new PropertyMetadata(StrokeThicknessDefault, null, CoerceStrokeThickness));

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        /// Negative thickness becomes 0; other values pass through unchanged.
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

        #region MaximizeOnNewImage

        /// <summary>
        /// When true (the default), each new image resets the selection to the whole image and
        /// removing the image clears it. When false, SelectedRect is kept across images.
        /// </summary>
        public static readonly DependencyProperty MaximizeOnNewImageProperty = DependencyProperty.Register(
            nameof(MaximizeOnNewImage), typeof(bool), typeof(RectSelectOverlay), new PropertyMetadata(true));

        public bool MaximizeOnNewImage
        {
            get => (bool)GetValue(MaximizeOnNewImageProperty);
            set => SetValue(MaximizeOnNewImageProperty, value);
        }

        #endregion

        #region SelectedRect

        /// <summary>
        /// Selection in image pixel coordinates; AffectsRender redraws it on change.
        /// </summary>
        public static readonly DependencyProperty SelectedRectProperty = DependencyProperty.Register(
            nameof(SelectedRect), typeof(Rect), typeof(RectSelectOverlay),
            new FrameworkPropertyMetadata(default(Rect),
                FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedRectChanged));

        public Rect SelectedRect
        {
            get => (Rect)GetValue(SelectedRectProperty);
            set => SetValue(SelectedRectProperty, value);
        }

        private static void OnSelectedRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(UnselectedMarginProperty);
        }

        #endregion

        #endregion

        #region methods

        /// <summary>
        /// A null new image clears the placement to NaN and, when maximizing, resets SelectedRect.
        /// A real image sizes the overlay to it at 0,0 and either selects the whole image or
        /// recoerces UnselectedMargin. The margin also depends on the overlay size, which has just
        /// changed while SelectedRect stayed the same.
        /// </summary>
        private void RectSelectOverlay_ImageSourceChanged(object sender, ImageSourceChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                if (MaximizeOnNewImage)
                {
                    SelectedRect = default;
                }

                OverlayX = double.NaN;
                OverlayY = double.NaN;
                OverlayWidth = double.NaN;
                OverlayHeight = double.NaN;
            }
            else
            {
                OverlayX = 0;
                OverlayY = 0;
                OverlayWidth = e.NewValue.PixelWidth;
                OverlayHeight = e.NewValue.PixelHeight;

                if (MaximizeOnNewImage)
                {
                    SelectedRect = new Rect
                    {
                        Width = e.NewValue.PixelWidth,
                        Height = e.NewValue.PixelHeight
                    };
                }
                else
                {
                    CoerceValue(UnselectedMarginProperty);
                }
            }
        }

        /// <summary>
        /// Converts the selection to canvas coordinates and classifies pt against it, with a margin
        /// of half of StrokeThickness or 10, whichever is larger. Example: thickness 3 gives a
        /// margin of 5, and thickness 30 gives 15.
        /// </summary>
        private RectPos GetBorderEdgeFromPoint(Point pt)
        {
            return ParentDisplayCanvas.TranslateRectFromImage(SelectedRect.ToWindowsRect())
                .GetRectPos(pt, Math.Max(StrokeThickness, 10) / 2);
        }

        private void UpdateCursor(Point pos)
        {
            // Falls back to the arrow cursor when the hit part maps to no cursor.
            SizeCursor = GetBorderEdgeFromPoint(pos).ToCursor() ?? Cursors.Arrow;
        }

        /// <summary>
        /// Turns the mouse position on the parent canvas into an image point and applies it to the
        /// grabbed part of the selection.
        /// </summary>
        private void UpdateSelectedRect(Point pos)
        {
            var posInImage = ParentDisplayCanvas.TranslatePointToImage(pos);

            Rect newSelectedRect;

            // A move shifts the start rectangle by the whole-pixel offset, pulled back so the
            // rectangle stays inside the image. Example: image width 640, start Left 500, Right
            // 600, offset X 60.4 rounds to 60. Right plus 60 is 660 ≥ 640, so X drops by 660+1-640
            // = 21 to 39, giving Right 639. With Left 10 and offset -25, X becomes -10, giving
            // Left 0.
            if (_draggedBorder == RectPos.Center)
            {
                newSelectedRect = _dragStartRect;

                var offset = posInImage - _dragStartPoint;

                if (offset.X != 0
                    || offset.Y != 0)
                {
                    var roundedOffset = new Vector(Math.Round(offset.X), Math.Round(offset.Y));

                    if (newSelectedRect.Left + roundedOffset.X < 0)
                    {
                        roundedOffset.X -= newSelectedRect.Left + roundedOffset.X;
                    }
                    else if (newSelectedRect.Right + roundedOffset.X >= ParentDisplayCanvas.Image.Width)
                    {
                        roundedOffset.X -= newSelectedRect.Right + roundedOffset.X + 1 - ParentDisplayCanvas.Image.Width;
                    }

                    if (newSelectedRect.Top + roundedOffset.Y < 0)
                    {
                        roundedOffset.Y -= newSelectedRect.Top + roundedOffset.Y;
                    }
                    else if (newSelectedRect.Bottom + roundedOffset.Y >= ParentDisplayCanvas.Image.Height)
                    {
                        roundedOffset.Y -= newSelectedRect.Bottom + roundedOffset.Y + 1 -
                                           ParentDisplayCanvas.Image.Height;
                    }

                    newSelectedRect.Left += (int)roundedOffset.X;
                    newSelectedRect.Right += (int)roundedOffset.X;

                    newSelectedRect.Top += (int)roundedOffset.Y;
                    newSelectedRect.Bottom += (int)roundedOffset.Y;
                }
            }
            else
            {
                // Border drags start from the current SelectedRect, because each moved edge is set
                // directly from the pointer. Flags combine for corners, but the else-if gives left
                // priority over right and top over bottom.
                newSelectedRect = SelectedRect;

                // The left edge stays within 0 and Right, and is truncated to a whole pixel.
                // Example: x 55.8 with Right 200 gives Left 55.
                if ((_draggedBorder & RectPos.LeftBorder) != 0)
                {
                    if (posInImage.X < 0)
                    {
                        newSelectedRect.Left = 0;
                    }
                    else if (posInImage.X > newSelectedRect.Right)
                    {
                        newSelectedRect.Left = newSelectedRect.Right;
                    }
                    else
                    {
                        newSelectedRect.Left = (int)posInImage.X;
                    }
                }
                else if ((_draggedBorder & RectPos.RightBorder) != 0)
                {
                    if (posInImage.X < newSelectedRect.Left)
                    {
                        newSelectedRect.Right = newSelectedRect.Left;
                    }
                    else if (posInImage.X >= OverlayWidth)
                    {
                        newSelectedRect.Right = (int)OverlayWidth - 1;
                    }
                    else
                    {
                        newSelectedRect.Right = (int)posInImage.X;
                    }
                }

                // The top and bottom edges follow the same rules as left and right, using 0 and
                // OverlayHeight-1 as limits.
                if ((_draggedBorder & RectPos.TopBorder) != 0)
                {
                    if (posInImage.Y < 0)
                    {
                        newSelectedRect.Top = 0;
                    }
                    else if (posInImage.Y > newSelectedRect.Bottom)
                    {
                        newSelectedRect.Top = newSelectedRect.Bottom;
                    }
                    else
                    {
                        newSelectedRect.Top = (int)posInImage.Y;
                    }
                }
                else if ((_draggedBorder & RectPos.BottomBorder) != 0)
                {
                    if (posInImage.Y < newSelectedRect.Top)
                    {
                        newSelectedRect.Bottom = newSelectedRect.Top;
                    }
                    else if (posInImage.Y >= OverlayHeight)
                    {
                        newSelectedRect.Bottom = (int)OverlayHeight - 1;
                    }
                    else
                    {
                        newSelectedRect.Bottom = (int)posInImage.Y;
                    }
                }
            }

            SelectedRect = newSelectedRect;
        }

        private void Overlay_MouseMove(object sender, MouseEventArgs e)
        {
            // Position is taken against the parent canvas, the same space GetBorderEdgeFromPoint
            // hit-tests in.
            var pos = e.GetPosition(ParentDisplayCanvas);

            if (_draggedBorder == RectPos.None)
            {
                UpdateCursor(pos);
            }
            else
            {
                UpdateSelectedRect(pos);
            }
        }

        private void Overlay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignores further presses while a drag is already running.
            if (_draggedBorder != RectPos.None)
            {
                return;
            }

            var pos = e.GetPosition(ParentDisplayCanvas);
            _draggedBorder = GetBorderEdgeFromPoint(pos);
            _dragStartPoint = ParentDisplayCanvas.TranslatePointToImage(pos);
            _dragStartRect = SelectedRect;

            // A miss leaves _draggedBorder at None; a hit needs mouse capture, and failing to get
            // it resets the drag so moves do not edit the selection without capture.
            if (_draggedBorder == RectPos.None || CaptureMouse())
            {
                return;
            }

            _draggedBorder = RectPos.None;
        }

        private void Overlay_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggedBorder != RectPos.None)
            {
                // Releasing capture raises LostMouseCapture, whose handler ends the drag.
                ReleaseMouseCapture();
            }
        }

        private void Overlay_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Ends the drag however capture was lost, whether by mouse-up or for any other reason.
            _draggedBorder = RectPos.None;
        }

        #endregion
    }
}
