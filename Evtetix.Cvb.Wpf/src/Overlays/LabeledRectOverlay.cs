/*
 * Draws a rectangle outline over a wider, translucent shadow and, when Text is not empty, a label
 * tab that hangs below the rectangle's bottom-left corner. The pens, the formatted text and the
 * tab geometry are cached in fields and rebuilt by property-change callbacks, and OnRender only
 * reads them. ArrangeOverride rebuilds the guideline set used for pixel snapping on every arrange.
 * Foreground and the font properties come from the base class, so they are watched through
 * property descriptors that are attached on Loaded and removed on Unloaded. When the handlers are
 * attached, the cached text is resynchronised from the current values.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Overlays
{
    using Rect = System.Windows.Rect; // Evtetix.Cvb.Rect is a type of the enclosing namespace
    /// <summary>
    /// Represents an <see cref="ImageOverlay"/> that displays a rectangle with a label.
    /// </summary>
    public class LabeledRectOverlay : MovableImageOverlay
    {
        #region CanCenterDrag
        /// <summary>
        /// Identifies the <see cref="CanCenterDrag"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanCenterDragProperty =
                DependencyProperty.Register(nameof(CanCenterDrag), typeof(bool), typeof(LabeledRectOverlay),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets whether the rectangle can be dragged by dragging anywhere within its rectangle.
        /// </summary>
        public bool CanCenterDrag
        {
            get { return (bool)GetValue(CanCenterDragProperty); }
            set { SetValue(CanCenterDragProperty, value); }
        }
        #endregion // CanCenterDrag

        #region Stroke
        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
                DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(LabeledRectOverlay),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPenPropsChanged));

        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
                DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(LabeledRectOverlay),
                        new FrameworkPropertyMetadata(StrokeThicknessDefault,
                            FrameworkPropertyMetadataOptions.AffectsRender, OnPenPropsChanged));

        /// <summary>
        /// The default value for the <see cref="StrokeThickness"/> dependency property. Value: 1.0.
        /// </summary>
        protected const double StrokeThicknessDefault = 1.0;

        /// <summary>
        /// Updates the source pen object for the border drawing.
        /// </summary>
        [SuppressMessage("Minor Code Smell", "S101:Types should be named in camel case", Justification = "xPropertyChanged")]
        private static void OnPenPropsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Serves both Stroke and StrokeThickness, so each new pen pair combines the changed
            // value from e with the current value of the other property.
            var rect = d as LabeledRectOverlay;
            if (rect == null)
                return;

            Pen pen;
            Pen shadow;

            // For a Stroke change the brush comes from e and the thickness from the property; for
            // a StrokeThickness change it is the other way round.
            if (e.Property == StrokeProperty)
            {
                var brush = e.NewValue as Brush;
                Brush shadowBrush = null;
                if (brush != null)
                {
                    // The brush is cloned before its opacity is lowered, so the caller's brush
                    // keeps its own opacity; it is frozen afterwards so the pen can use it without
                    // change tracking.
                    shadowBrush = brush.Clone();
                    shadowBrush.Opacity = 0.3;
                    shadowBrush.Freeze();
                }
                pen = new Pen(brush, rect.StrokeThickness);
                // The shadow pen is 2 units wider, so it shows 1 unit beyond each side of the main
                // stroke; with StrokeThickness 1 the border is 1 wide and the shadow 3 wide at 30%
                // opacity.
                shadow = new Pen(shadowBrush, rect.StrokeThickness + 2);
            }
            else
            {
                Brush shadowBrush = null;
                if (rect.Stroke != null)
                {
                    shadowBrush = rect.Stroke.Clone();
                    shadowBrush.Opacity = 0.3;
                    shadowBrush.Freeze();
                }
                // This branch treats e.NewValue as a double, so it relies on StrokeThickness being
                // the only other property that uses this callback.
                pen = new Pen(rect.Stroke, (double)e.NewValue);
                shadow = new Pen(shadowBrush, (double)e.NewValue + 2);
            }

            pen.Freeze();
            // Until Stroke or StrokeThickness is first set, both pens stay null, and OnRender's
            // DrawRectangle calls then draw no outline.
            rect._borderPen = pen;
            rect._borderShadowPen = shadow;
        }

        /// <summary>
        /// Gets or sets the brush used to draw the rectangle.
        /// </summary>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the thickness of the border drawing pen.
        /// </summary>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
        #endregion // Stroke

        #region Text
        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register(nameof(Text), typeof(string), typeof(LabeledRectOverlay),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnTextChanged));

        /// <summary>
        /// Handles the dependency property changed event for the Text property.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var labeledRect = d as LabeledRectOverlay;
            if (labeledRect == null)
                return;

            // A null Text becomes an empty string, so _text is replaced on every change, and the
            // tab geometry is rebuilt because its size depends on the measured text.
            labeledRect._text = TextImageOverlay.CreateDefaultText(labeledRect, e.NewValue as string ?? String.Empty);
            labeledRect.UpdateTextBorderGeometry();
        }

        /// <summary>
        /// Handles the Foreground changed event for the Text property.
        /// </summary>
        private static void OnForegroundChanged(object sender, EventArgs e)
        {
            var labeledRect = sender as LabeledRectOverlay;
            if (labeledRect == null)
                return;

            // Only the brush changes here; colour does not affect the text size, so the tab
            // geometry is kept.
            labeledRect._text.SetForegroundBrush(labeledRect.Foreground);
        }

        /// <summary>
        /// Handles the property changed events for the Font... properties.
        /// </summary>
        private static void OnFontPropertyChanged(object sender, EventArgs e)
        {
            var labeledRect = sender as LabeledRectOverlay;
            if (labeledRect == null)
                return;

            // The typeface is rebuilt from all four font properties together, which lets one
            // handler serve a change to any one of them.
            labeledRect._text.SetFontTypeface(new Typeface(labeledRect.FontFamily, labeledRect.FontStyle,
                    labeledRect.FontWeight, labeledRect.FontStretch));
            labeledRect.UpdateTextBorderGeometry();
        }

        /// <summary>
        /// Handles the FontSize changed event.
        /// </summary>
        private static void OnFontSizeChanged(object sender, EventArgs e)
        {
            var labeledRect = sender as LabeledRectOverlay;
            if (labeledRect == null)
                return;

            // Font size changes the measured text, so the tab geometry has to follow.
            labeledRect._text.SetFontSize(labeledRect.FontSize);
            labeledRect.UpdateTextBorderGeometry();
        }

        /// <summary>
        /// Gets or sets the text to display on the rectangle.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion // Text

        #region TextMargin
        /// <summary>
        /// Identifies the <see cref="TextMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty =
                DependencyProperty.Register(nameof(TextMargin), typeof(Thickness), typeof(LabeledRectOverlay),
                        new FrameworkPropertyMetadata(new Thickness(2, 2, 4, 2),
                            FrameworkPropertyMetadataOptions.AffectsRender, OnTextMarginChanged));

        /// <summary>
        /// A margin change only reshapes the tab; the repaint comes from the AffectsRender option
        /// on the registration.
        /// </summary>
        private static void OnTextMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rect = d as LabeledRectOverlay;
            if (rect == null)
                return;

            rect.UpdateTextBorderGeometry();
        }

        /// <summary>
        /// Gets or sets the margin around the <see cref="Text"/>.
        /// </summary>
        public Thickness TextMargin
        {
            get { return (Thickness)GetValue(TextMarginProperty); }
            set { SetValue(TextMarginProperty, value); }
        }
        #endregion // TextMargin

        #region Private fields
        /// <summary>
        /// Main border pen, frozen when it is built; null until a pen property first changes.
        /// </summary>
        private Pen _borderPen;
        private Pen _borderShadowPen;
        /// <summary>
        /// Formatted label text, assigned in the constructor and again on every Text change;
        /// CalculateTextFieldSize reads its Width and Height.
        /// </summary>
        private FormattedText _text;
        /// <summary>
        /// Built on every arrange and pushed by OnRender around all of its drawing.
        /// </summary>
        private GuidelineSet _guidelineSet;
        /// <summary>
        /// Closed outline of the label tab with its origin at the tab's top-left; OnRender moves it
        /// below the rectangle.
        /// </summary>
        private StreamGeometry _textBorderGeometry;
        /// <summary>
        /// Keeps handler attachment balanced when Loaded or Unloaded fire more than once.
        /// </summary>
        private bool _propertyHandlersAttached;
        #endregion // Private fields

        static LabeledRectOverlay()
        {
            // For this type the coordinate system defaults to LeftTop, and a change asks the
            // parent to arrange again.
            PixelCoordinateSystemProperty.OverrideMetadata(typeof(LabeledRectOverlay),
                    new FrameworkPropertyMetadata(Controls.PixelCoordinateSystem.LeftTop,
                        FrameworkPropertyMetadataOptions.AffectsParentArrange));

            // The coerce callback returns Off whatever value is set, so automatic content scaling
            // cannot be enabled for this type.
            AutoScaleContentProperty.OverrideMetadata(typeof(LabeledRectOverlay),
                new FrameworkPropertyMetadata(Controls.AutoScaleContent.Off, null,
                    (d, v) => Controls.AutoScaleContent.Off));
        }

        public LabeledRectOverlay()
        {
            // Text's default of null never raises the change callback, so it is called by hand
            // here to create _text and the tab geometry before the first arrange or render reads
            // them.
            OnTextChanged(this, new DependencyPropertyChangedEventArgs(TextProperty, null, null));

            DefaultNonBorderOperation = RectPos.Center;

            // Foreground and the Font properties are not owned by this class. Their changes are
            // observed through property descriptors instead of metadata callbacks, while the
            // overlay is loaded.
            Loaded += (s, e) => AttachPropertyHandlers();
            Unloaded += (s, e) => DetachPropertyHandlers();
        }

        private void AttachPropertyHandlers()
        {
            if (_propertyHandlersAttached)
                return;
            _propertyHandlersAttached = true;

            // AddValueChanged keeps a reference to this overlay until the matching
            // RemoveValueChanged, which DetachPropertyHandlers calls on Unloaded.
            DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(LabeledRectOverlay)).
                    AddValueChanged(this, OnForegroundChanged);
            DependencyPropertyDescriptor.FromProperty(FontFamilyProperty, typeof(LabeledRectOverlay)).
                    AddValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontStyleProperty, typeof(LabeledRectOverlay)).
                    AddValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontWeightProperty, typeof(LabeledRectOverlay)).
                    AddValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontStretchProperty, typeof(LabeledRectOverlay)).
                    AddValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontSizeProperty, typeof(LabeledRectOverlay)).
                    AddValueChanged(this, OnFontSizeChanged);

            // Changes made while not loaded were not observed, so the text is brought up to date.
            OnForegroundChanged(this, EventArgs.Empty);
            // Font properties are applied before font size; each call rebuilds the tab geometry
            // from the text as it stands after that call.
            OnFontPropertyChanged(this, EventArgs.Empty);
            OnFontSizeChanged(this, EventArgs.Empty);
            // Repaints with the refreshed brush, typeface and tab geometry.
            InvalidateVisual();
        }

        private void DetachPropertyHandlers()
        {
            // Without this guard a second Unloaded would try to remove handlers that are no longer
            // attached.
            if (!_propertyHandlersAttached)
                return;
            _propertyHandlersAttached = false;

            DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(LabeledRectOverlay)).
                    RemoveValueChanged(this, OnForegroundChanged);
            DependencyPropertyDescriptor.FromProperty(FontFamilyProperty, typeof(LabeledRectOverlay)).
                    RemoveValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontStyleProperty, typeof(LabeledRectOverlay)).
                    RemoveValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontWeightProperty, typeof(LabeledRectOverlay)).
                    RemoveValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontStretchProperty, typeof(LabeledRectOverlay)).
                    RemoveValueChanged(this, OnFontPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(FontSizeProperty, typeof(LabeledRectOverlay)).
                    RemoveValueChanged(this, OnFontSizeChanged);
        }

        protected override double BorderBreadth
        {
            get { return StrokeThickness; }
        }

        /// <summary>
        /// Guidelines are offset by half the stroke thickness. With StrokeThickness 1, a 100x50
        /// rectangle and a 36x16 text field, the x guidelines are 0.5, 100.5 and 36 + 8 + 0.5 =
        /// 44.5, and the y guidelines are 0.5, 50.5 and 16.5.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var textSize = CalculateTextFieldSize();
            var lineOffset = StrokeThickness / 2;
            _guidelineSet = new GuidelineSet(
                    new[] { lineOffset, arrangeBounds.Width + lineOffset,
                        textSize.Width + (textSize.Height / 2) + lineOffset },
                    new[] { lineOffset, arrangeBounds.Height + lineOffset,
                        textSize.Height + lineOffset });
            _guidelineSet.Freeze();

            return base.ArrangeOverride(arrangeBounds);
        }

        private Size CalculateTextFieldSize()
        {
            // Example: the default margin (2, 2, 4, 2) around text measuring 30x12 gives a field
            // of 2 + 30 + 4 = 36 by 2 + 12 + 2 = 16.
            var textMargin = TextMargin;
            return new Size(
                    textMargin.Left + _text.Width + textMargin.Right,
                    textMargin.Top + _text.Height + textMargin.Bottom);
        }

        /// <summary>
        /// The tab is as tall as the text field and half a height wider. For a 36x16 field,
        /// cornerOffset is 8, and the figure runs (0,0), (44,0), (44,16), (8,16), (0,1) and closes,
        /// so the left edge slants from the bottom toward the top-left corner.
        /// </summary>
        private void UpdateTextBorderGeometry()
        {
            var textSize = CalculateTextFieldSize();
            var cornerOffset = textSize.Height / 2;

            var sg = new StreamGeometry();
            using (var s = sg.Open())
            {
                s.BeginFigure(default(Point), true, true);
                s.LineTo(new Point(textSize.Width + cornerOffset, 0), true, false);
                s.LineTo(new Point(textSize.Width + cornerOffset, textSize.Height), true, true);
                s.LineTo(new Point(cornerOffset, textSize.Height), true, true);
                s.LineTo(new Point(0, 1), true, true);
            }
            // Frozen so the cached geometry can be drawn again on every render without change
            // tracking.
            sg.Freeze();

            _textBorderGeometry = sg;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var overlayBounds = RenderSize;
            // Nothing is drawn while the render size is undefined.
            if (Double.IsNaN(overlayBounds.Width) || Double.IsNaN(overlayBounds.Height))
                return;

            // Pushed before the try block, so the Pop in the outer finally always matches it.
            drawingContext.PushGuidelineSet(_guidelineSet);
            try
            {
                var borderRect = new Rect(overlayBounds);
                // The wider shadow is drawn first, so the main stroke lies on top of it.
                drawingContext.DrawRectangle(null, _borderShadowPen, borderRect);
                Brush fillBrush = null;
                // A Transparent fill, unlike null, makes the interior hit-testable, so a drag can
                // start anywhere inside the rectangle; with null, only the stroke is hit.
                if (CanCenterDrag)
                    fillBrush = Brushes.Transparent;
                drawingContext.DrawRectangle(fillBrush, _borderPen, borderRect);

                if (!string.IsNullOrEmpty(Text))
                {
                    // Moves the origin to the rectangle's bottom-left corner, so the tab is drawn
                    // just below the rectangle.
                    drawingContext.PushTransform(new TranslateTransform(0, overlayBounds.Height));
                    try
                    {
                        drawingContext.DrawGeometry(Background, _borderPen, _textBorderGeometry);
                        var textMargin = TextMargin;
                        // The x position is the left margin plus half the field height, which
                        // clears the slanted edge; with the 36x16 example the text starts at 2 + 8
                        // = 10 and y = 2.
                        drawingContext.DrawText(_text,
                                new Point(textMargin.Left + (textMargin.Top + textMargin.Bottom + _text.Height) / 2,
                                    textMargin.Top));
                    }
                    finally { drawingContext.Pop(); }
                }
            }
            finally { drawingContext.Pop(); }
        }
    }
}
