/*
 * Routed event data that pairs a zoom factor with the point it centres on, both fixed at
 * construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evtetix.Cvb.Wpf.Controls 
{
    public class DisplayZoomEventArgs : RoutedEventArgs
    { 
        public DisplayZoomEventArgs(RoutedEvent routedEvent, 
                                    object source, 
                                    double zoomFactor, 
                                    Point zoomCenter) : base(routedEvent, source)
        {
            // Private setters mean handlers can read but never replace these values.
            ZoomFactor = zoomFactor;
            ZoomCenter = zoomCenter;
        }
        public Point ZoomCenter { get; private set; }
        public double ZoomFactor { get; private set; }
    }
}
