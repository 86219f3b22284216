/*
 * Works out which image pixel is under the mouse on a Display and draws that pixel's coordinates
 * and value next to the cursor. The constructor hooks mouse, zoom and image-source events on the
 * display. Mouse positions go through UpdateLocationFromCanvasLocation, which maps them to a whole
 * pixel and sets ImageLocation. The change callback for that property rebuilds the cached texts
 * and draw anchor, and OnRender only reads them. A zoom change only moves the anchor, and a new
 * image of the same size only refreshes the value text. Leaving the display or the image collapses
 * the adorner.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Adorners
{
    /// <summary>
    /// Adorner that information about the mouse position to display. 
    /// Also adds event handlers to update the <see cref="ImageLocation"/> property appropiately.
    /// </summary>
    public class MouseOverInfoAdorner : TextAdorner
    {
        /// <summary>
        /// Rebuilt in OnImageLocationChanged, with the value text also refreshed when a same-sized
        /// image arrives. Both stay null until ImageLocation first changes, and OnRender draws
        /// inside a try whose catch discards any exception.
        /// </summary>
        private FormattedText _locationText, _valueText;
        /// <summary>
        /// Display coordinates of the bottom-left corner of the hovered pixel, used as the text
        /// anchor. It is a plain field, so every code path that changes it must also trigger a
        /// redraw.
        /// </summary>
        private Point _drawPos;

        /// <summary>
        /// Identifies the <see cref="AdornerVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerVisibilityProperty = DependencyProperty.Register(
            nameof(AdornerVisibility),
            typeof(Visibility),
            typeof(MouseOverInfoAdorner),
            new PropertyMetadata(Visibility.Visible));


        /// <summary>
        /// Visibility of the adorner while the mouse is over the image of the adorned display.
        /// </summary>
        public Visibility AdornerVisibility
        {
            get => (Visibility)GetValue(AdornerVisibilityProperty);
            set => SetValue(AdornerVisibilityProperty, value);
        }

        #region ImageLocation   

        /// <summary>
        /// Only the private setter, called from UpdateLocationFromCanvasLocation, writes this
        /// property. AffectsRender makes each change redraw the adorner.
        /// </summary>
        static readonly DependencyPropertyKey ImageLocationKey = DependencyProperty.RegisterReadOnly(
            nameof(ImageLocation),
            typeof(Point2D),
            typeof(MouseOverInfoAdorner),
            new FrameworkPropertyMetadata(
                default(Point2D),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnImageLocationChanged));

        /// <summary>
        /// Identifies the <see cref="ImageLocation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageLocationProperty = ImageLocationKey.DependencyProperty;

        private static void OnImageLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MouseOverInfoAdorner instance)
            {
                var newValue = (Point2D)e.NewValue;
                // The pixel value string depends on ImageLocation, so it is built here after the
                // new location is already stored.
                instance._locationText = instance.NewDefaultText("(" + newValue.X + "," + newValue.Y + ")");
                instance._valueText = instance.NewDefaultText(instance.GetPixelValueString());
                // Using Y + 1 takes the pixel's lower edge. For example, location (10,20) anchors
                // at image point (10,21) mapped to display coordinates.
                instance._drawPos = (instance.AdornedElement as Display).TranslatePointFromImage(new Point(newValue.X, newValue.Y + 1));
            }
        }

        /// <summary>
        /// The location of the mouse relative to the image in the adorned display.
        /// </summary>
        public Point2D ImageLocation
        {
            get => (Point2D)GetValue(ImageLocationProperty);
            private set => SetValue(ImageLocationKey, value);
        }

        #endregion ImageLocation   


        /// <summary>
        /// Initializes a new instance of the <see cref="MouseOverInfoAdorner"/> class.
        /// </summary>
        /// <param name="adornedDisplay">The wrapper around the object being adorned.</param>
        public MouseOverInfoAdorner(Display adornedDisplay) : base(adornedDisplay)
        {
            // The handlers are registered on the display with handledEventsToo set to true. They
            // therefore still run when overlays or other handlers mark the events as handled.
            adornedDisplay.AddHandler(MouseMoveEvent, new MouseEventHandler(Display_MouseMove), true);
            adornedDisplay.AddHandler(MouseLeaveEvent, new MouseEventHandler(Display_MouseLeave), true);
            // Factor changes and centre changes both move pixels on screen, so the two events
            // share one handler.
            adornedDisplay.AddHandler(Display.ActualZoomFactorChangedEvent, new EventHandler<DisplayZoomEventArgs>(Display_ActualZoomChanged), true);
            adornedDisplay.AddHandler(Display.ActualZoomCenterChangedEvent, new EventHandler<DisplayZoomEventArgs>(Display_ActualZoomChanged), true);
            adornedDisplay.AddHandler(Display.ImageSourceChangedEvent, new EventHandler<ImageSourceChangedEventArgs>(Display_ImageSourceChanged), true);
        }

        void Display_ActualZoomChanged(object sender, DisplayZoomEventArgs e)
        {
            // The same image pixel lands elsewhere after a zoom or pan. Only the anchor needs
            // recomputing, and InvalidateVisual is needed because _drawPos is not a dependency
            // property.
            _drawPos = (AdornedElement as Display).TranslatePointFromImage(new Point(ImageLocation.X, ImageLocation.Y + 1));
            InvalidateVisual();
        }

        void Display_ImageSourceChanged(object sender, ImageSourceChangedEventArgs e)
        {
            var newImageSource = e.NewValue;
            if (newImageSource is null)
            {
                // Remove the image location adorner when there is no image.
                Visibility = Visibility.Collapsed;
            }
            else if (AdornedElement is Display display && display.OverlayCanvas != null)
            {
                var oldImageSource = e.OldValue;
                // On the first image, or when the size changes, the mouse may rest over a
                // different pixel or outside the image. The current mouse position is therefore
                // mapped again. A false result here leaves Visibility as it was.
                if (oldImageSource is null || oldImageSource.PixelWidth != newImageSource.PixelWidth || oldImageSource.PixelHeight != newImageSource.PixelHeight)
                {
                    // Image source size changed. Attempt to recalculate the image location.
                    UpdateLocationFromCanvasLocation(Mouse.GetPosition(display.OverlayCanvas));
                }
                else
                {
                    // Updating the pixel value text after a new image has arrived.
                    var oldValue = _valueText;
                    // Same size means the location still holds, so only the value under it is
                    // re-read from the new image.
                    _valueText = NewDefaultText(GetPixelValueString());

                    if (oldValue != _valueText)
                        InvalidateVisual();
                }
            }
        }

        void Display_MouseLeave(object sender, MouseEventArgs e)
        {
            // Remove the image location adorner when the mouse has left the display.
            Visibility = Visibility.Collapsed;
        }

        private void Display_MouseMove(object sender, MouseEventArgs e)
        {
            // Any case that cannot be mapped, including a missing image or canvas, falls through
            // and collapses the adorner.
            if (AdornedElement is Display display && display.ImageSource != null && display.OverlayCanvas != null)
            {
                if (UpdateLocationFromCanvasLocation(e.GetPosition(display.OverlayCanvas)))
                    return;
            }

            Visibility = Visibility.Collapsed;
        }

        private bool UpdateLocationFromCanvasLocation(Point canvasPos)
        {
            var display = AdornedElement as Display;
            var overlayCanvas = display.OverlayCanvas;

            // Positions outside the visible viewport are rejected before they are translated into
            // image coordinates.
            if (canvasPos.X >= 0 && canvasPos.Y >= 0 && canvasPos.X < overlayCanvas.ViewportWidth && canvasPos.Y < overlayCanvas.ViewportHeight)
            {
                var imageSource = overlayCanvas.ImageSource;
                var imagePos = overlayCanvas.TranslatePointToImage(canvasPos);
                // The range check runs on the unrounded position, so -0.4 is rejected rather than
                // truncated to 0. Past that check the int cast acts as a floor, so (10.7, 3.2)
                // becomes (10, 3).
                if (imagePos.X < imageSource.PixelWidth && imagePos.Y < imageSource.PixelHeight && imagePos.X >= 0 && imagePos.Y >= 0)
                {
                    Point2D newLoc = new Point2D((int)imagePos.X, (int)imagePos.Y);
                    // The property is set only when the pixel actually changes, so the text
                    // rebuild runs once per pixel and not once per mouse move.
                    if (ImageLocation != newLoc)
                    {
                        ImageLocation = newLoc;
                    }
                    // Visibility is restored from AdornerVisibility on every successful update.
                    // Setting that property to Hidden or Collapsed therefore keeps the adorner
                    // hidden while the mouse hovers over the image.
                    Visibility = AdornerVisibility;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Performs the actual adorning work if <see cref="TextAdorner.AdornedElement"/> is a <see cref="Display"/> and
        /// there is an image source.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!((AdornedElement as Display).ImageSource is null))
            {
                try
                {
                    var width = _locationText.Width;
                    // The location text's right edge sits 4 units left of the anchor and 4 units
                    // below it. The value text is centred beneath it. For example, with an anchor
                    // at (100,50), a width of 40 and a value width of 60, pos1 is (56,54) and
                    // pos2.X is 56 + 20 - 30 = 46.
                    var pos1 = new Point(_drawPos.X - width - 4, _drawPos.Y + 4);
                    DrawString(drawingContext, _locationText, pos1);
                    var pos2 = new Point(pos1.X + width / 2 - _valueText.Width / 2, pos1.Y + _locationText.Height);
                    DrawString(drawingContext, _valueText, pos2);
                }
                catch
                {
                }
            }
        }

        private string GetPixelValueString()
        {
            // The code prefers display.Image and formats each channel with "G" and the invariant
            // culture. Otherwise it reads raw bytes from ImageSource. An empty string comes back
            // when the location is out of bounds or anything throws.
            if (AdornedElement is Display display)
            {
                try
                {
                    var text = "V=(";
                    if (!(display.Image is null))
                    {
                        if (!display.Image.Bounds.Contains(ImageLocation))
                        {
                            return string.Empty;
                        }
                        var values = display.Image.GetPixel(ImageLocation);
                        text += string.Join(",", values.Select(x => x.ToString("G", CultureInfo.InvariantCulture)).ToArray());
                    }
                    else if (!(display.ImageSource is null))
                    {
                        var imageRect = new Rect(0, 0, display.ImageSource.PixelWidth, display.ImageSource.PixelHeight);
                        if (!imageRect.Contains(ImageLocation))
                        {
                            return string.Empty;
                        }
                        // The buffer holds one pixel's bytes (BitsPerPixel / 8), so the stride
                        // equals its length for the 1x1 rectangle.
                        var pixel = new byte[display.ImageSource.Format.BitsPerPixel / 8];
                        display.ImageSource.CopyPixels(new Int32Rect(ImageLocation.X, ImageLocation.Y, 1, 1), pixel, pixel.Length, 0);
                        // The bytes are listed in reverse memory order, so bytes 1,2,3 are shown
                        // as "3,2,1".
                        text += string.Join(",", pixel.Select(x => x.ToString(CultureInfo.InvariantCulture)).Reverse().ToArray());
                    }
                    return text + ")";
                }
                catch { return string.Empty; }
            }
            return string.Empty;
        }
    }
}
