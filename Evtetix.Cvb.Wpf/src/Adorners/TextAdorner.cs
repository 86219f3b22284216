using System.Windows;
using System.Windows.Documents;

using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Globalization;

namespace Evtetix.Cvb.Wpf.Adorners
{
    /// <summary>
    /// The base class for adorners rendering text
    /// </summary>
    /// <since>
    /// 29.09.2016
    /// </since>
    /// <seealso cref="System.Windows.Documents.Adorner" />
    public abstract class TextAdorner : Adorner
    {

        /// <summary>
        /// Gets or sets the background color of the font.
        /// </summary>
        /// <value>
        /// The background color of the font.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        public Color FontBackgroundColor
        {
            get { return (Color)GetValue(FontBackgroundColorProperty); }
            set { SetValue(FontBackgroundColorProperty, value); }
        }

        /// <summary>
        /// The font background color property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty FontBackgroundColorProperty =
            DependencyProperty.Register(
                nameof(FontBackgroundColor),
                typeof(Color),
                typeof(TextAdorner),
                new FrameworkPropertyMetadata(
                    Colors.White,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the font family of the connected display.
        /// </summary>
        /// <value>
        /// The font family of the connected display.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// The font family property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty FontFamilyProperty =
            System.Windows.Controls.Control.FontFamilyProperty.AddOwner(typeof(TextAdorner));


        /// <summary>
        /// Gets or sets the thickness of the shadow around the displayed text.
        /// </summary>
        /// <value>
        /// The thickness of the font shadow.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        public double FontShadowThickness
        {
            get { return (double)GetValue(FontShadowThicknessProperty); }
            set { SetValue(FontShadowThicknessProperty, value); }
        }

        /// <summary>
        /// The font shadow thickness property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty FontShadowThicknessProperty =
            DependencyProperty.Register(
                nameof(FontShadowThickness),
                typeof(double),
                typeof(TextAdorner),
                new FrameworkPropertyMetadata(
                    2.0,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the size of the font used to render text.
        /// </summary>
        /// <value>
        /// The size of the font.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// The font size property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty FontSizeProperty =
            System.Windows.Controls.Control.FontSizeProperty.AddOwner(typeof(TextAdorner));


        /// <summary>
        /// Gets or sets the amount to stretch the typeface.
        /// </summary>
        /// <value>
        /// The amount to stretch to displayed font.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        /// <summary>
        /// The font stretch property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty FontStretchProperty =
            System.Windows.Controls.Control.FontStretchProperty.AddOwner(typeof(TextAdorner));


        /// <summary>
        /// Gets or sets the style in which the text is rendered.
        /// </summary>
        /// <value>
        /// The style in which the text is rendered.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>
        /// The font style property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty FontStyleProperty =
            System.Windows.Controls.Control.FontStyleProperty.AddOwner(typeof(TextAdorner));


        /// <summary>
        /// Gets or sets the density of the typeface, in terms of the lightness or heaviness of the strokes.
        /// </summary>
        /// <value>
        /// The density of the typeface, in terms of the lightness or heaviness of the strokes.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        /// <summary>
        /// The font weight property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty FontWeightProperty =
            System.Windows.Controls.Control.FontWeightProperty.AddOwner(
                typeof(TextAdorner),
                new FrameworkPropertyMetadata(
                    FontWeights.SemiBold,
                    FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Gets or sets the brush that is used to draw the text.
        /// </summary>
        /// <value>
        /// The brush that is used to draw the text.
        /// </value>
        /// <since>
        /// 29.09.2016
        /// </since>
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// The foreground property
        /// </summary>
        /// <since>
        /// 29.09.2016
        /// </since>
        public static readonly DependencyProperty ForegroundProperty =
            System.Windows.Controls.Control.ForegroundProperty.AddOwner(
                typeof(TextAdorner),
                new FrameworkPropertyMetadata(
                    Brushes.Black,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Initializes a new instance of the <see cref="TextAdorner" /> class.
        /// </summary>
        /// <param name="adornedElement">The element to which to attach the adorner.</param>
        /// <since>
        /// 29.09.2016
        /// </since>
        protected TextAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // With ShadowDepth 0 the shadow is an unshifted halo around everything the adorner
            // renders, so Direction has no effect. The colour is read here, from the value
            // FontBackgroundColor has when the adorner is built, while DrawString reads the
            // current value on every call.
            Effect =
                new DropShadowEffect()
                {
                    Color = FontBackgroundColor,
                    BlurRadius = 10.00,
                    RenderingBias = RenderingBias.Performance,
                    ShadowDepth = 0,
                    Direction = 0
                };
        }

        /// <summary>
        /// Creates a new <see cref="FormattedText" /> from the given string using the default properties.
        /// </summary>
        /// <param name="text">The text to render.</param>
        /// <returns>The instance of <see cref="FormattedText" /> for the given text.</returns>
        /// <since>
        /// 29.09.2016
        /// </since>
        protected FormattedText NewDefaultText(string text)
        {
            // PixelsPerDip comes from this adorner's DPI, so glyphs are laid out for the monitor
            // the text is shown on.
            return
                new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(
                        FontFamily,
                        FontStyle,
                        FontWeight,
                        FontStretch),
                    FontSize,
                    Foreground,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        /// <summary>
        /// Draws the string with a shadow to improve the visibility.
        /// </summary>
        /// <param name="drawingContext">The drawing context to perform on.</param>
        /// <param name="text">The text to draw.</param>
        /// <param name="location">The location of the text</param>
        /// <since>
        /// 29.09.2016
        /// </since>
        protected void DrawString(DrawingContext drawingContext, FormattedText text, Point location)
        {
            // The outline is built at the same location the text is drawn at, so the halo lines up
            // with the glyphs.
            var geometry = text.BuildGeometry(location);
            var brush =
                new SolidColorBrush(FontBackgroundColor)
                {
                    Opacity = 0.4
                };

            // The stroke is centred on the glyph outline, so a thickness of 2.0 reaches 1 unit
            // beyond the glyph edges.
            var pen = new Pen(brush, FontShadowThickness);
            drawingContext.DrawGeometry(brush, pen, geometry);
            // The text is drawn after the outline so the translucent halo stays under the glyphs.
            drawingContext.DrawText(text, location);
        }
    }
}
