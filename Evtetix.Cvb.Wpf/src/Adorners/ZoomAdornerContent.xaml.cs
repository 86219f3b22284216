/*
 * Connects the zoom content to its display and turns the zoom buttons into display commands. The
 * constructor that takes a display subscribes to the display's table and zoom change events. Each
 * button finds the tick nearest the slider value and uses the neighbouring tick to choose which
 * display command to run.
 */
using Evtetix.Cvb.Wpf.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Evtetix.Cvb.Wpf.Adorners
{
    /// <summary>
    /// Interaction logic for ZoomAdornerContent.xaml
    /// </summary>
    internal partial class ZoomAdornerContent : UserControl
    {
        #region Constructors

        public ZoomAdornerContent()
        {
            InitializeComponent();
        }

        public ZoomAdornerContent(Display adornedDisplay)
            :this()
        {
            AdornedDisplay = adornedDisplay;
            AdornedDisplay.ZoomFactorTableUpdated += AdornedDisplay_ZoomFactorTableUpdated;
            AdornedDisplay.ZoomFactorChanged += AdornedDisplay_ZoomFactorChanged;
        }

        #endregion

        #region AdornedDisplay

        /// <summary>
        /// Gets the display that is adorned by this control instance.
        /// </summary>
        /// <since>
        /// 15.07.2020
        /// </since>
        public Display AdornedDisplay { get; private set; }

        #endregion

        private void ZoomAdornerContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Ticks is coerced before ZoomFactor because snapping the zoom factor reads Ticks;
            // otherwise the factor would be matched against a stale or null list and fall to 0.
            this.CoerceValue(TicksProperty);
            this.CoerceValue(ZoomFactorProperty);
        }

        private void IncreaseZoomButton_Click(object sender, RoutedEventArgs e)
        {
            var zoomFactor = PART_Slider.Value;

            var ticks = Ticks;
            var valueIdx = ticks.ClosestIndexOf(zoomFactor);

            // No step up when no tick matches (a null Ticks gives -1) or when the slider already
            // sits on the last tick.
            if (valueIdx < 0 || valueIdx >= ticks.Count - 1)
                return;

            var newZoomFactor = ticks[valueIdx + 1];

            var display = AdornedDisplay;
            // The next tick only chooses the command: if it equals the stretch factor StretchZoom
            // runs, otherwise IncreaseZoom lets the display take its own step.
            var zoomCommand = newZoomFactor == display.StretchZoomFactor
                ? Display.StretchZoom
                : Display.IncreaseZoom;

            // The command runs with the display as its target, and only when it reports that it
            // can execute.
            if (zoomCommand.CanExecute(null, display))
                zoomCommand.Execute(null, display);
        }

        private void DecreaseZoomButton_Click(object sender, RoutedEventArgs e)
        {
            var zoomFactor = PART_Slider.Value;

            var ticks = Ticks;
            var valueIdx = ticks.ClosestIndexOf(zoomFactor);

            // No step down from the first tick, or when no tick matches.
            if (valueIdx <= 0 || valueIdx >= ticks.Count)
                return;

            var newZoomFactor = ticks[valueIdx - 1];

            var display = AdornedDisplay;
            // The stretch check comes first, so a stretch factor of exactly 1 selects StretchZoom
            // rather than ActualSizeZoom.
            var zoomCommand = newZoomFactor == display.StretchZoomFactor
                ? Display.StretchZoom
                : newZoomFactor == 1
                    ? Display.ActualSizeZoom
                    : Display.DecreaseZoom;

            if (zoomCommand.CanExecute(null, display))
                zoomCommand.Execute(null, display);
        }
    }
}
