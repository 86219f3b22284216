/*
 * Shows an Image by copying its pixels into a WriteableBitmap that becomes ImageSource, and draws
 * that bitmap zoomed and scrolled, with the overlay children laid out over it. ZoomFactor and
 * ZoomCenter are requests. UpdateZoom turns them, together with the image size and the viewport,
 * into ActualZoomFactor and the scroll offset. ClampOffset then limits the offset, publishes the
 * image viewport and actual center, and invalidates arrange and render. The viewport is only
 * learned in ArrangeOverride, so UpdateZoom runs again whenever the arrange size changes.
 * Scrolling through IScrollInfo is turned back into a new ZoomCenter, so every position change
 * passes through the same UpdateZoom path.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Evtetix.Cvb.Wpf.Adorners;

namespace Evtetix.Cvb.Wpf.Controls
{
    using Rect = System.Windows.Rect;

    /// <summary>
    /// The canvas inside a <see cref="Display"/> that draws the image zoomed and scrolled, and
    /// lays out its children (the overlay items) over the shown image area. A zoom factor of 0
    /// means stretch mode: the image is fitted into the viewport. A NaN zoom center means the
    /// image center. Coordinates "in the image" are image pixels with the origin at the left top
    /// corner of the first pixel.
    /// </summary>
    public class DisplayCanvas : Canvas, IScrollInfo
    {
        /// <summary>
        /// Marks an unset or unavailable point. As the ZoomCenter default it means the image
        /// center, and the translation methods return it when no zoom is known.
        /// </summary>
        public static readonly Point NaNPoint = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Tolerance for matching a zoom factor against the stretch factor, so that for example
        /// 0.5000004 still counts as the stretch factor 0.5.
        /// </summary>
        private const double Epsilon = 1e-6;
        /// <summary>
        /// Canvas units scrolled per wheel notch; line scrolling uses a third of it, 16 units.
        /// </summary>
        private const double WheelStep = 48;

        /// <summary>
        /// Monotonic time base for the redraw throttle and for LastRenderingTime.
        /// </summary>
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        /// <summary>
        /// Clock time of the last RedrawImage, which the throttle in Image_PixelContentChanged
        /// measures against.
        /// </summary>
        private TimeSpan _lastRedrawTime = TimeSpan.MinValue;
        /// <summary>
        /// Created on first need and reused as a one-shot timer. While it runs, further pixel
        /// updates are dropped, because the pending redraw reads the newest pixels anyway.
        /// </summary>
        private DispatcherTimer _redrawTimer;
        /// <summary>
        /// Scroll offset in canvas units of the zoomed extent, kept by ClampOffset within 0 to
        /// extent minus viewport.
        /// </summary>
        private Vector _offset;
        /// <summary>
        /// Last arrange size; only ArrangeOverride changes it, and only ArrangeOverride triggers
        /// UpdateZoom when it does.
        /// </summary>
        private Size _viewport;
        private ScrollViewer _scrollOwner;

        /// <summary>
        /// Absolute difference test. It suits zoom factors, which are small numbers around 1.
        /// </summary>
        public static bool EpsilonEqual(double a, double b)
        {
            return Math.Abs(a - b) < Epsilon;
        }

        public DisplayCanvas()
        {
            // The observer is created once and keeps this canvas as its target for the canvas's
            // whole life.
            ImageObserver = new DisplayImageObserver(this);
            // A zoomed image and its overlays reach beyond the viewport, so drawing is clipped to
            // the canvas.
            ClipToBounds = true;
        }

        #region Attached properties

        /// <summary>
        /// Attached to overlay children. AffectsParentArrange makes a change on a child invalidate
        /// this canvas's arrange.
        /// </summary>
        public static readonly DependencyProperty LengthUnitProperty = DependencyProperty.RegisterAttached("LengthUnit",
            typeof(LengthUnit), typeof(DisplayCanvas), new FrameworkPropertyMetadata(LengthUnit.DeviceIndependentPixel, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        public static LengthUnit GetLengthUnit(UIElement element) => (LengthUnit)element.GetValue(LengthUnitProperty);

        public static readonly DependencyProperty PixelCoordinateSystemProperty = DependencyProperty.RegisterAttached("PixelCoordinateSystem",
            typeof(PixelCoordinateSystem), typeof(DisplayCanvas), new FrameworkPropertyMetadata(PixelCoordinateSystem.LeftTop, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        public static PixelCoordinateSystem GetPixelCoordinateSystem(UIElement element) => (PixelCoordinateSystem)element.GetValue(PixelCoordinateSystemProperty);

        public static readonly DependencyProperty AutoScaleContentProperty = DependencyProperty.RegisterAttached("AutoScaleContent",
            typeof(AutoScaleContent), typeof(DisplayCanvas), new FrameworkPropertyMetadata(AutoScaleContent.Off, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        public static AutoScaleContent GetAutoScaleContent(UIElement element) => (AutoScaleContent)element.GetValue(AutoScaleContentProperty);

        #endregion

        #region Image and ImageSource

        /// <summary>
        /// The image to show. Changing it moves the PixelContentChanged subscription and redraws.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image",
            typeof(Image), typeof(DisplayCanvas), new PropertyMetadata(null, OnImageChanged));

        public Image Image
        {
            get { return (Image)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// The old image is unhooked so that its later pixel updates no longer redraw this canvas.
        /// A null image clears ImageSource, which through OnImageSourceChanged resets the zoom.
        /// </summary>
        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (DisplayCanvas)d;
            if (e.OldValue is Image oldImage)
                oldImage.PixelContentChanged -= canvas.Image_PixelContentChanged;
            if (e.NewValue is Image newImage)
            {
                newImage.PixelContentChanged += canvas.Image_PixelContentChanged;
                canvas.RedrawImage();
            }
            else
                canvas.ImageSource = null;
        }

        /// <summary>
        /// The bitmap actually drawn. It is produced by RedrawImage when an Image is set, but it
        /// can also be assigned directly.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource",
            typeof(BitmapSource), typeof(DisplayCanvas), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnImageSourceChanged));

        public BitmapSource ImageSource
        {
            get { return (BitmapSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// A new or removed bitmap, or one of another pixel size, recomputes the zoom. For example,
        /// replacing 640x480 with 1024x768 changes the stretch factor and the default center. The
        /// event is raised in every case.
        /// </summary>
        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (DisplayCanvas)d;
            var oldSource = e.OldValue as BitmapSource;
            var newSource = e.NewValue as BitmapSource;
            // A bitmap of the same size keeps zoom and scroll position (a new frame of a stream).
            if (oldSource == null || newSource == null || oldSource.PixelWidth != newSource.PixelWidth || oldSource.PixelHeight != newSource.PixelHeight)
                canvas.UpdateZoom();
            canvas.RaiseEvent(new ImageSourceChangedEventArgs(ImageSourceChangedEvent, canvas, oldSource, newSource));
        }

        /// <summary>
        /// Changing the mode redraws the current Image with it at once.
        /// </summary>
        public static readonly DependencyProperty HighBitScaleModeProperty = DependencyProperty.Register("HighBitScaleMode",
            typeof(HighBitScaleMode), typeof(DisplayCanvas), new PropertyMetadata(HighBitScaleMode.Default, (d, e) => ((DisplayCanvas)d).RedrawImage()));

        public HighBitScaleMode HighBitScaleMode
        {
            get { return (HighBitScaleMode)GetValue(HighBitScaleModeProperty); }
            set { SetValue(HighBitScaleModeProperty, value); }
        }

        /// <summary>
        /// When false, pixel content changes are ignored; explicit RedrawImage calls still work.
        /// </summary>
        public static readonly DependencyProperty RedrawOnImageDataUpdatedProperty = DependencyProperty.Register("RedrawOnImageDataUpdated",
            typeof(bool), typeof(DisplayCanvas), new PropertyMetadata(true));

        public bool RedrawOnImageDataUpdated
        {
            get { return (bool)GetValue(RedrawOnImageDataUpdatedProperty); }
            set { SetValue(RedrawOnImageDataUpdatedProperty, value); }
        }

        /// <summary>
        /// The shortest time between two redraws caused by image data updates; updates coming
        /// faster are combined into one redraw.
        /// </summary>
        public static readonly DependencyProperty FrameTimeMinProperty = DependencyProperty.Register("FrameTimeMin",
            typeof(Duration), typeof(DisplayCanvas), new PropertyMetadata(new Duration(TimeSpan.Zero)));

        /// <summary>
        /// A Duration without a TimeSpan, such as Automatic or Forever, is treated as zero, so no
        /// throttling happens.
        /// </summary>
        public Duration FrameTimeMin
        {
            get { return (Duration)GetValue(FrameTimeMinProperty); }
            set { SetValue(FrameTimeMinProperty, value); }
        }

        /// <summary>
        /// Receives images (e.g. from an acquisition) and shows them; may be called from any thread.
        /// </summary>
        public IObserver<Image> ImageObserver { get; private set; }

        /// <summary>
        /// Forwards each image to SetImageAsync without waiting for it. Errors and completion are
        /// ignored, so the last image stays shown.
        /// </summary>
        private sealed class DisplayImageObserver : IObserver<Image>
        {
            private readonly DisplayCanvas _canvas;
            public DisplayImageObserver(DisplayCanvas canvas) { _canvas = canvas; }
            public void OnNext(Image value) => _canvas.SetImageAsync(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        /// <summary>
        /// Marshals the assignment to the canvas's dispatcher. The task completes after
        /// OnImageChanged has run, including its synchronous redraw.
        /// </summary>
        public Task SetImageAsync(Image image)
        {
            return Dispatcher.InvokeAsync(() => Image = image).Task;
        }

        /// <summary>
        /// Copies the pixels of <see cref="Image"/> into the shown bitmap, which is reused while the
        /// image size stays the same.
        /// </summary>
        public void RedrawImage()
        {
            // Reads dependency properties and writes a WriteableBitmap, so it has to run on the
            // dispatcher thread. RedrawImageAsync and the pixel change handler take care of that.
            var image = Image;
            if (image == null)
                return;

            // A frozen bitmap cannot be written, and a bitmap of another size cannot hold the
            // image. For example, a 1024x768 bitmap is reused for every 1024x768 image but
            // replaced for an 800x600 one.
            var bitmap = ImageSource as WriteableBitmap;
            if (bitmap == null || bitmap.IsFrozen || bitmap.PixelWidth != image.Width || bitmap.PixelHeight != image.Height)
                bitmap = new WriteableBitmap(image.Width, image.Height, 96, 96, PixelFormats.Bgr24, null);
            bitmap.WriteImage(image, HighBitScaleMode);
            // Recorded before the events so that the throttle counts from the copy itself.
            _lastRedrawTime = _clock.Elapsed;

            // A reused bitmap leaves ImageSource unchanged, so no ImageSourceChanged event and no
            // zoom update happen for a new frame of the same size.
            if (ImageSource != bitmap)
                ImageSource = bitmap;
            // Raised on every redraw, whether the bitmap was reused or new.
            RaiseEvent(new RoutedEventArgs(ImageDataUpdatedEvent, this));
        }

        public Task RedrawImageAsync()
        {
            return Dispatcher.InvokeAsync(RedrawImage).Task;
        }

        /// <summary>
        /// May be raised on any thread, so the work is queued to the dispatcher.
        /// </summary>
        private void Image_PixelContentChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The sender test drops updates from an image that was replaced before the queued
                // action ran. The timer test drops updates while a delayed redraw is already
                // pending.
                if (!RedrawOnImageDataUpdated || sender != Image || (_redrawTimer != null && _redrawTimer.IsEnabled))
                    return;
                // Remaining wait time, computed as FrameTimeMin minus the time since the last
                // redraw. With FrameTimeMin 40 ms and the last redraw 15 ms ago, the wait is 25
                // ms. After 50 ms it is negative and the redraw happens at once.
                var wait = (FrameTimeMin.HasTimeSpan ? FrameTimeMin.TimeSpan : TimeSpan.Zero) - (_clock.Elapsed - _lastRedrawTime);
                if (wait <= TimeSpan.Zero)
                {
                    RedrawImage();
                    return;
                }
                if (_redrawTimer == null)
                {
                    // Render priority lets the delayed redraw run together with rendering. The
                    // tick stops the timer before redrawing, so each Start produces exactly one
                    // redraw.
                    _redrawTimer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher);
                    _redrawTimer.Tick += (s, a) => { _redrawTimer.Stop(); RedrawImage(); };
                }
                // The interval is set on every start because the remaining wait differs each time.
                _redrawTimer.Interval = wait;
                _redrawTimer.Start();
            }));
        }

        #endregion

        #region Zoom

        /// <summary>
        /// The default 0 selects stretch mode. Inherits lets descendants in the element tree read
        /// the factor.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor",
            typeof(double), typeof(DisplayCanvas), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits, OnZoomFactorChanged));

        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// UpdateZoom runs before the event, so its handlers already see the new ActualZoomFactor.
        /// </summary>
        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (DisplayCanvas)d;
            canvas.UpdateZoom();
            canvas.RaiseEvent(new DisplayZoomEventArgs(ZoomFactorChangedEvent, canvas, (double)e.NewValue, canvas.ZoomCenter));
        }

        /// <summary>
        /// The center is given in image coordinates. NaN makes UpdateZoom use the image center.
        /// </summary>
        public static readonly DependencyProperty ZoomCenterProperty = DependencyProperty.Register("ZoomCenter",
            typeof(Point), typeof(DisplayCanvas), new FrameworkPropertyMetadata(NaNPoint, FrameworkPropertyMetadataOptions.Inherits, OnZoomCenterChanged));

        public Point ZoomCenter
        {
            get { return (Point)GetValue(ZoomCenterProperty); }
            set { SetValue(ZoomCenterProperty, value); }
        }

        /// <summary>
        /// As with the factor, the zoom is recomputed before handlers are told.
        /// </summary>
        private static void OnZoomCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (DisplayCanvas)d;
            canvas.UpdateZoom();
            canvas.RaiseEvent(new DisplayZoomEventArgs(ZoomCenterChangedEvent, canvas, canvas.ZoomFactor, (Point)e.NewValue));
        }

        /// <summary>
        /// Zoom changes take effect at once; the value only tells the display whether it may animate.
        /// </summary>
        public static readonly DependencyProperty IsAnimatedProperty = DependencyProperty.Register("IsAnimated",
            typeof(bool), typeof(DisplayCanvas), new PropertyMetadata(true));

        public bool IsAnimated
        {
            get { return (bool)GetValue(IsAnimatedProperty); }
            set { SetValue(IsAnimatedProperty, value); }
        }

        /// <summary>
        /// There is no animation, so the target factor is simply the requested one.
        /// </summary>
        public bool IsAnimationInProgress => false;

        public double TargetZoomFactor => ZoomFactor;

        /// <summary>
        /// Only exactly 0 counts as stretch mode here, but UpdateZoom falls back to the stretch
        /// factor for any ZoomFactor not above 0.
        /// </summary>
        public bool IsInStretchMode => ZoomFactor == 0;

        public bool IsZoomActive => !IsInStretchMode;

        /// <summary>
        /// NaN until there is an image and a usable viewport. Only UpdateZoom sets it, and the
        /// extent, translations and rendering all depend on it.
        /// </summary>
        public double ActualZoomFactor { get; private set; } = double.NaN;

        /// <summary>
        /// The value comes entirely from the coerce callback, which ignores the stored value and
        /// computes it from the current image and _viewport. Readers get a fresh value only after
        /// CoerceValue, which UpdateZoom does first.
        /// </summary>
        public static readonly DependencyProperty StretchZoomFactorProperty = DependencyProperty.Register("StretchZoomFactor",
            typeof(double), typeof(DisplayCanvas), new PropertyMetadata(double.NaN, null, (d, v) => ((DisplayCanvas)d).CalculateStretchZoomFactor(((DisplayCanvas)d)._viewport)));

        public double StretchZoomFactor => (double)GetValue(StretchZoomFactorProperty);

        /// <summary>
        /// The factor that fits the whole image into a viewport of the given size, NaN without an
        /// image or with an empty viewport.
        /// </summary>
        public double CalculateStretchZoomFactor(Size viewportSize)
        {
            var source = ImageSource;
            if (source == null || viewportSize.IsEmpty || viewportSize.Width <= 0 || viewportSize.Height <= 0 || double.IsInfinity(viewportSize.Width) || double.IsInfinity(viewportSize.Height))
                return double.NaN;
            return Math.Min(viewportSize.Width / source.PixelWidth, viewportSize.Height / source.PixelHeight);
        }

        /// <summary>
        /// The image point currently in the middle of the viewport.
        /// </summary>
        public static readonly DependencyProperty ActualZoomCenterProperty = DependencyProperty.Register("ActualZoomCenter",
            typeof(Point), typeof(DisplayCanvas), new PropertyMetadata(NaNPoint, null, (d, v) => ((DisplayCanvas)d).CalculateActualZoomCenter()));

        public Point ActualZoomCenter => (Point)GetValue(ActualZoomCenterProperty);

        /// <summary>
        /// Translates the middle of the viewport back into the image. With zoom 2, origin
        /// (-100,-50) and a viewport of 800x600, the result is ((400+100)/2, (300+50)/2) =
        /// (250,175).
        /// </summary>
        private Point CalculateActualZoomCenter()
        {
            if (ImageSource == null || double.IsNaN(ActualZoomFactor))
                return NaNPoint;
            return TranslatePointToImage(new Point(_viewport.Width / 2, _viewport.Height / 2));
        }

        /// <summary>
        /// Zooms to the given factor so that the given image point keeps its place on the screen.
        /// A factor equal to the stretch factor switches to stretch mode.
        /// </summary>
        public void SetMouseZoom(Point imagePoint, double zoomFactor)
        {
            // The screen position is taken with the old zoom, before setting ZoomFactor runs
            // UpdateZoom and moves the image origin.
            var screenPoint = TranslatePointFromImage(imagePoint);
            var stretch = IsStretchFactor(zoomFactor);
            // Each of these two assignments runs UpdateZoom on its own. The first one briefly uses
            // the old center with the new factor. A stretch factor leaves ZoomCenter unchanged.
            ZoomFactor = stretch ? 0 : zoomFactor;
            // The center is chosen so that the image point returns to its old screen position.
            // With a viewport 800 wide, image X 100 shown at screen X 200 and zoom 2, the center X
            // becomes 100 + (400-200)/2 = 200. The offset is then 200*2-400 = 0, so the point is
            // drawn at 100*2 = 200 again, unless clamping at an edge shifts it.
            if (!stretch && !screenPoint.IsNaN() && !imagePoint.IsNaN())
            {
                // The center that puts imagePoint at screenPoint.
                ZoomCenter = new Point(imagePoint.X + (_viewport.Width / 2 - screenPoint.X) / zoomFactor,
                                       imagePoint.Y + (_viewport.Height / 2 - screenPoint.Y) / zoomFactor);
            }
        }

        /// <summary>
        /// Moves the image so that the image point <paramref name="from"/> goes where
        /// <paramref name="to"/> is now. A NaN point ends the pan without moving.
        /// </summary>
        public void SetMousePan(Point from, Point to)
        {
            // Both points are image coordinates. Dragging from (100,100) to (110,95) with an
            // actual center of (300,200) sets the center to (290,205), so point 100 moves to where
            // 110 was shown.
            if (from.IsNaN() || to.IsNaN() || ImageSource == null)
                return;
            // The actual center is used rather than ZoomCenter, so panning against an edge does
            // not build up an offset that has to be pulled back first. In stretch mode the clamp
            // keeps the offset at 0, so no movement shows.
            CoerceValue(ActualZoomCenterProperty);
            var center = ActualZoomCenter;
            ZoomCenter = new Point(center.X - (to.X - from.X), center.Y - (to.Y - from.Y));
        }

        private bool IsStretchFactor(double zoomFactor)
        {
            // While the stretch factor is NaN, which means no image or no viewport, no factor
            // counts as stretch.
            var stretch = StretchZoomFactor;
            return !double.IsNaN(stretch) && EpsilonEqual(zoomFactor, stretch);
        }

        /// <summary>
        /// Recomputes the actual zoom and the scroll offsets from ZoomFactor, ZoomCenter, the image
        /// and the viewport, and reports what changed.
        /// </summary>
        private void UpdateZoom()
        {
            // The stretch factor is refreshed first so that it matches the current image and
            // viewport.
            CoerceValue(StretchZoomFactorProperty);
            // Without an image the zoom is NaN. ZoomFactor above 0 is used directly; otherwise the
            // stretch factor is used, which is itself NaN when the viewport is unusable.
            var zoom = ImageSource == null ? double.NaN : (ZoomFactor > 0 ? ZoomFactor : StretchZoomFactor);

            if (!double.IsNaN(zoom))
            {
                var center = ZoomCenter;
                if (center.IsNaN())
                    center = new Point(ImageSource.PixelWidth / 2.0, ImageSource.PixelHeight / 2.0);
                // Offset that puts the center in the middle of the viewport. Center (500,400) at
                // zoom 2 in an 800x600 viewport gives (1000-400, 800-300) = (600,500).
                _offset = new Vector(center.X * zoom - _viewport.Width / 2, center.Y * zoom - _viewport.Height / 2);
            }
            else
                _offset = new Vector();
            var oldZoom = ActualZoomFactor;
            // ClampOffset has to come after this assignment, since the extent it clamps against is
            // computed from ActualZoomFactor.
            ActualZoomFactor = zoom;
            ClampOffset();

            // A change from NaN to NaN is not reported, even though NaN != NaN would otherwise
            // count it as one.
            if (!(double.IsNaN(oldZoom) && double.IsNaN(zoom)) && oldZoom != zoom)
                RaiseEvent(new DisplayZoomEventArgs(ActualZoomFactorChangedEvent, this, zoom, ActualZoomCenter));
        }

        /// <summary>
        /// Keeps the offsets inside the extent, publishes the image viewport and the actual center
        /// and redraws.
        /// </summary>
        private void ClampOffset()
        {
            // With an extent of 2000 and a viewport of 800, the offset stays within 0 to 1200. An
            // image narrower than the viewport gives a negative upper bound, so the offset becomes
            // 0 and ImageOrigin centers the image instead.
            _offset.X = Math.Max(0, Math.Min(_offset.X, ExtentWidth - ViewportWidth));
            _offset.Y = Math.Max(0, Math.Min(_offset.Y, ExtentHeight - ViewportHeight));
            // Tells the ScrollViewer to reread extent, viewport and offsets for its scroll bars.
            ScrollOwner?.InvalidateScrollInfo();

            var origin = ImageOrigin;
            // Canvas position where the visible part of the image begins: the centering margin
            // when the image is smaller than the viewport, otherwise 0.
            ImageViewportHorizontalOffset = Math.Max(0, origin.X);
            ImageViewportVerticalOffset = Math.Max(0, origin.Y);
            // The visible image size in canvas units, which is NaN without an image.
            ImageViewportWidth = ImageSource == null ? double.NaN : Math.Min(ExtentWidth, ViewportWidth);
            ImageViewportHeight = ImageSource == null ? double.NaN : Math.Min(ExtentHeight, ViewportHeight);

            // The old center is kept so that the event fires only when the coerced center actually
            // moved.
            var oldCenter = ActualZoomCenter;
            CoerceValue(ActualZoomCenterProperty);
            if (oldCenter != ActualZoomCenter)
                RaiseEvent(new DisplayZoomEventArgs(ActualZoomCenterChangedEvent, this, ActualZoomFactor, ActualZoomCenter));

            // Arrange moves the children to the new image rectangle, and the visual invalidation
            // makes OnRender draw at the new position.
            InvalidateArrange();
            InvalidateVisual();
        }

        #endregion

        #region Image viewport

        /// <summary>
        /// The image viewport properties are read-only to callers and are set only in ClampOffset.
        /// </summary>
        private static readonly DependencyPropertyKey ImageViewportWidthKey = DependencyProperty.RegisterReadOnly("ImageViewportWidth",
            typeof(double), typeof(DisplayCanvas), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ImageViewportWidthProperty = ImageViewportWidthKey.DependencyProperty;
        public double ImageViewportWidth
        {
            get { return (double)GetValue(ImageViewportWidthProperty); }
            private set { SetValue(ImageViewportWidthKey, value); }
        }

        private static readonly DependencyPropertyKey ImageViewportHeightKey = DependencyProperty.RegisterReadOnly("ImageViewportHeight",
            typeof(double), typeof(DisplayCanvas), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ImageViewportHeightProperty = ImageViewportHeightKey.DependencyProperty;
        public double ImageViewportHeight
        {
            get { return (double)GetValue(ImageViewportHeightProperty); }
            private set { SetValue(ImageViewportHeightKey, value); }
        }

        private static readonly DependencyPropertyKey ImageViewportHorizontalOffsetKey = DependencyProperty.RegisterReadOnly("ImageViewportHorizontalOffset",
            typeof(double), typeof(DisplayCanvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ImageViewportHorizontalOffsetProperty = ImageViewportHorizontalOffsetKey.DependencyProperty;
        public double ImageViewportHorizontalOffset
        {
            get { return (double)GetValue(ImageViewportHorizontalOffsetProperty); }
            private set { SetValue(ImageViewportHorizontalOffsetKey, value); }
        }

        private static readonly DependencyPropertyKey ImageViewportVerticalOffsetKey = DependencyProperty.RegisterReadOnly("ImageViewportVerticalOffset",
            typeof(double), typeof(DisplayCanvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ImageViewportVerticalOffsetProperty = ImageViewportVerticalOffsetKey.DependencyProperty;
        public double ImageViewportVerticalOffset
        {
            get { return (double)GetValue(ImageViewportVerticalOffsetProperty); }
            private set { SetValue(ImageViewportVerticalOffsetKey, value); }
        }

        /// <summary>
        /// Canvas position of the image's left top corner: centered when the image is smaller than
        /// the viewport, else moved by the scroll offset.
        /// </summary>
        private Point ImageOrigin => new Point(Math.Max(0, (ViewportWidth - ExtentWidth) / 2) - _offset.X,
                                               Math.Max(0, (ViewportHeight - ExtentHeight) / 2) - _offset.Y);

        #endregion

        #region Translations

        /// <summary>
        /// Uses image coordinates, where the first pixel spans 0 to 1.
        /// </summary>
        public Point TranslatePointToImage(Point point)
        {
            return TranslatePointToImage(point, CoordinateSystemType.ImageCoordinates);
        }

        /// <summary>
        /// With <see cref="CoordinateSystemType.PixelCoordinates"/> the result refers to pixel
        /// centers, i.e. is half a pixel less.
        /// </summary>
        public Point TranslatePointToImage(Point point, CoordinateSystemType coordinateType)
        {
            // A NaN or zero zoom cannot be inverted, so NaNPoint is returned.
            var zoom = ActualZoomFactor;
            if (double.IsNaN(zoom) || zoom == 0)
                return NaNPoint;
            var origin = ImageOrigin;
            var shift = coordinateType == CoordinateSystemType.PixelCoordinates ? 0.5 : 0.0;
            // With zoom 4 and origin (10,20), the canvas point (30,60) maps to image point (5,10),
            // or to (4.5,9.5) in pixel coordinates.
            return new Point((point.X - origin.X) / zoom - shift, (point.Y - origin.Y) / zoom - shift);
        }

        public Point TranslatePointFromImage(Point point)
        {
            return TranslatePointFromImage(point, CoordinateSystemType.ImageCoordinates);
        }

        public Point TranslatePointFromImage(Point point, CoordinateSystemType coordinateType)
        {
            var zoom = ActualZoomFactor;
            if (double.IsNaN(zoom))
                return NaNPoint;
            var origin = ImageOrigin;
            var shift = coordinateType == CoordinateSystemType.PixelCoordinates ? 0.5 : 0.0;
            // The inverse mapping. Image point (2.5,3) with zoom 4 and origin (10,20) lands at
            // (20,32).
            return new Point((point.X + shift) * zoom + origin.X, (point.Y + shift) * zoom + origin.Y);
        }

        public Rect TranslateRectToImage(Rect rect)
        {
            // The zoom is the same on both axes, so the translated corners still bound the
            // translated rectangle.
            return new Rect(TranslatePointToImage(rect.TopLeft), TranslatePointToImage(rect.BottomRight));
        }

        public Rect TranslateRectFromImage(Rect rect)
        {
            return new Rect(TranslatePointFromImage(rect.TopLeft), TranslatePointFromImage(rect.BottomRight));
        }

        #endregion

        #region Layout and rendering

        public static readonly DependencyProperty PixelRasterVisibleProperty = DependencyProperty.Register("PixelRasterVisible",
            typeof(bool), typeof(DisplayCanvas), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool PixelRasterVisible
        {
            get { return (bool)GetValue(PixelRasterVisibleProperty); }
            set { SetValue(PixelRasterVisibleProperty, value); }
        }

        /// <summary>
        /// The raster is drawn only when a pixel is at least this many units wide on the screen.
        /// </summary>
        public static readonly DependencyProperty PixelRasterMinExtentProperty = DependencyProperty.Register("PixelRasterMinExtent",
            typeof(double), typeof(DisplayCanvas), new FrameworkPropertyMetadata(16.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double PixelRasterMinExtent
        {
            get { return (double)GetValue(PixelRasterMinExtentProperty); }
            set { SetValue(PixelRasterMinExtentProperty, value); }
        }

        public TimeSpan LastRenderingTime { get; private set; }

        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure gives each child an unconstrained size. The canvas itself claims
            // all the finite space offered, and 0 on any unbounded axis.
            base.MeasureOverride(constraint);
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        /// <summary>
        /// Every child covers the shown image area, so the overlay panel's coordinate system is
        /// the image scaled by the zoom factor.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // This is the only place where the viewport is learned, so a new arrange size
            // recomputes the zoom before the children are placed.
            if (arrangeSize != _viewport)
            {
                _viewport = arrangeSize;
                UpdateZoom();
            }
            // Without an image or zoom, children cover the whole canvas. For an image of 1000x500
            // at zoom 0.5 in an 800x600 viewport, they get the 500x250 rectangle at (150,175).
            var imageRect = ImageSource == null || double.IsNaN(ActualZoomFactor)
                ? new Rect(arrangeSize)
                : new Rect(ImageOrigin, new Size(ExtentWidth, ExtentHeight));
            foreach (UIElement child in InternalChildren)
                child?.Arrange(imageRect);
            return arrangeSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Set on every render pass, even one that draws no image.
            LastRenderingTime = _clock.Elapsed;

            var source = ImageSource;
            var zoom = ActualZoomFactor;
            if (source == null || double.IsNaN(zoom))
                return;

            var imageRect = new Rect(ImageOrigin, new Size(ExtentWidth, ExtentHeight));
            // At a zoom of 1 or more, pixels show as sharp blocks; below 1, linear filtering
            // smooths the reduced image.
            RenderOptions.SetBitmapScalingMode(this, zoom >= 1 ? BitmapScalingMode.NearestNeighbor : BitmapScalingMode.Linear);
            dc.DrawImage(source, imageRect);

            // The zoom equals the screen width of one pixel, so with the default 16 the raster
            // appears from zoom 16 on.
            if (PixelRasterVisible && zoom >= PixelRasterMinExtent)
            {
                var pen = new Pen(Brushes.Gray, 1);
                var visible = Rect.Intersect(imageRect, new Rect(RenderSize));
                if (visible.IsEmpty)
                    return;
                // Starts at the first pixel boundary at or right of the visible left edge. With
                // imageRect.Left at -37, zoom 20 and a visible left of 0, ceil(37/20) = 2 puts the
                // first line at x = 3.
                for (var x = imageRect.Left + Math.Ceiling((visible.Left - imageRect.Left) / zoom) * zoom; x <= visible.Right; x += zoom)
                    dc.DrawLine(pen, new Point(x, visible.Top), new Point(x, visible.Bottom));
                for (var y = imageRect.Top + Math.Ceiling((visible.Top - imageRect.Top) / zoom) * zoom; y <= visible.Bottom; y += zoom)
                    dc.DrawLine(pen, new Point(visible.Left, y), new Point(visible.Right, y));
            }
        }

        #endregion

        #region IScrollInfo

        public event EventHandler<PropertyValueChangedEventArgs<ScrollViewer>> ScrollOwnerChanged;

        /// <summary>
        /// Set by the hosting ScrollViewer. The event fires only when the owner really changes.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return _scrollOwner; }
            set
            {
                if (_scrollOwner == value)
                    return;
                var old = _scrollOwner;
                _scrollOwner = value;
                ScrollOwnerChanged?.Invoke(this, new PropertyValueChangedEventArgs<ScrollViewer>(old, value));
            }
        }

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        /// <summary>
        /// Zoomed image size in canvas units; 0 without an image or zoom.
        /// </summary>
        public double ExtentWidth => ImageSource == null || double.IsNaN(ActualZoomFactor) ? 0 : ImageSource.PixelWidth * ActualZoomFactor;
        public double ExtentHeight => ImageSource == null || double.IsNaN(ActualZoomFactor) ? 0 : ImageSource.PixelHeight * ActualZoomFactor;
        public double ViewportWidth => _viewport.Width;
        public double ViewportHeight => _viewport.Height;
        public double HorizontalOffset => _offset.X;
        public double VerticalOffset => _offset.Y;

        /// <summary>
        /// Every scroll command goes through ScrollTo: lines move 16 units, pages one viewport,
        /// wheel notches 48 units.
        /// </summary>
        public void SetHorizontalOffset(double offset) => ScrollTo(offset, _offset.Y);
        public void SetVerticalOffset(double offset) => ScrollTo(_offset.X, offset);
        public void LineUp() => ScrollTo(_offset.X, _offset.Y - WheelStep / 3);
        public void LineDown() => ScrollTo(_offset.X, _offset.Y + WheelStep / 3);
        public void LineLeft() => ScrollTo(_offset.X - WheelStep / 3, _offset.Y);
        public void LineRight() => ScrollTo(_offset.X + WheelStep / 3, _offset.Y);
        public void PageUp() => ScrollTo(_offset.X, _offset.Y - ViewportHeight);
        public void PageDown() => ScrollTo(_offset.X, _offset.Y + ViewportHeight);
        public void PageLeft() => ScrollTo(_offset.X - ViewportWidth, _offset.Y);
        public void PageRight() => ScrollTo(_offset.X + ViewportWidth, _offset.Y);
        public void MouseWheelUp() => ScrollTo(_offset.X, _offset.Y - WheelStep);
        public void MouseWheelDown() => ScrollTo(_offset.X, _offset.Y + WheelStep);
        public void MouseWheelLeft() => ScrollTo(_offset.X - WheelStep, _offset.Y);
        public void MouseWheelRight() => ScrollTo(_offset.X + WheelStep, _offset.Y);
        /// <summary>
        /// Returns the rectangle unchanged and scrolls nothing.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;

        /// <summary>
        /// Scrolling moves the zoom center, so the new position survives the next layout pass.
        /// </summary>
        private void ScrollTo(double x, double y)
        {
            var zoom = ActualZoomFactor;
            // Without an image or a usable zoom there is nothing to scroll.
            if (ImageSource == null || double.IsNaN(zoom) || zoom == 0)
                return;
            x = Math.Max(0, Math.Min(x, ExtentWidth - ViewportWidth));
            y = Math.Max(0, Math.Min(y, ExtentHeight - ViewportHeight));
            // The clamped offset is converted back into a center. With x = 600, a viewport width
            // of 800 and zoom 2, the center X is (600+400)/2 = 500, which UpdateZoom turns back
            // into the offset 500*2-400 = 600.
            ZoomCenter = new Point((x + ViewportWidth / 2) / zoom, (y + ViewportHeight / 2) / zoom);
        }

        #endregion

        #region Routed events

        /// <summary>
        /// All events bubble. The actual zoom and center events are raised inside UpdateZoom and
        /// ClampOffset, so they come before ZoomFactorChanged or ZoomCenterChanged for the same
        /// change.
        /// </summary>
        public static readonly RoutedEvent ActualZoomCenterChangedEvent = EventManager.RegisterRoutedEvent("ActualZoomCenterChanged",
            RoutingStrategy.Bubble, typeof(EventHandler<DisplayZoomEventArgs>), typeof(DisplayCanvas));
        public static readonly RoutedEvent ActualZoomFactorChangedEvent = EventManager.RegisterRoutedEvent("ActualZoomFactorChanged",
            RoutingStrategy.Bubble, typeof(EventHandler<DisplayZoomEventArgs>), typeof(DisplayCanvas));
        public static readonly RoutedEvent ZoomCenterChangedEvent = EventManager.RegisterRoutedEvent("ZoomCenterChanged",
            RoutingStrategy.Bubble, typeof(EventHandler<DisplayZoomEventArgs>), typeof(DisplayCanvas));
        public static readonly RoutedEvent ZoomFactorChangedEvent = EventManager.RegisterRoutedEvent("ZoomFactorChanged",
            RoutingStrategy.Bubble, typeof(EventHandler<DisplayZoomEventArgs>), typeof(DisplayCanvas));
        public static readonly RoutedEvent ImageDataUpdatedEvent = EventManager.RegisterRoutedEvent("ImageDataUpdated",
            RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(DisplayCanvas));
        public static readonly RoutedEvent ImageSourceChangedEvent = EventManager.RegisterRoutedEvent("ImageSourceChanged",
            RoutingStrategy.Bubble, typeof(EventHandler<ImageSourceChangedEventArgs>), typeof(DisplayCanvas));

        #endregion
    }
}
