/*
 * Shows an image through a DisplayCanvas taken from the control template and re-exposes that
 * canvas's dependency properties and routed events under this ItemsControl. Values set here are
 * pushed to the canvas in property-changed callbacks and again whenever a canvas is attached.
 * Zoom, stretch and viewport values flow back through routed-event handlers and property
 * notifiers, with _changeFromCanvas set while they are copied. On top of this it adds zoom
 * commands that step through a table of zoom factors, Ctrl-drag panning, Ctrl-wheel zooming,
 * Shift-click measure lines and info adorners. The canvas exists only after OnApplyTemplate, so
 * most members check OverlayCanvas first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evtetix.Cvb.Wpf.Adorners;
using Evtetix.Cvb.Wpf.Overlays;

namespace Evtetix.Cvb.Wpf.Controls
{
    using Rect = System.Windows.Rect; // Evtetix.Cvb.Rect is a type of the enclosing namespace
    /// <summary>
    /// The template is expected to contain a DisplayCanvas named PART_DisplayCanvas;
    /// OnApplyTemplate looks it up and makes it the OverlayCanvas.
    /// </summary>
    [TemplatePart(Name = PART_DisplayCanvas, Type = typeof(DisplayCanvas))]
    public class Display : ItemsControl, IDisplay
    {
        /// <summary>
        /// Registers every dependency property, read-only key and routed event once per type, then
        /// the class command bindings. Properties that also exist on DisplayCanvas use AddOwner, so
        /// both classes share one property identity with separate metadata here.
        /// </summary>
        static Display()
        {
            // Makes the default style keyed on Display, so the theme template that provides
            // PART_DisplayCanvas is applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Display), new FrameworkPropertyMetadata(typeof(Display)));

            // Read-only and coerced: the coerce callback reads the actual height of the canvas
            // scroll owner's horizontal scroll bar. The stored value is ignored, so a CoerceValue
            // call refreshes it.
            HorizontalScrollBarHeightKey = DependencyProperty.RegisterReadOnly("HorizontalScrollBarHeight", typeof(double), typeof(Display), new PropertyMetadata(0.0, null, CoerceHorizontalScrollBarHeight));
            HorizontalScrollBarHeightProperty = HorizontalScrollBarHeightKey.DependencyProperty;

            // Coerced to false while panning is active, so the mouse-over adorners hide during a
            // Ctrl-drag. The changed callback reapplies adorner visibility.
            IsMouseOverInfoEnabledProperty = DependencyProperty.Register("IsMouseOverInfoEnabled", typeof(bool), typeof(Display), new FrameworkPropertyMetadata(true, OnIsMouseOverInfoEnabledChanged, CoerceIsMouseOverInfoEnabled));
            
            // Holds the adorner created in InitAdorners; only this class can set it, through the
            // key.
            MeasureLineAdornerKey = DependencyProperty.RegisterReadOnly("MeasureLineAdorner", typeof(MeasureLineAdorner), typeof(Display), new PropertyMetadata(null));
            MeasureLineAdornerProperty = MeasureLineAdornerKey.DependencyProperty;

            // Default of 20 is forwarded to the image info adorner only when the value changes,
            // not at construction.
            MouseOverImageInfoAnchorBottomProperty = DependencyProperty.Register("MouseOverImageInfoAnchorBottom", typeof(double), typeof(Display), new PropertyMetadata(20.0, OnMouseOverImageInfoAnchorBottomChanged));
            MouseOverImageInfoAnchorRightProperty = DependencyProperty.Register("MouseOverImageInfoAnchorRight", typeof(double), typeof(Display), new PropertyMetadata(20.0, OnMouseOverImageInfoAnchorRightChanged));
            // Flags choosing which mouse-over adorners appear; any change re-evaluates both
            // adorners together with IsMouseOverInfoEnabled.
            MouseOverInfoTypesProperty = DependencyProperty.Register("MouseOverInfoTypes", typeof(MouseOverInformation), typeof(Display), new PropertyMetadata(MouseOverInformation.All, OnMouseOverInfoVisibilityChanged));

            // Setting this property runs OnOverlayCanvasChanged, which detaches from the previous
            // canvas and wires up the new one. A change also invalidates the parent's measure and
            // arrange.
            OverlayCanvasKey = DependencyProperty.RegisterReadOnly("OverlayCanvas", typeof(DisplayCanvas), typeof(Display), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange, OnOverlayCanvasChanged));
            OverlayCanvasProperty = OverlayCanvasKey.DependencyProperty;

            // Same coerce-only pattern as HorizontalScrollBarHeight, using the vertical scroll bar
            // width.
            VerticalScrollBarWidthKey = DependencyProperty.RegisterReadOnly("VerticalScrollBarWidth", typeof(double), typeof(Display), new PropertyMetadata(0.0, null, CoerceVerticalScrollBarWidth));
            VerticalScrollBarWidthProperty = VerticalScrollBarWidthKey.DependencyProperty;

            // NaNPoint is the default, meaning no center has been reported by a canvas yet.
            ActualZoomCenterKey = DependencyProperty.RegisterReadOnly("ActualZoomCenter", typeof(Point), typeof(Display), new PropertyMetadata(DisplayCanvas.NaNPoint));
            ActualZoomCenterProperty = Display.ActualZoomCenterKey.DependencyProperty;

            // NaN until a canvas reports a factor. MatchZoomFactor multiplies this value, so NaN
            // gives no table match there.
            ActualZoomFactorKey = DependencyProperty.RegisterReadOnly("ActualZoomFactor", typeof(double), typeof(Display), new PropertyMetadata(double.NaN));
            ActualZoomFactorProperty = Display.ActualZoomFactorKey.DependencyProperty;

            // Shared with DisplayCanvas. OnImageChanged forwards new values to the canvas and
            // restores the old value if the canvas throws.
            ImageProperty = DisplayCanvas.ImageProperty.AddOwner(typeof(Display), new PropertyMetadata(null, OnImageChanged));

            // Copied from the canvas when it is attached; it is not updated by later canvas
            // changes.
            ImageObserverKey = DependencyProperty.RegisterReadOnly("ImageObserver", typeof(IObserver<Image>), typeof(Display), new PropertyMetadata(null));
            ImageObserverProperty = Display.ImageObserverKey.DependencyProperty;

            // Zero duration by default; changes are copied to the canvas, and
            // OnOverlayCanvasChanged copies the current value when a canvas is attached.
            FrameTimeMinProperty = DisplayCanvas.FrameTimeMinProperty.AddOwner(typeof(Display), new PropertyMetadata(new Duration(TimeSpan.Zero), OnFrameTimeMinChanged));
            // Binds two-way by default, so a binding source receives the ImageSource that the
            // canvas produces from Image.
            ImageSourceProperty = DisplayCanvas.ImageSourceProperty.AddOwner(typeof(Display), new FrameworkPropertyMetadata(null, OnImageSourceChanged) { BindsTwoWayByDefault = true });

            // The four viewport properties start as NaN and are only filled by coercion from the
            // canvas, triggered by the canvas notifiers, size changes and canvas attachment.
            ImageViewportHeightKey = DependencyProperty.RegisterReadOnly("ImageViewportHeight", typeof(double), typeof(Display), new PropertyMetadata(double.NaN, null, CoerceImageViewportHeight));
            Display.ImageViewportHeightProperty = Display.ImageViewportHeightKey.DependencyProperty; ;

            ImageViewportHorizontalOffsetKey = DependencyProperty.RegisterReadOnly("ImageViewportHorizontalOffset", typeof(double), typeof(Display), new PropertyMetadata(double.NaN, null, CoerceImageViewportHorizontalOffset));
            ImageViewportHorizontalOffsetProperty = Display.ImageViewportHorizontalOffsetKey.DependencyProperty;

            ImageViewportVerticalOffsetKey = DependencyProperty.RegisterReadOnly("ImageViewportVerticalOffset", typeof(double), typeof(Display), new PropertyMetadata(double.NaN, null, CoerceImageViewportVerticalOffset));
            ImageViewportVerticalOffsetProperty = Display.ImageViewportVerticalOffsetKey.DependencyProperty;

            ImageViewportWidthKey = DependencyProperty.RegisterReadOnly("ImageViewportWidth", typeof(double), typeof(Display), new PropertyMetadata(double.NaN, null, CoerceImageViewportWidth));
            ImageViewportWidthProperty = Display.ImageViewportWidthKey.DependencyProperty;

            // Copied from the canvas in the zoom event handlers; there is no changed callback.
            IsAnimationInProgressKey = DependencyProperty.RegisterReadOnly("IsAnimationInProgress", typeof(bool), typeof(Display), new PropertyMetadata(false));
            IsAnimationInProgressProperty = Display.IsAnimationInProgressKey.DependencyProperty;

            // Starts true, the same state StretchZoom_CanExecute treats as already stretched when
            // the canvas target factor is 0.
            IsInStretchModeKey = DependencyProperty.RegisterReadOnly("IsInStretchMode", typeof(bool), typeof(Display), new PropertyMetadata(true));
            IsInStretchModeProperty = Display.IsInStretchModeKey.DependencyProperty;

            IsZoomActiveKey = DependencyProperty.RegisterReadOnly("IsZoomActive", typeof(bool), typeof(Display), new PropertyMetadata(false));
            IsZoomActiveProperty = Display.IsZoomActiveKey.DependencyProperty;

            // Changing visibility re-arranges the control so PositionZoomAdorner runs and shows or
            // hides the adorner.
            IsZoomAdornerVisibleProperty = DependencyProperty.Register("IsZoomAdornerVisible", typeof(bool), typeof(Display), 
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));
            
            // Pixel raster settings live on the canvas; these callbacks only forward them, and a
            // newly attached canvas receives the current values.
            PixelRasterMinExtentProperty = DisplayCanvas.PixelRasterMinExtentProperty.AddOwner(typeof(Display), new FrameworkPropertyMetadata(16.0, OnPixelRasterMinExtentChanged));
            PixelRasterVisibleProperty = DisplayCanvas.PixelRasterVisibleProperty.AddOwner(typeof(Display), new FrameworkPropertyMetadata(false, OnPixelRasterVisibleChanged));
            
            // NaN until computed. UpdateZoomFactorTable builds no table while this is NaN.
            StretchZoomFactorKey = DependencyProperty.RegisterReadOnly("StretchZoomFactor", typeof(double), typeof(Display), new PropertyMetadata(double.NaN));
            StretchZoomFactorProperty = Display.StretchZoomFactorKey.DependencyProperty;

            // HighBitScaleMode is added without callbacks or metadata, unlike the other shared
            // properties, so nothing here forwards it to the canvas.
            RedrawOnImageDataUpdatedProperty = DisplayCanvas.RedrawOnImageDataUpdatedProperty.AddOwner(typeof(Display), new PropertyMetadata(true, OnRedrawOnImageDataUpdatedChanged));
            HighBitScaleModeProperty = DisplayCanvas.HighBitScaleModeProperty.AddOwner(typeof(Display));
            IsAnimatedProperty = DisplayCanvas.IsAnimatedProperty.AddOwner(typeof(Display), new PropertyMetadata(true, OnIsAnimatedChanged));

            // ZoomCenter and ZoomFactor bind two-way by default, so zoom changes the canvas
            // reports through its events reach bound sources.
            ZoomCenterProperty = DisplayCanvas.ZoomCenterProperty.AddOwner(typeof(Display), new FrameworkPropertyMetadata(DisplayCanvas.NaNPoint, OnZoomCenterChanged) { BindsTwoWayByDefault = true });
            // A zoom factor of 0 is the default. The zoom commands treat a canvas target factor of
            // 0 as stretch mode.
            ZoomFactorProperty = DisplayCanvas.ZoomFactorProperty.AddOwner(typeof(Display), new FrameworkPropertyMetadata(0.0, OnZoomFactorChanged) { BindsTwoWayByDefault = true });

            // The canvas's routed events are added to this owner so handlers can be attached on a
            // Display with the same event identities that AddZoomHandlers listens to.
            ActualZoomCenterChangedEvent = DisplayCanvas.ActualZoomCenterChangedEvent.AddOwner(typeof(Display));
            ActualZoomFactorChangedEvent = DisplayCanvas.ActualZoomFactorChangedEvent.AddOwner(typeof(Display));
            ImageDataUpdatedEvent = DisplayCanvas.ImageDataUpdatedEvent.AddOwner(typeof(Display));
            ImageSourceChangedEvent = DisplayCanvas.ImageSourceChangedEvent.AddOwner(typeof(Display));
            ZoomCenterChangedEvent = DisplayCanvas.ZoomCenterChangedEvent.AddOwner(typeof(Display));
            ZoomFactorChangedEvent = DisplayCanvas.ZoomFactorChangedEvent.AddOwner(typeof(Display));

            // Must run after the properties above exist. It creates the four RoutedCommand
            // instances and the class-wide bindings.
            InitCommandHandlers();
        }

        /// <summary>
        /// The order matters: the handler delegates and adorners created here are used later by
        /// OnOverlayCanvasChanged and the property callbacks, which can run as soon as the template
        /// is applied.
        /// </summary>
        public Display()
        {
            ((INotifyCollectionChanged)Items).CollectionChanged += Display_CollectionChanged;
            AddZoomHandlers();

            // Runs when the attached canvas changes size. It copies the canvas stretch factor
            // under the _changeFromCanvas guard, then rebuilds the zoom factor table, whose
            // stretch entry and maximum depend on that size.
            _overlayCanvasSizeChangedHandler = (source, e) =>
            {
                var overlayCanvas = source as DisplayCanvas;
                if (overlayCanvas != null)
                {
                    try
                    {
                        // The flag is set inside try and cleared in finally, so an exception from
                        // the setter cannot leave later user changes treated as canvas-driven.
                        _changeFromCanvas = true;
                        StretchZoomFactor = overlayCanvas.StretchZoomFactor;
                    }
                    finally
                    {
                        _changeFromCanvas = false;
                    }

                    UpdateZoomFactorTable();
                }
            };
            AddMouseHandlers();

            // Invoked by the height and vertical-offset notifiers and by vertical size changes. It
            // re-coerces the mirrored read-only values from the canvas, then rebuilds the zoom
            // table.
            CanvasImageViewportVerticalChanged = (sender, e) =>
            {
                CoerceValue(ImageViewportHeightProperty);
                CoerceValue(ImageViewportVerticalOffsetProperty);
                UpdateZoomFactorTable();
            };

            // Horizontal counterpart, invoked by the width and horizontal-offset notifiers and by
            // horizontal size changes.
            CanvasImageViewportHorizontalChanged = (sender, e) =>
            {
                CoerceValue(ImageViewportWidthProperty);
                CoerceValue(ImageViewportHorizontalOffsetProperty);
                UpdateZoomFactorTable();
            };

            // Creates the scroll-owner handler that OnOverlayCanvasChanged attaches to each
            // canvas.
            AddImageViewportHandlers();
            // Adorner fields must exist before any property callback runs, because the callbacks
            // write to them without a null check.
            InitAdorners();

            // Registered with handledEventsToo set to true, so these run even if another handler
            // already marked the event handled.
            AddHandler(LoadedEvent, new RoutedEventHandler(Display_Loaded), true);
            AddHandler(UnloadedEvent, new RoutedEventHandler(Display_Unloaded), true);
            // The viewport offsets are centered relative to this control's ActualWidth and
            // ActualHeight, so a resize must re-coerce them. Each axis is refreshed only when its
            // own dimension changed.
            AddHandler(SizeChangedEvent, new SizeChangedEventHandler((sender, e) =>
            {
                if (e.PreviousSize.Width != e.NewSize.Width)
                    CanvasImageViewportHorizontalChanged(this, null);

                if (e.PreviousSize.Height != e.NewSize.Height)
                    CanvasImageViewportVerticalChanged(this, null);
            }), true);
        }

        /// <summary>
        /// Event wrappers over the routed events shared with DisplayCanvas; subscribing attaches a
        /// routed handler on this element instead of a CLR delegate list.
        /// </summary>
        public event EventHandler<DisplayZoomEventArgs> ActualZoomCenterChanged
        {
            add { AddHandler(ActualZoomCenterChangedEvent, value); }
            remove { RemoveHandler(ActualZoomCenterChangedEvent, value); }
        }

        public event EventHandler<DisplayZoomEventArgs> ActualZoomFactorChanged
        {
            add { AddHandler(ActualZoomFactorChangedEvent, value); }
            remove { RemoveHandler(ActualZoomFactorChangedEvent, value); }
        }

        public event EventHandler<RoutedEventArgs> ImageDataUpdated
        {
            add { AddHandler(ImageDataUpdatedEvent, value); }
            remove { RemoveHandler(ImageDataUpdatedEvent, value); }
        }

        public event EventHandler<ImageSourceChangedEventArgs> ImageSourceChanged
        {
            add { AddHandler(ImageSourceChangedEvent, value); }
            remove { RemoveHandler(ImageSourceChangedEvent, value); }
        }

        public event EventHandler<DisplayZoomEventArgs> ZoomCenterChanged
        {
            add { AddHandler(ZoomCenterChangedEvent, value); }
            remove { RemoveHandler(ZoomCenterChangedEvent, value); }
        }

        public event EventHandler<DisplayZoomEventArgs> ZoomFactorChanged
        {
            add { AddHandler(ZoomFactorChangedEvent, value); }
            remove { RemoveHandler(ZoomFactorChangedEvent, value); }
        }

        /// <summary>
        /// Delegates to the canvas and throws InvalidOperationException before a template has
        /// supplied one.
        /// </summary>
        public void RedrawImage()
        {
            if (OverlayCanvas != null)
                OverlayCanvas.RedrawImage();
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        /// <summary>
        /// Reads the volatile _overlayCanvas field instead of OverlayCanvas, whose getter uses
        /// GetValue. The field is copied to a local once so the null check and the call use the
        /// same canvas.
        /// </summary>
        public Task RedrawImageAsync()
        {
            var canvas = _overlayCanvas;

            if (canvas != null)
                return canvas.RedrawImageAsync();
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        /// <summary>
        /// Returns a task that faults if the canvas load faults. On success Image is updated to the
        /// canvas image afterwards, synchronously on the dispatcher thread or else posted with
        /// BeginInvoke.
        /// </summary>
        public Task SetImageAsync(Image image)
        {
            var canvas = _overlayCanvas;
            if (canvas == null)
                throw new InvalidOperationException("No overlay canvas associated with this display");

            // A failed load's error is passed on. After a successful load it mirrors canvas.Image back
            // into Image with _changeFromCanvas set, so OnImageChanged does not push the same
            // image back to the canvas.
            return _overlayCanvas.SetImageAsync(image).ContinueWith(t =>
            {
                // GetResult rethrows the load's exception unwrapped, which faults the returned
                // continuation task and skips the Image update.
                t.GetAwaiter().GetResult();
                Action action = () => 
                {
                    _changeFromCanvas = true;
                    try
                    {
                        Image = canvas.Image;
                    }
                    finally
                    {
                        _changeFromCanvas = false;
                    }
                };

                // When the continuation runs off the UI thread the update is only posted, so the
                // returned task can complete before Image holds the new value.
                if (Dispatcher.CheckAccess())
                    action();
                else
                    Dispatcher.BeginInvoke(action);
            }, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Attaches the canvas found in the template. If the part is missing or is not a
        /// DisplayCanvas, OverlayCanvas becomes null and OnOverlayCanvasChanged detaches the
        /// previous canvas.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var canvas = GetTemplateChild(PART_DisplayCanvas) as DisplayCanvas;
            // Skipping an unchanged canvas avoids running the detach and attach sequence of
            // OnOverlayCanvasChanged on the same instance.
            if (OverlayCanvas != canvas)
                OverlayCanvas = canvas;
        }

        #region Translations

        /// <summary>
        /// Two steps: UIElement.TranslatePoint moves the point from this control's coordinates into
        /// the canvas's, then the canvas maps its coordinates to image coordinates.
        /// </summary>
        public Point TranslatePointToImage(Point point)
        {
            if (OverlayCanvas != null)
                return OverlayCanvas.TranslatePointToImage(TranslatePoint(point, OverlayCanvas));
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        public Point TranslatePointToImage(Point point, CoordinateSystemType coordinateType)
        {
            if (OverlayCanvas != null)
                return OverlayCanvas.TranslatePointToImage(TranslatePoint(point, OverlayCanvas), coordinateType);
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        /// <summary>
        /// Reverse order: the canvas maps image coordinates to its own, then TranslatePoint maps
        /// them into this control's coordinates.
        /// </summary>
        public Point TranslatePointFromImage(Point point)
        {
            if (OverlayCanvas != null)
                return OverlayCanvas.TranslatePoint(OverlayCanvas.TranslatePointFromImage(point), this);
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        public Point TranslatePointFromImage(Point point, CoordinateSystemType coordinateType)
        {
            if (OverlayCanvas != null)
                return OverlayCanvas.TranslatePoint(OverlayCanvas.TranslatePointFromImage(point, coordinateType), this);
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        /// <summary>
        /// Each corner is translated separately and the Rect(Point, Point) constructor spans both,
        /// so the result is the bounding rectangle even if the mapping flips an axis.
        /// </summary>
        public Rect TranslateRectToImage(Rect rect)
        {
            if (OverlayCanvas != null)
                return OverlayCanvas.TranslateRectToImage(new Rect(TranslatePoint(rect.TopLeft, OverlayCanvas), TranslatePoint(rect.BottomRight, OverlayCanvas)));
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        /// <summary>
        /// The image rect is mapped to canvas coordinates first; its two corners are then
        /// translated into this control's coordinates and combined into one rectangle.
        /// </summary>
        public Rect TranslateRectFromImage(Rect rect)
        {
            if (OverlayCanvas != null)
            {
                var imageRect = OverlayCanvas.TranslateRectFromImage(rect);
                return new Rect(OverlayCanvas.TranslatePoint(imageRect.TopLeft, this), OverlayCanvas.TranslatePoint(imageRect.BottomRight, this));
            }
            else
                throw new InvalidOperationException("No overlay canvas associated with this display");
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command objects are created in InitCommandHandlers; the private setters keep callers
        /// from replacing them.
        /// </summary>
        public static RoutedCommand ActualSizeZoom
        {
            get;
            private set;
        }
        
        public static RoutedCommand DecreaseZoom
        {
            get;
            private set;
        }
        
        public static RoutedCommand IncreaseZoom
        {
            get;
            private set;
        }

        public static RoutedCommand StretchZoom
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when a canvas is attached and it has produced or received a BitmapSource.
        /// Every command CanExecute handler in this class checks it first.
        /// </summary>
        private static bool IsDisplayingImage(Display display)
        {
            return display != null && display.OverlayCanvas != null && display.ImageSource != null;
        }

        /// <summary>
        /// Each of the custom increase and decrease commands shares its handlers with the matching
        /// NavigationCommands command, so standard zoom gestures reach the same logic.
        /// ApplicationCommands.Copy copies the displayed image.
        /// </summary>
        private static void InitCommandHandlers()
        {
            ActualSizeZoom = new RoutedCommand("ActualSizeDisplayZoom", typeof(Display));
            DecreaseZoom = new RoutedCommand("DecreaseDisplayZoom", typeof(Display));
            IncreaseZoom = new RoutedCommand("IncreaseDisplayZoom", typeof(Display));
            StretchZoom = new RoutedCommand("StretchDisplayZoom", typeof(Display));

            CommandManager.RegisterClassCommandBinding(typeof(Display), new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Display), new CommandBinding(IncreaseZoom, IncreaseZoom_Executed, IncreaseZoom_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Display), new CommandBinding(NavigationCommands.IncreaseZoom, IncreaseZoom_Executed, IncreaseZoom_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Display), new CommandBinding(DecreaseZoom, DecreaseZoom_Executed, DecreaseZoom_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Display), new CommandBinding(NavigationCommands.DecreaseZoom, DecreaseZoom_Executed, DecreaseZoom_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Display), new CommandBinding(ActualSizeZoom, ActualSizeZoom_Executed, ActualSizeZoom_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Display), new CommandBinding(StretchZoom, StretchZoom_Executed, StretchZoom_CanExecute));
        }

        /// <summary>
        /// Copy requires a displayed image, so the null ImageSource branch of Copy_Executed is only
        /// reached if it runs without this check.
        /// </summary>
        private static void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsDisplayingImage(e.Source as Display);
        }

        /// <summary>
        /// Image is preferred, converted with ToBitmapSource; ImageSource is used only when no
        /// Image is set.
        /// </summary>
        private static void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (display != null)
            {
                if (display.Image != null)
                    Clipboard.SetImage(display.Image.ToBitmapSource());
                else
                    System.Windows.Clipboard.SetImage(display.ImageSource);
            }
        }

        /// <summary>
        /// Zooms around the canvas's current actual zoom center to the next table entry in the
        /// given direction. Nothing happens when the canvas is already stretched and the match is
        /// the stretch entry, or when the match equals the actual factor within
        /// DisplayCanvas.EpsilonEqual.
        /// </summary>
        private void HandleCenterZoom(bool zoomIn)
        {
            double matchedZoomFactor = MatchZoomFactor(zoomIn);

            if (!(OverlayCanvas.TargetZoomFactor == 0 && matchedZoomFactor == _zoomFactorTable[0]) && !DisplayCanvas.EpsilonEqual(matchedZoomFactor, ActualZoomFactor))
            {
                // Coercing refreshes the canvas's ActualZoomCenter before it is read as the zoom
                // anchor.
                OverlayCanvas.CoerceValue(DisplayCanvas.ActualZoomCenterProperty);

                OverlayCanvas.SetMouseZoom(OverlayCanvas.ActualZoomCenter, matchedZoomFactor);
            }
        }

        /// <summary>
        /// Increase is possible only while the canvas target factor is below the last, largest,
        /// table entry. For example, with a table ending at 64 and a target of 64 the command is
        /// disabled.
        /// </summary>
        private static void IncreaseZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (IsDisplayingImage( display))
            {
                double zoomFactor = display.OverlayCanvas.TargetZoomFactor;
                // Reading ZoomFactorTable builds the table on first use.
                e.CanExecute = zoomFactor < display.ZoomFactorTable[display.ZoomFactorTable.Length - 1];
            }
            else
                e.CanExecute = false;
        }

        private static void IncreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (display != null)
            {
                display.HandleCenterZoom(true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Decrease is possible only while the target is above the first table entry, which is the
        /// stretch factor.
        /// </summary>
        private static void DecreaseZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (IsDisplayingImage(display))
            {
                double zoomFactor = display.OverlayCanvas.TargetZoomFactor;
                e.CanExecute = zoomFactor > display.ZoomFactorTable[0];
            }
            else
                e.CanExecute = false;
        }

        private static void DecreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (display != null)
            {
                display.HandleCenterZoom(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// A target factor of 1 means the image is already at actual size, so the command is
        /// disabled.
        /// </summary>
        private static void ActualSizeZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (IsDisplayingImage(display))
                e.CanExecute = display.OverlayCanvas.TargetZoomFactor != 1;
            else
                e.CanExecute = false;
        }

        private static void ActualSizeZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (display != null)
            {
                var canvas = display.OverlayCanvas;
                canvas.CoerceValue(DisplayCanvas.ActualZoomCenterProperty);

                // A factor of 1 is used directly instead of a table entry; the current actual
                // center is kept as the anchor.
                canvas.SetMouseZoom(canvas.ActualZoomCenter, 1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// A canvas target factor of 0 is treated as already stretched, so the command is disabled
        /// then.
        /// </summary>
        private static void StretchZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (IsDisplayingImage(display))
                e.CanExecute = display.OverlayCanvas.TargetZoomFactor != 0;
            else
                e.CanExecute = false;
        }

        private static void StretchZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var display = e.Source as Display;
            if (display != null)
            {
                var canvas = display.OverlayCanvas;
                canvas.CoerceValue(DisplayCanvas.ActualZoomCenterProperty);

                // Zooms to the canvas's own StretchZoomFactor around the refreshed actual zoom
                // center.
                canvas.SetMouseZoom(canvas.ActualZoomCenter, canvas.StretchZoomFactor);
                e.Handled = true;
            }
        }

        #endregion

        #region Private APIs

        /// <summary>
        /// Shared by two notifiers each, so height and vertical-offset changes run the same
        /// re-coercion and width and horizontal-offset changes run the other.
        /// </summary>
        private readonly EventHandler<PropertyValueChangedEventArgs<object>> CanvasImageViewportVerticalChanged;
        private readonly EventHandler<PropertyValueChangedEventArgs<object>> CanvasImageViewportHorizontalChanged;
        /// <summary>
        /// One notifier per canvas viewport property. OnOverlayCanvasChanged creates them for a new
        /// canvas and disposes them for the old one, and Display_Loaded disposes them before
        /// rewiring.
        /// </summary>
        private PropertyChangeNotifier _canvasImageViewportHeightNotifier;
        private PropertyChangeNotifier _canvasImageViewportHorizontalOffsetNotifier;
        private PropertyChangeNotifier _canvasImageViewportVerticalOffsetNotifier;
        private PropertyChangeNotifier _canvasImageViewportWidthNotifier;
        /// <summary>
        /// Kept in a field so the exact same delegate instance can be removed from the old canvas.
        /// </summary>
        private readonly SizeChangedEventHandler _overlayCanvasSizeChangedHandler;
        /// <summary>
        /// Created in AddImageViewportHandlers; it moves the ScrollChanged subscription from the
        /// old scroll owner to the new one.
        /// </summary>
        private EventHandler<PropertyValueChangedEventArgs<ScrollViewer>> _overlayCanvasScrollOwnerChangedHandler;

        /// <summary>
        /// Ascending zoom factors, the first entry being the stretch factor. Null while there is no
        /// image, no canvas, or no valid stretch factor.
        /// </summary>
        private double[] _zoomFactorTable;
        private bool _panActiveState;
        /// <summary>
        /// Last panning position in image coordinates. NaNPoint means no pan step has happened
        /// since capture began or ended.
        /// </summary>
        private Point _lastImageMousePos = DisplayCanvas.NaNPoint;
        /// <summary>
        /// Local Cursor value saved when panning starts; null means there was none, and the local
        /// value is cleared again when panning ends.
        /// </summary>
        private Cursor _oldCursor;
        /// <summary>
        /// Canvas rendering time seen at the last pan step; MouseMove pans only once per new value,
        /// so at most one pan step happens per rendered frame.
        /// </summary>
        private TimeSpan _moveLastRenderingTime = TimeSpan.MinValue;
        /// <summary>
        /// Set while values read from the canvas are copied into this control. OnZoomCenterChanged
        /// and OnZoomFactorChanged skip clearing the canvas's local values while it is set.
        /// </summary>
        private bool _changeFromCanvas;
        public const string PART_DisplayCanvas = "PART_DisplayCanvas";
        /// <summary>
        /// Mirror of OverlayCanvas kept in a volatile field, read by RedrawImageAsync and
        /// SetImageAsync without going through GetValue.
        /// </summary>
        private volatile DisplayCanvas _overlayCanvas;
        private MouseOverInfoAdorner _mouseOverInfoAdorner;
        private ImageInfoAdorner _imageInfoAdorner;
        private ZoomAdorner _zoomAdorner;
        /// <summary>
        /// 2^(1/3), roughly 1.26: three steps double the zoom factor, so the table holds three
        /// entries per factor of two.
        /// </summary>
        private static readonly double CubicRootOfTwo = Math.Pow(2, 1 / 3.0);

        /// <summary>
        /// Builds the table lazily on first read; it can still return null when
        /// UpdateZoomFactorTable finds nothing to build from.
        /// </summary>
        internal double[] ZoomFactorTable
        {
            get
            {
                if (_zoomFactorTable == null)
                    UpdateZoomFactorTable();

                return _zoomFactorTable;
            }
        }

        /// <summary>
        /// Raised only after a table has been built, not when it is reset to null.
        /// </summary>
        internal event EventHandler ZoomFactorTableUpdated;
        /// <summary>
        /// Rebuilds _zoomFactorTable from the stretch factor and the canvas size. Example with
        /// stretch 0.5 on an 800x600 canvas: maximum is min(300, 64) = 64 and minimum is 0.5 ×
        /// 2^(1/6) ≈ 0.561. The table becomes 0.5, 0.63, 0.79, 1, then 1.26, 1.59, 2 and so on up
        /// to the maximum.
        /// </summary>
        private void UpdateZoomFactorTable()
        {
            bool updated = false;
            var canvas = OverlayCanvas;
            if(ImageSource != null && canvas != null)
            {
                // With a scroll owner the canvas computes its own stretch factor, so it is coerced
                // and copied only when it differs. Without one, the factor is computed for this
                // control's RenderSize.
                if (canvas.ScrollOwner != null)
                {
                    canvas.CoerceValue(DisplayCanvas.StretchZoomFactorProperty);
                    if (StretchZoomFactor != canvas.StretchZoomFactor)
                    {
                        try
                        {
                            _changeFromCanvas = true;
                            StretchZoomFactor = canvas.StretchZoomFactor;
                        }
                        finally
                        {
                            _changeFromCanvas = false;
                        }
                    }
                }
                else
                {
                    try
                    {
                        _changeFromCanvas = true;
                        StretchZoomFactor = canvas.CalculateStretchZoomFactor(RenderSize);
                    }
                    finally
                    {
                        _changeFromCanvas = false;
                    }
                }

                if (!double.IsNaN(StretchZoomFactor))
                {
                    Size actualSize = new Size(canvas.ActualWidth, canvas.ActualHeight);

                    var stretchZoom = StretchZoomFactor;
                    // Upper bound is half the smaller canvas side but never over 64; a canvas with
                    // zero size gives a bound of 0, so no entries above the stretch-derived ones
                    // are added.
                    double maxZoomFactor = Math.Min(Math.Min(actualSize.Width, actualSize.Height) / 2, 64);

                    // Minimum lies half a step, a factor of 2^(1/6) ≈ 1.12, above the stretch
                    // factor. Generated entries must exceed it, so none crowds the stretch entry
                    // inserted at the front.
                    double minZoomFactor = stretchZoom * Math.Sqrt(CubicRootOfTwo);

                    var values = new List<double>();
                    double sValue = 1;
                    // Walks down from 1 in cube-root-of-two steps, inserting at the front so the
                    // list stays ascending. For stretch 0.5 it inserts 1, 0.79 and 0.63, then
                    // stops at 0.5, which is not above 0.561.
                    while (sValue > minZoomFactor)
                    {
                        values.Insert(0, sValue);
                        sValue /= CubicRootOfTwo;
                    }
                    // The stretch factor always becomes the first and smallest entry.
                    values.Insert(0, StretchZoomFactor);

                    // Walks up from 2^(1/3). The check skips steps not above the minimum: with
                    // stretch 2 the minimum is about 2.245, so 1.26, 1.59 and 2 are skipped and
                    // 2.52 is the first added.
                    var zValue = CubicRootOfTwo;
                    while (zValue <= maxZoomFactor)
                    {
                        if(zValue > minZoomFactor)
                            values.Add(zValue);

                        zValue *= CubicRootOfTwo;
                    }

                    _zoomFactorTable = values.ToArray();
                    updated = true;
                }
                else
                    _zoomFactorTable = null;
            }
            else
                _zoomFactorTable = null;

            if (ZoomFactorTableUpdated != null && updated)
                ZoomFactorTableUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Picks the table entry for one zoom step in or out from the actual factor. Requires a
        /// built table; UpdateZoomFactorTable is called first if it is null.
        /// </summary>
        private double MatchZoomFactor(bool zoomIn)
        {
            if (_zoomFactorTable == null)
                UpdateZoomFactorTable();

            if (zoomIn)
            {
                // The 10% margin keeps a zoom-in from returning the current entry again. At actual
                // 1 the target is 1.1 and the first larger entry is 1.26; past the end the last
                // entry is returned.
                var zoomFactor = ActualZoomFactor * 1.1;

                for (int n = 0; n < _zoomFactorTable.Length; n++)
                {
                    var z = _zoomFactorTable[n];
                    if (z > zoomFactor)
                        return z;
                }

                return _zoomFactorTable[_zoomFactorTable.Length - 1];
            }
            else
            {
                // Mirror image: at actual 1 the target is 0.9, and the highest entry below it is
                // 0.79. When nothing is smaller, the first, stretch, entry is returned.
                var zoomFactor = ActualZoomFactor * 0.9;

                for (int n = _zoomFactorTable.Length - 1; n >= 0; n--)
                {
                    var z = _zoomFactorTable[n];
                    if (z < zoomFactor)
                        return z;
                }

                return _zoomFactorTable[0];
            }
        }
                
        /// <summary>
        /// All four handlers are registered with handledEventsToo set to true, so canvas events
        /// reach this control even if marked handled, and they copy canvas state into the read-only
        /// mirror properties.
        /// </summary>
        private void AddZoomHandlers()
        {
            AddHandler(DisplayCanvas.ActualZoomFactorChangedEvent, new EventHandler<DisplayZoomEventArgs>((source, e) =>
            {
                ActualZoomFactor = e.ZoomFactor;
                // A new actual factor changes which zoom commands can execute, so WPF is asked to
                // re-query CanExecute.
                CommandManager.InvalidateRequerySuggested();

                var overlayCanvas = e.OriginalSource as DisplayCanvas;
                if (overlayCanvas != null)
                {
                    try
                    {
                        _changeFromCanvas = true;

                        IsZoomActive = overlayCanvas.IsZoomActive;
                        IsAnimationInProgress = overlayCanvas.IsAnimationInProgress;
                    }
                    finally
                    {
                        _changeFromCanvas = false;
                    }
                }
            }), true);
            AddHandler(DisplayCanvas.ActualZoomCenterChangedEvent, new EventHandler<DisplayZoomEventArgs>((source, e) =>
            {
                // The actual center is copied without the guard flag, since ActualZoomCenter has
                // no changed callback.
                ActualZoomCenter = e.ZoomCenter;
            }), true);

            // ZoomCenter is assigned here before the guarded block, so OnZoomCenterChanged runs
            // with _changeFromCanvas still false for this assignment.
            AddHandler(DisplayCanvas.ZoomCenterChangedEvent, new EventHandler<DisplayZoomEventArgs>((source, e) =>
            {
                ZoomCenter = e.ZoomCenter;

                var overlayCanvas = e.OriginalSource as DisplayCanvas;
                if (overlayCanvas != null)
                {
                    try
                    {
                        _changeFromCanvas = true;
                        IsAnimationInProgress = overlayCanvas.IsAnimationInProgress;
                    }
                    finally
                    {
                        _changeFromCanvas = false;
                    }
                }
            }), true);
            // Reads ZoomFactor from the canvas itself, not from the event args, and copies stretch
            // mode and zoom state along with it under the guard.
            AddHandler(DisplayCanvas.ZoomFactorChangedEvent, new EventHandler<DisplayZoomEventArgs>((source, e) =>
            {
                var overlayCanvas = e.OriginalSource as DisplayCanvas;
                if (overlayCanvas != null)
                {
                    try
                    {
                        _changeFromCanvas = true;
                        ZoomFactor = overlayCanvas.ZoomFactor;
                        IsInStretchMode = overlayCanvas.IsInStretchMode;
                        IsZoomActive = overlayCanvas.IsZoomActive;
                    }
                    finally
                    {
                        _changeFromCanvas = false;
                    }
                }
            }), true);
        }

        /// <summary>
        /// Mouse handlers are attached to this control with handledEventsToo set to true for wheel,
        /// enter, leave, button and move events, so they still run when the canvas or an overlay
        /// handled the event. The capture handlers are registered without that option.
        /// </summary>
        private void AddMouseHandlers()
        {
            AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OverlayCanvas_MouseWheel), true);
            AddHandler(MouseEnterEvent, new MouseEventHandler(OverlayCanvas_MouseEnter), true);
            AddHandler(MouseLeaveEvent, new MouseEventHandler(OverlayCanvas_MouseLeave), true);
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OverlayCanvas_MouseLeftButtonDown), true);
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OverlayCanvas_MouseLeftButtonUp), true);
            AddHandler(MouseMoveEvent, new MouseEventHandler(OverlayCanvas_MouseMove), true);
            AddHandler(GotMouseCaptureEvent, new MouseEventHandler(OverlayCanvas_GotMouseCapture));
            AddHandler(LostMouseCaptureEvent, new MouseEventHandler(OverlayCanvas_LostMouseCapture));
        }

        /// <summary>
        /// The scroll-changed delegate is captured by the scroll-owner handler, so the same
        /// instance is removed from the old owner and added to the new one. Scroll bar sizes are
        /// re-coerced on each scroll change.
        /// </summary>
        private void AddImageViewportHandlers()
        {
            var scrollChanged = new ScrollChangedEventHandler((sender, e) =>
            {
                CoerceValue(HorizontalScrollBarHeightProperty);
                CoerceValue(VerticalScrollBarWidthProperty);
            });
            _overlayCanvasScrollOwnerChangedHandler = (source, e) =>
            {
                if (e.OldValue != null)
                    e.OldValue.RemoveHandler(ScrollViewer.ScrollChangedEvent, scrollChanged);
                if (e.NewValue != null)
                    e.NewValue.AddHandler(ScrollViewer.ScrollChangedEvent, scrollChanged, true);
            };
        }

        /// <summary>
        /// The zoom adorner is placed before the base arrange, using the bounds this control
        /// receives.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            PositionZoomAdorner(arrangeBounds);

            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// Measuring the zoom adorner with infinite space gives its natural DesiredSize, which
        /// PositionZoomAdorner needs during arrange.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _zoomAdorner.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Shows the zoom adorner in the bottom-right corner 30 units from both edges when it fits
        /// with that margin on each side. Example: bounds 400x300 and desired 120x80 give X = 250
        /// and Y = 190. A desired width of 350 exceeds 400 − 60 = 340, so it is hidden.
        /// </summary>
        private void PositionZoomAdorner(Size arrangeBounds)
        {
            if (IsZoomAdornerVisible && OverlayCanvas != null && ImageSource != null)
            {
                var bounds = new Rect(arrangeBounds);
                var desired = _zoomAdorner.DesiredSize;

                const double MARGIN = 30;

                if (bounds.Width - 2 * MARGIN > desired.Width && bounds.Height - 2 * MARGIN > desired.Height)
                {
                    _zoomAdorner.X = bounds.Right - desired.Width - MARGIN;
                    _zoomAdorner.Y = bounds.Bottom - desired.Height - MARGIN;
                    _zoomAdorner.Visibility = System.Windows.Visibility.Visible;
                }
                else
                    _zoomAdorner.Visibility = System.Windows.Visibility.Hidden;
            }
            else
                _zoomAdorner.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The mouse-over and zoom adorners start hidden. None of these adorners is in an adorner
        /// layer yet: mouse enter adds the info adorners and Loaded adds the zoom and measure
        /// adorners.
        /// </summary>
        private void InitAdorners()
        {
            _mouseOverInfoAdorner = new MouseOverInfoAdorner(this)
            {
                Visibility = System.Windows.Visibility.Hidden
            };

            _imageInfoAdorner = new ImageInfoAdorner(this);

            _zoomAdorner = new ZoomAdorner(this)
            {
                Visibility = Visibility.Hidden
            };

            MeasureLineAdorner = new MeasureLineAdorner(this);
        }

        #endregion

        #region IDisplay implementation

        public static readonly DependencyProperty ActualZoomCenterProperty;

        private static readonly DependencyPropertyKey ActualZoomCenterKey;

        [TypeConverter(typeof(System.Windows.PointConverter))]
        public Point ActualZoomCenter
        {
            get { return (Point)GetValue(ActualZoomCenterProperty); }
            private set { SetValue(ActualZoomCenterKey, value); }
        }

        public static readonly DependencyProperty ActualZoomFactorProperty;

        private static readonly DependencyPropertyKey ActualZoomFactorKey;
        
        [TypeConverter(typeof(System.Windows.LengthConverter))]
        public double ActualZoomFactor
        {
            get { return (double)GetValue(ActualZoomFactorProperty); }
            private set { SetValue(ActualZoomFactorKey, value); }
        }

        public static readonly DependencyProperty ImageProperty;
        
        /// <summary>
        /// Pushes the new Image to the canvas and copies back the BitmapSource the canvas produced.
        /// If the canvas throws, Image is reset to the old value, which runs this callback again
        /// for the old image, and the exception is rethrown.
        /// </summary>
        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;

            if (display.OverlayCanvas != null && e.NewValue != e.OldValue)
            {
                try
                {
                    display.OverlayCanvas.Image = e.NewValue as Image;
                    // Setting ImageSource here reaches OnImageSourceChanged, which does nothing
                    // because Image is non-null, so the canvas value is not overwritten.
                    display.ImageSource = display.OverlayCanvas.ImageSource;
                }
                catch
                {
                    display.Image = e.OldValue as Image;
                    throw;
                }
            }
        }

        public Image Image
        {
            get { return (Image)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public static readonly DependencyProperty ImageObserverProperty;

        private static readonly DependencyPropertyKey ImageObserverKey;

        public IObserver<Image> ImageObserver
        {
            get { return (IObserver<Image>)GetValue(ImageObserverProperty); }
            private set { SetValue(ImageObserverKey, value); }
        }

        public static System.Windows.DependencyProperty IsAnimatedProperty;

        private static void OnIsAnimatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null)
                display.OverlayCanvas.IsAnimated = (bool)e.NewValue;
        }

        [TypeConverter(typeof(System.ComponentModel.BooleanConverter))]
        public bool IsAnimated
        {
            get { return (bool)GetValue(IsAnimatedProperty); }
            set { SetValue(IsAnimatedProperty, value); }
        }

        public static readonly DependencyProperty IsAnimationInProgressProperty;

        private static readonly DependencyPropertyKey IsAnimationInProgressKey;

        public bool IsAnimationInProgress
        {
            get { return (bool)GetValue(IsAnimationInProgressProperty); }
            private set { SetValue(IsAnimationInProgressKey, value); }
        }

        public static readonly DependencyProperty IsInStretchModeProperty;

        private static readonly DependencyPropertyKey IsInStretchModeKey;

        [TypeConverter(typeof(System.ComponentModel.BooleanConverter))]
        public bool IsInStretchMode
        {
            get { return (bool)GetValue(IsInStretchModeProperty); }
            private set { SetValue(IsInStretchModeKey, value); }
        }

        public static System.Windows.DependencyProperty IsMouseOverInfoEnabledProperty;

        [TypeConverter(typeof(System.ComponentModel.BooleanConverter))]
        public bool IsMouseOverInfoEnabled
        {
            get { return (bool)GetValue(IsMouseOverInfoEnabledProperty); }
            set { SetValue(IsMouseOverInfoEnabledProperty, value); }
        }

        /// <summary>
        /// Coercion combines the requested value with the panning state; while PanningActive is
        /// true the effective value is false whatever was set. PanningActive re-coerces when it
        /// changes.
        /// </summary>
        private static object CoerceIsMouseOverInfoEnabled(DependencyObject d, object value)
        {
            var display = d as Display;
            if (display == null)
                return value;

            return !display.PanningActive && (bool)value;
        }

        /// <summary>
        /// Shares the visibility logic with MouseOverInfoTypes changes.
        /// </summary>
        private static void OnIsMouseOverInfoEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnMouseOverInfoVisibilityChanged(d, e);
        }

        public static readonly DependencyProperty IsZoomActiveProperty;

        private static readonly DependencyPropertyKey IsZoomActiveKey;

        [TypeConverter(typeof(System.ComponentModel.BooleanConverter))]
        public bool IsZoomActive
        {
            get { return (bool)GetValue(IsZoomActiveProperty); }
            private set { SetValue(IsZoomActiveKey, value); }
        }

        public static readonly DependencyProperty IsZoomAdornerVisibleProperty;

        public bool IsZoomAdornerVisible
        {
            get { return (bool)GetValue(IsZoomAdornerVisibleProperty); }
            set { SetValue(IsZoomAdornerVisibleProperty, value); }
        }

        public static readonly DependencyProperty MeasureLineAdornerProperty;

        private static readonly DependencyPropertyKey MeasureLineAdornerKey;

        public MeasureLineAdorner MeasureLineAdorner
        {
            get { return (MeasureLineAdorner)GetValue(MeasureLineAdornerProperty); }
            private set { SetValue(MeasureLineAdornerKey, value); }
        }

        public static readonly DependencyProperty MouseOverImageInfoAnchorBottomProperty;

        public double MouseOverImageInfoAnchorBottom
        {
            get { return (double)GetValue(MouseOverImageInfoAnchorBottomProperty); }
            set { SetValue(MouseOverImageInfoAnchorBottomProperty, value); }
        }

        /// <summary>
        /// Writes straight to the adorner created in the constructor; the default of 20 is never
        /// passed through here.
        /// </summary>
        private static void OnMouseOverImageInfoAnchorBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null)
                display._imageInfoAdorner.AnchorBottom = (double)e.NewValue;
        }

        public static readonly DependencyProperty MouseOverImageInfoAnchorRightProperty;

        public double MouseOverImageInfoAnchorRight
        {
            get { return (double)GetValue(MouseOverImageInfoAnchorRightProperty); }
            set { SetValue(MouseOverImageInfoAnchorRightProperty, value); }
        }

        private static void OnMouseOverImageInfoAnchorRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null)
                display._imageInfoAdorner.AnchorRight = (double)e.NewValue;
        }

        public static readonly DependencyProperty MouseOverInfoTypesProperty;

        public MouseOverInformation MouseOverInfoTypes
        {
            get { return (MouseOverInformation)GetValue(MouseOverInfoTypesProperty); }
            set { SetValue(MouseOverInfoTypesProperty, value); }
        }

        /// <summary>
        /// Decides visibility for both info adorners from the enabled flag and the type flags. For
        /// the property being changed the new value comes from the event args, the other from the
        /// current property. Each flag test succeeds when any bit of that flag is set.
        /// </summary>
        private static void OnMouseOverInfoVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null)
            {
                bool isEnabled = e.Property == IsMouseOverInfoEnabledProperty ? (bool)e.NewValue : display.IsMouseOverInfoEnabled;
                var infoTypes = e.Property == MouseOverInfoTypesProperty ? (MouseOverInformation)e.NewValue : display.MouseOverInfoTypes;

                if (isEnabled && (infoTypes & MouseOverInformation.MouseCursor) > 0)
                    display._mouseOverInfoAdorner.AdornerVisibility = Visibility.Visible;
                else
                    display._mouseOverInfoAdorner.AdornerVisibility = Visibility.Hidden;

                if (isEnabled && (infoTypes & MouseOverInformation.ImageDimension) > 0)
                    display._imageInfoAdorner.AdornerVisibility = Visibility.Visible;
                else
                    display._imageInfoAdorner.AdornerVisibility = Visibility.Hidden;
            }
        }

        public static readonly DependencyProperty OverlayCanvasProperty;

        internal static readonly DependencyPropertyKey OverlayCanvasKey;

        /// <summary>
        /// Detaches everything wired to the old canvas, then wires the new one. Display settings
        /// are pushed down and canvas state is copied back. Both directions run with
        /// _changeFromCanvas set, and it is cleared in finally even on failure.
        /// </summary>
        private static void OnOverlayCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                var display = d as Display;
                try
                {
                    var oldCanvas = e.OldValue as DisplayCanvas;
                    if (oldCanvas != null)
                    {
                        // The notifiers are assumed to exist whenever an old canvas exists,
                        // because they were created when that canvas was attached.
                        display._canvasImageViewportHeightNotifier.Dispose();
                        display._canvasImageViewportHorizontalOffsetNotifier.Dispose();
                        display._canvasImageViewportVerticalOffsetNotifier.Dispose();
                        display._canvasImageViewportWidthNotifier.Dispose();

                        oldCanvas.RemoveHandler(SizeChangedEvent, display._overlayCanvasSizeChangedHandler);
                        oldCanvas.ScrollOwnerChanged -= display._overlayCanvasScrollOwnerChangedHandler;
                    }

                    var newCanvas = e.NewValue as DisplayCanvas;
                    // The volatile mirror is updated before wiring, so async callers see the new
                    // canvas, or null, right away.
                    display._overlayCanvas = newCanvas;
                    if (newCanvas != null)
                    {
                        display._changeFromCanvas = true;

                        display._canvasImageViewportHeightNotifier = new PropertyChangeNotifier(newCanvas, DisplayCanvas.ImageViewportHeightProperty);
                        display._canvasImageViewportHeightNotifier.ValueChanged += display.CanvasImageViewportVerticalChanged;
                        display._canvasImageViewportVerticalOffsetNotifier = new PropertyChangeNotifier(newCanvas, DisplayCanvas.ImageViewportVerticalOffsetProperty);
                        display._canvasImageViewportVerticalOffsetNotifier.ValueChanged += display.CanvasImageViewportVerticalChanged;
                        display._canvasImageViewportHorizontalOffsetNotifier = new PropertyChangeNotifier(newCanvas, DisplayCanvas.ImageViewportHorizontalOffsetProperty);
                        display._canvasImageViewportHorizontalOffsetNotifier.ValueChanged += display.CanvasImageViewportHorizontalChanged;
                        display._canvasImageViewportWidthNotifier = new PropertyChangeNotifier(newCanvas, DisplayCanvas.ImageViewportWidthProperty);
                        display._canvasImageViewportWidthNotifier.ValueChanged += display.CanvasImageViewportHorizontalChanged;

                        newCanvas.AddHandler(SizeChangedEvent, display._overlayCanvasSizeChangedHandler, true);
                        newCanvas.ScrollOwnerChanged += display._overlayCanvasScrollOwnerChangedHandler;

                        // Display-side settings win over anything the new canvas had: raster,
                        // redraw, frame time and animation flags are copied down.
                        newCanvas.PixelRasterVisible = display.PixelRasterVisible;
                        newCanvas.PixelRasterMinExtent = display.PixelRasterMinExtent;
                        newCanvas.RedrawOnImageDataUpdated = display.RedrawOnImageDataUpdated;
                        newCanvas.FrameTimeMin = display.FrameTimeMin;
                        newCanvas.IsAnimated = display.IsAnimated;

                        // Image takes precedence over ImageSource. With an Image, the canvas
                        // converts it and the resulting source is copied back; otherwise the bare
                        // ImageSource is handed down.
                        if (display.Image != null)
                        {
                            newCanvas.Image = display.Image;
                            display.ImageSource = newCanvas.ImageSource;
                        }
                        else
                            newCanvas.ImageSource = display.ImageSource;

                        // Copies the canvas's current zoom state into the mirrored properties. The
                        // guard flag keeps the ZoomCenter and ZoomFactor callbacks from clearing
                        // canvas local values.
                        display.ActualZoomFactor = newCanvas.ActualZoomFactor;
                        display.ImageObserver = newCanvas.ImageObserver;
                        display.IsInStretchMode = newCanvas.IsInStretchMode;
                        display.IsZoomActive = newCanvas.IsZoomActive;
                        display.ZoomCenter = newCanvas.ZoomCenter;
                        display.ZoomFactor = newCanvas.ZoomFactor;
                        display.StretchZoomFactor = newCanvas.StretchZoomFactor;

                        // The viewport mirrors read from the new canvas only when coerced, so they
                        // are refreshed explicitly here.
                        display.CoerceValue(ImageViewportHeightProperty);
                        display.CoerceValue(ImageViewportHorizontalOffsetProperty);
                        display.CoerceValue(ImageViewportVerticalOffsetProperty);
                        display.CoerceValue(ImageViewportWidthProperty);
                    }
                }
                finally
                {
                    display._changeFromCanvas = false;
                }
            }
        }

        /// <summary>
        /// The private setter goes through OverlayCanvasKey, so only OnApplyTemplate in this class
        /// changes it.
        /// </summary>
        public DisplayCanvas OverlayCanvas
        {
            get { return (DisplayCanvas)GetValue(OverlayCanvasProperty); }
            private set { SetValue(OverlayCanvasKey, value); }
        }

        public static readonly DependencyProperty PixelRasterMinExtentProperty;

        public double PixelRasterMinExtent
        {
            get { return (double)GetValue(PixelRasterMinExtentProperty); }
            set { SetValue(PixelRasterMinExtentProperty, value); }
        }

        private static void OnPixelRasterMinExtentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null)
                display.OverlayCanvas.PixelRasterMinExtent = (double)e.NewValue;
        }

        public static readonly DependencyProperty PixelRasterVisibleProperty;

        public bool PixelRasterVisible
        {
            get { return (bool)GetValue(PixelRasterVisibleProperty); }
            set { SetValue(PixelRasterVisibleProperty, value); }
        }

        private static void OnPixelRasterVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null)
                display.OverlayCanvas.PixelRasterVisible = (bool)e.NewValue;
        }

        public static readonly DependencyProperty RedrawOnImageDataUpdatedProperty;

        public bool RedrawOnImageDataUpdated
        {
            get { return (bool)GetValue(RedrawOnImageDataUpdatedProperty); }
            set { SetValue(RedrawOnImageDataUpdatedProperty, value); }
        }

        private static void OnRedrawOnImageDataUpdatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null)
                display.OverlayCanvas.RedrawOnImageDataUpdated = (bool)e.NewValue;
        }

        public static readonly DependencyProperty StretchZoomFactorProperty;

        private static readonly DependencyPropertyKey StretchZoomFactorKey;

        [TypeConverter(typeof(System.Windows.LengthConverter))]
        public double StretchZoomFactor
        {
            get { return (double)GetValue(StretchZoomFactorProperty); }
            private set { SetValue(StretchZoomFactorKey, value); }
        }

        public static readonly DependencyProperty VerticalScrollBarWidthProperty;

        private static readonly DependencyPropertyKey VerticalScrollBarWidthKey;

        public double VerticalScrollBarWidth
        {
            get { return (double)GetValue(VerticalScrollBarWidthProperty); }
        }

        /// <summary>
        /// Returns 0 when there is no canvas, no scroll owner, or no PART_VerticalScrollBar in the
        /// scroll owner's template; otherwise the scroll bar's ActualWidth. A collapsed scroll bar
        /// therefore reports 0 as well.
        /// </summary>
        private static object CoerceVerticalScrollBarWidth(DependencyObject d, object value)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null && display.OverlayCanvas.ScrollOwner != null)
            {
                var canvasScrollOwner = display.OverlayCanvas.ScrollOwner;
                var scrollBar = canvasScrollOwner.Template.FindName("PART_VerticalScrollBar", canvasScrollOwner) as ScrollBar;
                if (scrollBar != null)
                    return scrollBar.ActualWidth;
            }

            return 0.0;
        }

        public static readonly DependencyProperty ZoomCenterProperty;

        /// <summary>
        /// A change not driven by the canvas removes any local ZoomCenter value on the canvas, so
        /// that local value no longer takes precedence there. Changes copied from the canvas are
        /// skipped through _changeFromCanvas.
        /// </summary>
        private static void OnZoomCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null && !display._changeFromCanvas && display.OverlayCanvas.ReadLocalValue(DisplayCanvas.ZoomCenterProperty) != DependencyProperty.UnsetValue)
                display.OverlayCanvas.ClearValue(DisplayCanvas.ZoomCenterProperty);
        }

        [TypeConverter(typeof(System.Windows.PointConverter))]
        public Point ZoomCenter
        {
            get { return (Point)GetValue(ZoomCenterProperty); }
            set { SetValue(ZoomCenterProperty, value); }
        }

        public static readonly DependencyProperty ZoomFactorProperty;

        /// <summary>
        /// Same rule as OnZoomCenterChanged, for the canvas's local ZoomFactor value.
        /// </summary>
        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null && !display._changeFromCanvas && display.OverlayCanvas.ReadLocalValue(DisplayCanvas.ZoomFactorProperty) != DependencyProperty.UnsetValue)
                display.OverlayCanvas.ClearValue(DisplayCanvas.ZoomFactorProperty);
        }

        [TypeConverter(typeof(System.Windows.LengthConverter))]
        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        #endregion

        #region Forward DisplayCanvas dependency properties

        public static readonly DependencyProperty FrameTimeMinProperty;

        /// <summary>
        /// Forwarded only while a canvas is attached; a later canvas receives the value in
        /// OnOverlayCanvasChanged.
        /// </summary>
        private static void OnFrameTimeMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null)
                display.OverlayCanvas.FrameTimeMin = (Duration)e.NewValue;
        }

        public Duration FrameTimeMin
        {
            get { return (Duration)GetValue(FrameTimeMinProperty); }
            set { SetValue(FrameTimeMinProperty, value); }
        }

        public static readonly DependencyProperty HighBitScaleModeProperty;

        [TypeConverter(typeof(System.ComponentModel.EnumConverter))]
        public HighBitScaleMode HighBitScaleMode
        {
            get { return (HighBitScaleMode)GetValue(HighBitScaleModeProperty); }
            set { SetValue(HighBitScaleModeProperty, value); }
        }

        public static readonly DependencyProperty HorizontalScrollBarHeightProperty;

        private static readonly DependencyPropertyKey HorizontalScrollBarHeightKey;

        public double HorizontalScrollBarHeight
        {
            get { return (double)GetValue(HorizontalScrollBarHeightProperty); }
        }

        private static object CoerceHorizontalScrollBarHeight(DependencyObject d, object value)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null && display.OverlayCanvas.ScrollOwner != null)
            {
                var canvasScrollOwner = display.OverlayCanvas.ScrollOwner;
                var scrollBar = canvasScrollOwner.Template.FindName("PART_HorizontalScrollBar", canvasScrollOwner) as ScrollBar;
                if (scrollBar != null)
                    return scrollBar.ActualHeight;
            }

            return 0.0;
        }

        public static readonly DependencyProperty ImageSourceProperty;

        /// <summary>
        /// ImageSource reaches the canvas only while Image is null, since an Image already
        /// determines the canvas's source.
        /// </summary>
        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var display = d as Display;

            if (display.Image == null && display.OverlayCanvas != null && e.NewValue != e.OldValue)
            {
                display.OverlayCanvas.ImageSource = e.NewValue as BitmapSource;
            }
        }

        [TypeConverter(typeof(System.Windows.Media.ImageSourceConverter))]
        public BitmapSource ImageSource
        {
            get { return (BitmapSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
                
        public static readonly DependencyProperty ImageViewportHeightProperty;

        private static readonly DependencyPropertyKey ImageViewportHeightKey;

        public double ImageViewportHeight
        {
            get { return (double)GetValue(ImageViewportHeightProperty); }
        }

        /// <summary>
        /// Mirrors the canvas value directly; NaN when no canvas is attached.
        /// </summary>
        private static object CoerceImageViewportHeight(DependencyObject d, object value)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null)
                return display.OverlayCanvas.ImageViewportHeight;

            return double.NaN;
        }

        public static readonly DependencyProperty ImageViewportHorizontalOffsetProperty;

        private static readonly DependencyPropertyKey ImageViewportHorizontalOffsetKey;

        public double ImageViewportHorizontalOffset
        {
            get { return (double)GetValue(ImageViewportHorizontalOffsetProperty); }
        }

        /// <summary>
        /// Centers the image viewport inside this control. Example: ActualWidth 800 and viewport
        /// width 600 give an offset of 100. NaN without a scroll owner or when the viewport width
        /// is not positive.
        /// </summary>
        private static object CoerceImageViewportHorizontalOffset(DependencyObject d, object value)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null && display.OverlayCanvas.ScrollOwner != null)
            {
                var imageViewportWidth = display.OverlayCanvas.ImageViewportWidth;
                if (imageViewportWidth > 0.0)
                    return (display.ActualWidth - imageViewportWidth) / 2.0;
            }

            return double.NaN;
        }

        public static readonly DependencyProperty ImageViewportVerticalOffsetProperty;

        private static readonly DependencyPropertyKey ImageViewportVerticalOffsetKey;

        public double ImageViewportVerticalOffset
        {
            get { return (double)GetValue(ImageViewportVerticalOffsetProperty); }
        }

        /// <summary>
        /// Vertical counterpart: (ActualHeight − viewport height) / 2, NaN under the same
        /// conditions.
        /// </summary>
        private static object CoerceImageViewportVerticalOffset(DependencyObject d, object value)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null && display.OverlayCanvas.ScrollOwner != null)
            {
                var imageViewportHeight = display.OverlayCanvas.ImageViewportHeight;
                if (imageViewportHeight > 0.0)
                    return (display.ActualHeight - imageViewportHeight) / 2.0;
            }

            return double.NaN;
        }

        public static readonly DependencyProperty ImageViewportWidthProperty;

        private static readonly DependencyPropertyKey ImageViewportWidthKey;

        public double ImageViewportWidth
        {
            get { return (double)GetValue(ImageViewportWidthProperty); }
        }

        /// <summary>
        /// Mirrors the canvas width directly, without needing a scroll owner, unlike the offset
        /// coercions.
        /// </summary>
        private static object CoerceImageViewportWidth(DependencyObject d, object value)
        {
            var display = d as Display;
            if (display != null && display.OverlayCanvas != null)
                return display.OverlayCanvas.ImageViewportWidth;

            return double.NaN;
        }

        public static readonly RoutedEvent ZoomCenterChangedEvent;

        public static readonly RoutedEvent ZoomFactorChangedEvent;

        #endregion

        #region Forward DisplayCanvas routed events

        public static readonly RoutedEvent ActualZoomCenterChangedEvent;

        public static readonly RoutedEvent ActualZoomFactorChangedEvent;

        public static readonly RoutedEvent ImageDataUpdatedEvent;

        public static readonly RoutedEvent ImageSourceChangedEvent;

        #endregion

        /// <summary>
        /// Backing flag for Ctrl-drag panning. Changing it re-coerces IsMouseOverInfoEnabled, which
        /// hides the mouse-over adorners while panning.
        /// </summary>
        private bool PanningActive 
        {
            get
            {
                return _panActiveState;
            }
            set
            {
                if (_panActiveState != value)
                {
                    _panActiveState = value;
                    CoerceValue(IsMouseOverInfoEnabledProperty);
                }
            }
        }

        /// <summary>
        /// Same combination as used in OnMouseOverInfoVisibilityChanged, applied to a single
        /// adorner type.
        /// </summary>
        private bool IsMouseOverTypeVisible(MouseOverInformation adornerType)
        {
            return IsMouseOverInfoEnabled && (MouseOverInfoTypes & adornerType) > 0;
        }

        /// <summary>
        /// Panning begins only when this control itself took capture with Ctrl held, as
        /// MouseLeftButtonDown does. The local cursor value, not an inherited or styled one, is
        /// remembered so it can be restored exactly.
        /// </summary>
        private void OverlayCanvas_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource == this && (Keyboard.Modifiers & ModifierKeys.Control) > 0)
            {
                var cursor = ReadLocalValue(CursorProperty);
                if (cursor != DependencyProperty.UnsetValue)
                    _oldCursor = cursor as Cursor;
                else
                    _oldCursor = null;
                Cursor = Cursors.Hand;
                PanningActive = true;
            }
        }

        /// <summary>
        /// Ends panning for captures this control held: restores or clears the cursor and sends a
        /// final pan step. The step goes from the last position to NaNPoint, then the stored
        /// position is reset.
        /// </summary>
        private void OverlayCanvas_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                PanningActive = false;
                if (_oldCursor != null)
                {
                    Cursor = _oldCursor;
                    _oldCursor = null;
                }
                else
                    ClearValue(CursorProperty);

                if (OverlayCanvas != null)
                    OverlayCanvas.SetMousePan(_lastImageMousePos, DisplayCanvas.NaNPoint);

                _lastImageMousePos = DisplayCanvas.NaNPoint;
            }
        }

        /// <summary>
        /// The info adorners are added only when the pointer enters this control itself and an
        /// image is shown; any exception from adding them is ignored.
        /// </summary>
        private void OverlayCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource == this && ImageSource != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    try
                    {
                        adornerLayer.Add(_mouseOverInfoAdorner);
                        adornerLayer.Add(_imageInfoAdorner);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Hides the mouse-over adorner and removes both info adorners, so they only live in the
        /// layer while the pointer is inside.
        /// </summary>
        private void OverlayCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                _mouseOverInfoAdorner.Visibility = Visibility.Hidden;

                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(_mouseOverInfoAdorner);
                    adornerLayer.Remove(_imageInfoAdorner);
                }
            }
        }

        /// <summary>
        /// Three gestures: Ctrl starts panning by capturing the mouse; Shift sets the measure line
        /// start in image coordinates; otherwise the event is explicitly marked unhandled.
        /// </summary>
        private void OverlayCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var canvas = OverlayCanvas;

            if (canvas != null)
            {
                // Ctrl panning also requires a scroll owner and an image extent larger than the
                // control in at least one direction, since otherwise there is nothing to scroll.
                if (ImageSource != null && canvas.ScrollOwner != null && (Keyboard.Modifiers & ModifierKeys.Control) > 0)
                {
                    if (canvas.ExtentHeight > ActualHeight || canvas.ExtentWidth > ActualWidth)
                    {
                        var screenPos = e.GetPosition(canvas);
                        var imagePos = canvas.TranslatePointToImage(screenPos);
                        // Only clicks on an image pixel start panning: x must be in 0 to
                        // PixelWidth − 1 and y in 0 to PixelHeight − 1. CaptureMouse raises
                        // GotMouseCapture, which sets PanningActive.
                        if (imagePos.X >= 0 && imagePos.X < ImageSource.PixelWidth && imagePos.Y >= 0 && imagePos.Y < ImageSource.PixelHeight)
                        {
                            CaptureMouse();
                            e.Handled = true;
                        }
                    }
                }
                else if (ImageSource != null && (Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                {
                    MeasureLineAdorner.StartPoint = OverlayCanvas.TranslatePointToImage(e.GetPosition(OverlayCanvas));
                }
                else
                    e.Handled = false;
            }
        }

        private void OverlayCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture raises LostMouseCapture, which ends the pan, restores the cursor
            // and resets the stored position.
            if (PanningActive)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void OverlayCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            var canvas = OverlayCanvas;
            // Pans at most once per rendered canvas frame; moves arriving before the canvas
            // renders again are dropped, and the next frame's move pans from the last stored
            // position.
            if (canvas != null && PanningActive && canvas.LastRenderingTime != _moveLastRenderingTime)
            {
                var screenPos = e.GetPosition(canvas);
                var imagePos = canvas.TranslatePointToImage(screenPos);

                // The first step after capture passes NaNPoint as the previous position, because
                // _lastImageMousePos was reset when the last pan ended.
                if (_lastImageMousePos != imagePos)
                {
                    canvas.SetMousePan(_lastImageMousePos, imagePos);
                    _lastImageMousePos = imagePos;
                }
                _moveLastRenderingTime = canvas.LastRenderingTime;
            }
        }

        /// <summary>
        /// With Ctrl over the image the wheel zooms around the image point under the pointer to the
        /// next table entry. Without Ctrl it is passed to the canvas wheel methods; a Delta of
        /// exactly 0 goes to MouseWheelDown.
        /// </summary>
        private void OverlayCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var canvas = OverlayCanvas;
            if (canvas == null)
                return;

            if (ImageSource != null && (Keyboard.Modifiers & ModifierKeys.Control) > 0)
            {
                var screenPos = e.GetPosition(canvas);
                var imagePos = canvas.TranslatePointToImage(screenPos);

                if (imagePos.X >= 0 && imagePos.X < ImageSource.PixelWidth && imagePos.Y >= 0 && imagePos.Y < ImageSource.PixelHeight)
                {
                    var matchedZoomFactor = MatchZoomFactor(e.Delta > 0);
                    // Skips zooming when this control's ZoomFactor is 0 and the match is the
                    // stretch entry, or when the match equals the actual factor within
                    // EpsilonEqual.
                    if (!(ZoomFactor == 0 && matchedZoomFactor == _zoomFactorTable[0]) && !DisplayCanvas.EpsilonEqual(matchedZoomFactor, ActualZoomFactor))
                    {
                        canvas.SetMouseZoom(imagePos, matchedZoomFactor);
                    }

                    // A Ctrl wheel over the image is marked handled even when no zoom happens,
                    // while one outside the image is left untouched.
                    e.Handled = true;
                }
            }
            else
            {
                if (e.Delta > 0)
                    canvas.MouseWheelUp();
                else
                    canvas.MouseWheelDown();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Only Add actions are handled: new OverlayBase items get the current canvas, which may
        /// still be null before the template is applied; Display_Loaded assigns it again to every
        /// item.
        /// </summary>
        private void Display_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach(var item in e.NewItems)
                {
                    if (item is OverlayBase)
                        (item as OverlayBase).ParentDisplayCanvas = OverlayCanvas;
                }
            }
        }

        /// <summary>
        /// Rewires the canvas on each load of this control. Existing subscriptions are removed
        /// first, because OnOverlayCanvasChanged is replayed with a null old value and would
        /// otherwise subscribe a second time.
        /// </summary>
        private void Display_Loaded(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                var wiredCanvas = OverlayCanvas;
                if (wiredCanvas != null && _canvasImageViewportHeightNotifier != null)
                {
                    _canvasImageViewportHeightNotifier.Dispose();
                    _canvasImageViewportHorizontalOffsetNotifier.Dispose();
                    _canvasImageViewportVerticalOffsetNotifier.Dispose();
                    _canvasImageViewportWidthNotifier.Dispose();
                    wiredCanvas.RemoveHandler(SizeChangedEvent, _overlayCanvasSizeChangedHandler);
                    wiredCanvas.ScrollOwnerChanged -= _overlayCanvasScrollOwnerChangedHandler;
                }
                OnOverlayCanvasChanged(this, new DependencyPropertyChangedEventArgs(OverlayCanvasProperty, null, OverlayCanvas));

                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    try
                    {
                        // Exceptions while adding the adorners are ignored. The zoom table is
                        // still rebuilt afterwards, now that sizes are known.
                        adornerLayer.Add(_zoomAdorner);
                        adornerLayer.Add(MeasureLineAdorner);

                        PositionZoomAdorner(this.RenderSize);
                    }
                    catch(Exception)
                    {
                    }

                    UpdateZoomFactorTable();
                }
            }

            // This loop runs for every Loaded event the handler receives, whatever its
            // OriginalSource, and gives each OverlayBase item the current canvas.
            foreach(var item in Items)
            {
                if (item is OverlayBase)
                    (item as OverlayBase).ParentDisplayCanvas = OverlayCanvas;
            }
        }

        /// <summary>
        /// Removes the adorners added in Display_Loaded; the info adorners are only present while
        /// the pointer is inside and leave on MouseLeave.
        /// </summary>
        private void Display_Unloaded(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(MeasureLineAdorner);
                    adornerLayer.Remove(_zoomAdorner);
                }
            }
        }
    }
}
