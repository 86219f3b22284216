/*
 * Abstract base for image overlays that draw text with a translucent halo. Text is formatted from
 * a control's font properties and foreground at that control's DPI. DrawString then fills and
 * outlines the text geometry with FontShadow and draws the text on top, so derived overlays only
 * supply a string or FormattedText and a location.
 */
using Evtetix.Cvb.Wpf.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Overlays
{
    public abstract class TextImageOverlay : ImageOverlay
    {
        #region constructors

        static TextImageOverlay()
        {
            // The default halo is white at 40% opacity; freezing it makes the brush unmodifiable,
            // so it can be shared as the default by all instances.
            var defaultFontShadowBrush = new SolidColorBrush(Colors.White){Opacity = 0.4}.GetAsFrozen();

            // Both properties are registered here, after the frozen brush exists, instead of in
            // field initializers, and both use AffectsRender so changes redraw the text.
            FontShadowProperty = DependencyProperty.Register(nameof(FontShadow), typeof(Brush), typeof(TextImageOverlay),
                new FrameworkPropertyMetadata(defaultFontShadowBrush, FrameworkPropertyMetadataOptions.AffectsRender));

            FontShadowThicknessProperty = DependencyProperty.Register(nameof(FontShadowThickness),
                typeof(double), typeof(TextImageOverlay), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        #endregion

        #region DependencyProperties

        #region FontShadow

        public static readonly DependencyProperty FontShadowProperty;

        public Brush FontShadow
        {
            get => (Brush)GetValue(FontShadowProperty);

            set => SetValue(FontShadowProperty, value);
        }

        #endregion

        #region FontShadowThickness

        public static readonly DependencyProperty FontShadowThicknessProperty;

        public double FontShadowThickness
        {
            get => (double)GetValue(FontShadowThicknessProperty);

            set => SetValue(FontShadowThicknessProperty, value);
        }

        #endregion

        #endregion

        #region methods

        /// <summary>
        /// Uses the current culture, left-to-right flow, the control's typeface, size and
        /// foreground, and the control's pixels-per-dip, so text is measured for the monitor it is
        /// shown on.
        /// </summary>
        public static FormattedText CreateDefaultText(Control control, string text) =>
            new FormattedText(text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                control.FontSize,
                control.Foreground,
                VisualTreeHelper.GetDpi(control).PixelsPerDip);

        protected FormattedText NewDefaultText(string text) => CreateDefaultText(this, text);

        /// <summary>
        /// Draws a shadow border around the text and renders it to the screen
        /// </summary>
        /// <param name="drawingContext">Drawing context like sent to OnRender()</param>
        /// <param name="text">Text to draw.</param>
        /// <param name="location">Text location.</param>
        protected void DrawString(DrawingContext drawingContext, FormattedText text, Point location)
        {
            // The geometry is built at the same location passed to DrawText, so the halo lines up
            // with the glyphs.
            var geometry = text.BuildGeometry(location);

            // Half the pen width reaches outside the glyph outlines. Example: FontShadowThickness
            // 2 gives a halo one unit wide around each letter.
            var pen = new Pen(FontShadow, FontShadowThickness);

            //draw outline glow
            drawingContext.DrawGeometry(FontShadow, pen, geometry);

            //draw string
            drawingContext.DrawText(text, location);
        }

        /// <summary>
        /// see also <seealso cref="DrawString(DrawingContext, FormattedText, Point)"/>
        /// </summary>
        protected void DrawString(DrawingContext drawingContext, string text, Point location) =>
            DrawString(drawingContext, NewDefaultText(text), location);

        #endregion
    }
}
