/*
 * Extends the labeled rectangle with an anchor point that is given relative to the overlay
 * (AnchorX, AnchorY). It also exposes the anchor as read-only absolute coordinates equal to the
 * anchor plus OverlayX or OverlayY. The absolute values are recomputed by coercion whenever the
 * anchor or the overlay position changes, which is why the inherited position properties get new
 * metadata here. A CrosshairOverlay taken from the template gets a restricted fringe through
 * LimitedOverlayAOI. That fringe is refreshed when Right or Bottom changes, when the image source
 * changes, on Loaded and when a new template part is found.
 */
using System;
using System.Windows;
using Evtetix.Cvb.Wpf.Behaviors;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
    /// <summary>
    /// Represents an image overlay that shows a labeled rectangle and can be used to display matching model results.
    /// </summary>
    [TemplatePart(Name = PART_Crosshair, Type = typeof(ModelRectOverlay))]
    public class ModelRectOverlay : LabeledRectOverlay
    {
        /// <summary>
        /// Name of the template part that must be a CrosshairOverlay for the fringe handling to
        /// take effect.
        /// </summary>
        public const string PART_Crosshair = "PART_Crosshair";

        /// <summary>
        /// Null until the template supplies a CrosshairOverlay; while it is null, every fringe
        /// update does nothing.
        /// </summary>
        private CrosshairOverlay _crosshair;

        #region AbsoluteAnchorX
        /// <summary>
        /// This value is never set directly; it changes only when CoerceValue runs
        /// CoerceAbsoluteAnchorX, and it defaults to NaN.
        /// </summary>
        private static readonly DependencyPropertyKey AbsoluteAnchorXKey =
                DependencyProperty.RegisterReadOnly(nameof(AbsoluteAnchorX),
                    typeof(double), typeof(ModelRectOverlay),
                    new FrameworkPropertyMetadata(Double.NaN, null, CoerceAbsoluteAnchorX));
        public static readonly DependencyProperty AbsoluteAnchorXProperty = AbsoluteAnchorXKey.DependencyProperty;

        public double AbsoluteAnchorX
        {
            get { return (double)GetValue(AbsoluteAnchorXProperty); }
        }

        private static object CoerceAbsoluteAnchorX(DependencyObject d, object value)
        {
            // Example: AnchorX 10 with OverlayX 100 gives 110; a NaN in either term gives NaN. A
            // non-ModelRectOverlay owner just has the incoming value coerced.
            return d is ModelRectOverlay mro ? CoerceCoordinate(mro, mro.AnchorX + mro.OverlayX) :
                CoerceCoordinate(d, value);
        }
        #endregion // AbsoluteAnchorX

        #region AbsoluteAnchorY
        private static readonly DependencyPropertyKey AbsoluteAnchorYKey =
                DependencyProperty.RegisterReadOnly(nameof(AbsoluteAnchorY),
                    typeof(double), typeof(ModelRectOverlay),
                    new FrameworkPropertyMetadata(Double.NaN, null, CoerceAbsoluteAnchorY));
        public static readonly DependencyProperty AbsoluteAnchorYProperty = AbsoluteAnchorYKey.DependencyProperty;

        public double AbsoluteAnchorY
        {
            get { return (double)GetValue(AbsoluteAnchorYProperty); }
        }

        private static object CoerceAbsoluteAnchorY(DependencyObject d, object value)
        {
            return d is ModelRectOverlay mro ? CoerceCoordinate(mro, mro.AnchorY + mro.OverlayY) :
                CoerceCoordinate(d, value);
        }
        #endregion // AbsoluteAnchorY

        #region AnchorMovable
        /// <summary>
        /// A plain flag with no callback; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty AnchorMovableProperty =
                DependencyProperty.Register(nameof(AnchorMovable), typeof(bool), typeof(ModelRectOverlay),
                        new PropertyMetadata(false));

        public bool AnchorMovable
        {
            get { return (bool)GetValue(AnchorMovableProperty); }
            set { SetValue(AnchorMovableProperty, value); }
        }
        #endregion // AnchorMovable

        #region AnchorX
        /// <summary>
        /// NaN, the default, means no anchor is set and skips the range check in OnAnchorXChanged.
        /// </summary>
        public static readonly DependencyProperty AnchorXProperty =
                DependencyProperty.Register(nameof(AnchorX), typeof(double), typeof(ModelRectOverlay),
                        new FrameworkPropertyMetadata(Double.NaN, OnAnchorXChanged, CoerceCoordinate));

        public double AnchorX
        {
            get { return (double)GetValue(AnchorXProperty); }
            set { SetValue(AnchorXProperty, value); }
        }

        private static void OnAnchorXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mro = d as ModelRectOverlay;
            if (mro == null)
                return;

            // The anchor must lie in [0, OverlayWidth): with OverlayWidth 50, 49.9 is accepted and
            // 50 throws.
            var anchorX = (double)e.NewValue;
            if (!Double.IsNaN(anchorX) &&
                    (anchorX < 0 || anchorX >= mro.OverlayWidth))
                throw new ArgumentOutOfRangeException(nameof(AnchorX));

            // MinOverlayWidth follows the anchor offset, including NaN when the anchor is cleared.
            mro.MinOverlayWidth = anchorX;

            // The absolute X depends on AnchorX, so it is recomputed here.
            d.CoerceValue(AbsoluteAnchorXProperty);
        }
        #endregion // AnchorX

        #region AnchorY
        public static readonly DependencyProperty AnchorYProperty =
                DependencyProperty.Register(nameof(AnchorY), typeof(double), typeof(ModelRectOverlay),
                        new FrameworkPropertyMetadata(Double.NaN, OnAnchorYChanged, CoerceCoordinate));

        public double AnchorY
        {
            get { return (double)GetValue(AnchorYProperty); }
            set { SetValue(AnchorYProperty, value); }
        }

        private static void OnAnchorYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mro = d as ModelRectOverlay;
            if (mro == null)
                return;

            var anchorY = (double)e.NewValue;
            if (!Double.IsNaN(anchorY) &&
                    (anchorY < 0 || anchorY >= mro.OverlayHeight))
                throw new ArgumentOutOfRangeException(nameof(AnchorY));

            mro.MinOverlayHeight = anchorY;

            d.CoerceValue(AbsoluteAnchorYProperty);
        }
        #endregion // AnchorY

        /// <summary>
        /// Moving the overlay horizontally shifts the absolute anchor X.
        /// </summary>
        private static void OnOverlayXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(AbsoluteAnchorXProperty);
        }

        private static void OnOverlayYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(AbsoluteAnchorYProperty);
        }

        /// <summary>
        /// Right takes part in the fringe check, so a change refreshes the crosshair restriction.
        /// </summary>
        private static void OnOverlayRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ModelRectOverlay)?.UpdateRestrictedCrosshairFringe();
        }

        private static void OnOverlayBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ModelRectOverlay)?.UpdateRestrictedCrosshairFringe();
        }

        static ModelRectOverlay()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModelRectOverlay),
                    new FrameworkPropertyMetadata(typeof(ModelRectOverlay)));

            // These overrides keep NaN and CoerceCoordinate and add this class's change callbacks;
            // WPF merges property-changed callbacks with those of the base metadata.
            OverlayXProperty.OverrideMetadata(typeof(ModelRectOverlay),
                    new FrameworkPropertyMetadata(Double.NaN, OnOverlayXChanged, CoerceCoordinate));
            OverlayYProperty.OverrideMetadata(typeof(ModelRectOverlay),
                    new FrameworkPropertyMetadata(Double.NaN, OnOverlayYChanged, CoerceCoordinate));
            RightProperty.OverrideMetadata(typeof(ModelRectOverlay),
                    new FrameworkPropertyMetadata(Double.NaN, OnOverlayRightChanged, CoerceCoordinate));
            BottomProperty.OverrideMetadata(typeof(ModelRectOverlay),
                    new FrameworkPropertyMetadata(Double.NaN, OnOverlayBottomChanged, CoerceCoordinate));
        }

        public ModelRectOverlay()
        {
            // The fringe depends on the parent canvas's ImageSource, so an image change refreshes
            // it.
            ImageSourceChanged += (s, e) => UpdateRestrictedCrosshairFringe();
            // With handledEventsToo set to true, the refresh also runs when another handler has
            // already marked Loaded as handled.
            AddHandler(LoadedEvent, (RoutedEventHandler)((sender, e) => UpdateRestrictedCrosshairFringe()), true);
        }

        private void UpdateRestrictedCrosshairFringe()
        {
            if (_crosshair != null)
            {
                var right = Right;
                var bottom = Bottom;
                // If Right, Bottom, the parent canvas or its image is missing, the fringe is reset
                // to zero thickness instead of being derived from this overlay.
                if (Double.IsNaN(right) || Double.IsNaN(bottom) || ParentDisplayCanvas == null ||
                        ParentDisplayCanvas.ImageSource == null)
                {
                    LimitedOverlayAOI.SetRestrictedFringe(_crosshair, default(Thickness));
                    return;
                }

                LimitedOverlayAOI.SetRestrictedFringeBasedOnOverlay(_crosshair, this, true);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The cast gives null when the part is missing or has another type; the fringe is
            // refreshed only when the crosshair instance actually changes.
            var crosshair = GetTemplateChild(PART_Crosshair) as CrosshairOverlay;
            if (crosshair != _crosshair)
            {
                _crosshair = crosshair;
                UpdateRestrictedCrosshairFringe();
            }
        }
    }
}
