/*
 * Adds zoom controls to a display. The adorner hosts a ZoomAdornerContent, whose slider ticks come
 * from the display's zoom factor table and whose ZoomFactor follows the display in both
 * directions. Ticks is recomputed by coercion whenever the table changes. ZoomFactor is coerced by
 * snapping to the nearest tick, so Ticks must be current before ZoomFactor is coerced. On both
 * sides a zoom factor of 0 stands for stretch zoom, and a flag marks updates that came from the
 * display so they are not written back to it.
 */
using Evtetix.Cvb.Wpf.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Adorners
{
    /// <summary>
    /// Provides an adorner with controls to change the zoom in a display
    /// </summary>
    /// <since>
    /// 15.07.2020
    /// </since>
    public class ZoomAdorner : ContentAdorner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomAdorner"/> class.
        /// </summary>
        /// <param name="adornedDisplay">The display that should be adorned by this instance</param>
        /// <since>
        /// 15.07.2020
        /// </since>
        /// <history>
        /// 15.07.2020	Created
        /// </history>
        public ZoomAdorner(Display adornedDisplay)
            : base(adornedDisplay)
        {
            // The content keeps the display itself, so it can subscribe to the display's zoom
            // events and read its zoom factor table.
            Content = new ZoomAdornerContent(adornedDisplay);
        }
    }

    internal partial class ZoomAdornerContent : UserControl
    {
        /// <summary>
        /// Identifies the <see cref="CommandButtonBackgroundBrush"/> dependency property
        /// </summary>
        /// <since>
        /// 15.07.2020
        /// </since>
        public static readonly DependencyProperty CommandButtonBackgroundBrushProperty =
            DependencyProperty.Register(
                nameof(CommandButtonBackgroundBrush),
                typeof(Brush),
                typeof(ZoomAdornerContent),
                new FrameworkPropertyMetadata(
                    new SolidColorBrush(
                        Color.FromArgb(
                            a: 0,
                            r: 0xFF,
                            g: 0xFF,
                            b: 0xFF)),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> that fills the background of the zoom command buttons.
        /// </summary>
        /// <since>
        /// 15.07.2020
        /// </since>
        public Brush CommandButtonBackgroundBrush
        {
            get { return (Brush)GetValue(CommandButtonBackgroundBrushProperty); }
            set { SetValue(CommandButtonBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Read-only key: Ticks is never set directly, and its null default is replaced only by
        /// CoerceTicks, which CoerceValue(TicksProperty) runs again.
        /// </summary>
        private static readonly DependencyPropertyKey TicksKey =
            DependencyProperty.RegisterReadOnly(
                nameof(Ticks),
                typeof(DoubleCollection),
                typeof(ZoomAdornerContent),
                new FrameworkPropertyMetadata(
                    null,
                    null,
                    CoerceTicks));

        /// <summary>
        /// Identifies the <see cref="Ticks"/> dependency property
        /// </summary>
        /// <since>
        /// 15.07.2020
        /// </since>
        public static readonly DependencyProperty TicksProperty = TicksKey.DependencyProperty;


        /// <summary>
        /// Builds the tick list from the display's zoom factor table, or returns null when the
        /// table is null or the object is not a ZoomAdornerContent.
        /// </summary>
        private static object CoerceTicks(DependencyObject d, object value)
        {
            var zoomAdorner = d as ZoomAdornerContent;

            if (zoomAdorner != null)
            {
                double[] zoomFactorTable = zoomAdorner.AdornedDisplay.ZoomFactorTable;

                if (zoomFactorTable != null)
                {
                    DoubleCollection ticks = new DoubleCollection();

                    // If the table's first entry is above 1, a tick at 1.0 is put in front so
                    // actual size can be reached; e.g. a table {2, 4} gives ticks {1, 2, 4}, while
                    // {0.5, 1, 2} is copied unchanged.
                    if (zoomFactorTable[0] > 1)
                        ticks.Add(1.0);

                    foreach (double factor in zoomFactorTable)
                    {
                        ticks.Add(factor);
                    }

                    return ticks;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the values used to render the mark ticks on the slider
        /// </summary>
        /// <since>
        /// 15.07.2020
        /// </since>
        public DoubleCollection Ticks => (DoubleCollection)GetValue(TicksProperty);

        /// <summary>
        /// Ticks is recomputed first and only then is the current zoom factor snapped onto it,
        /// because MatchZoomFactor reads Ticks.
        /// </summary>
        private void AdornedDisplay_ZoomFactorTableUpdated(object sender, EventArgs e)
        {
            this.CoerceValue(TicksProperty);
            ZoomFactor = MatchZoomFactor(ZoomFactor);
        }

        /// <summary>
        /// Maps a zoom factor onto the closest tick. A 0 is first replaced by the display's stretch
        /// factor; if that is NaN, or Ticks is null, the result is 0.
        /// </summary>
        private double MatchZoomFactor(double zoomFactor)
        {
            if (zoomFactor == 0)
            {
                zoomFactor = AdornedDisplay.StretchZoomFactor;

                if (double.IsNaN(zoomFactor))
                    return 0;
            }

            var ticks = Ticks;
            if (ticks == null)
                return 0.0;

            double minDiff = double.PositiveInfinity;
            double zoomFactorMatch = zoomFactor;

            // The walk stops as soon as the distance grows, so it finds the nearest tick only when
            // ticks ascend; e.g. ticks {1, 2, 4} and 2.6 give distances 1.6, 0.6, 1.4, and the
            // walk breaks at 4 and returns 2. On a tie the earlier tick is kept.
            foreach (var tick in ticks)
            {
                var diff = Math.Abs(tick - zoomFactor);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    zoomFactorMatch = tick;
                }
                else if (diff > minDiff)
                {
                    break;
                }
            }

            return zoomFactorMatch;
        }

        #region ZoomFactor

        /// <summary>
        /// True while a zoom change reported by the display is being copied into ZoomFactor, so
        /// OnZoomFactorChanged does not send it back to the display.
        /// </summary>
        private bool _changeFromDisplay;

        /// <summary>
        /// Identifies the <see cref="ZoomFactor"/> dependency property
        /// </summary>
        /// <since>
        /// 15.07.2020
        /// </since>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register(
                nameof(ZoomFactor),
                typeof(double),
                typeof(ZoomAdornerContent),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnZoomFactorChanged,
                    CoerceZoomFactor));

        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var zoomAdorner = d as ZoomAdornerContent;

            if (zoomAdorner != null && !zoomAdorner._changeFromDisplay)
            {
                double zoomFactor = (double) e.NewValue;

                // A value equal to the display's stretch factor is sent as 0, so the display
                // returns to stretch zoom rather than a fixed factor; e.g. with a stretch factor
                // of 0.75, a slider value of 0.75 sends 0.
                if (zoomFactor == zoomAdorner.AdornedDisplay.StretchZoomFactor)
                    zoomFactor = 0;

                zoomAdorner.AdornedDisplay.ZoomFactor = zoomFactor;
            }
        }

        /// <summary>
        /// Every value set on ZoomFactor, whether from the slider or from the display, is snapped
        /// by MatchZoomFactor; a 0 from the display therefore becomes the tick nearest the stretch
        /// factor.
        /// </summary>
        private static object CoerceZoomFactor(DependencyObject d, object value)
        {
            var zoomAdorner = d as ZoomAdornerContent;

            if (zoomAdorner != null)
            {
                return zoomAdorner.MatchZoomFactor((double) value);
            }

            return value;
        }

        private void AdornedDisplay_ZoomFactorChanged(object sender, DisplayZoomEventArgs e)
        {
            try
            {
                _changeFromDisplay = true;
                ZoomFactor = e.ZoomFactor;
            }
            finally
            {
                // The finally block clears the flag even if setting ZoomFactor throws, so later
                // slider changes still reach the display.
                _changeFromDisplay = false;
            }
        }

        /// <summary>
        /// Gets or sets the zoom factor (instructs the display to change its zoom mode to
        /// <see cref="ZoomMode.Factor"/>
        /// </summary>
        /// <since>
        /// 15.07.2020
        /// </since>
        public double ZoomFactor
        {
            get => (double) GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value);
        }

        #endregion
    }

    internal static class DoubleCollectionExtensions
    {

        /// <summary>
        /// Scans the whole collection, so unlike MatchZoomFactor it does not depend on order. It
        /// returns the first index with the smallest distance, or -1 when the collection is null or
        /// empty.
        /// </summary>
        public static int ClosestIndexOf(this DoubleCollection collection, double value)
        {
            if (collection == null)
                return -1;

            int closestIndex = -1;
            double closestDiff = double.MaxValue;

            for (int i = 0; i < collection.Count; i++)
            {
                var diff = Math.Abs(value - collection[i]);
                if (diff < closestDiff)
                {
                    closestIndex = i;
                    closestDiff = diff;
                }
            }

            return closestIndex;
        }

    }
}
