/*
 * Routed event data holding the bitmap before and after an image source change, so handlers can
 * compare them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Evtetix.Cvb.Wpf.Controls 
{
    public class ImageSourceChangedEventArgs : RoutedEventArgs
    {
        public ImageSourceChangedEventArgs(RoutedEvent routedEvent, 
                                           object source, 
                                           BitmapSource oldValue, 
                                           BitmapSource newValue) : base(routedEvent, source)
        {
            // The constructor stores both bitmaps exactly as passed, with no null or equality
            // checks.
            OldValue = oldValue;
            NewValue = newValue;
        }
        public BitmapSource OldValue {get; private set;}
        public BitmapSource NewValue {get; private set;}
    }
}
