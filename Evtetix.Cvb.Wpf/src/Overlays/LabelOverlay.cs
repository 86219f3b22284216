/*
 * Defines a templated overlay that carries a text string and a flag for mouse dragging, both
 * stored as dependency properties, and gets its look from a default style keyed to its own type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Evtetix.Cvb.Wpf.Overlays
{
    /// <summary>
    /// Represents a label that can be added as an overlay to an <see cref="Controls.ImageDisplayControl"/>.
    /// </summary>
    public class LabelOverlay : NonClippingImageOverlay
    {
        #region Protected constants

        /// <summary>
        /// A new label is fixed in place unless Movable is set to true.
        /// </summary>
        protected const bool MovableDefault = false;
        #endregion // Protected constants

        #region Public dependency properties

        /// <summary>
        /// Text is registered without metadata, so its default is null and no change callback runs
        /// when it is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text),
                typeof(string), typeof(LabelOverlay));
        public static readonly DependencyProperty MovableProperty = DependencyProperty.Register(nameof(Movable),
                typeof(bool), typeof(LabelOverlay), new PropertyMetadata(MovableDefault));
        #endregion // Public dependency properties

        #region Constructors

        static LabelOverlay()
        {
            // Overriding the default style key makes WPF look for a theme style keyed by
            // LabelOverlay instead of the style of the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelOverlay),
                    new FrameworkPropertyMetadata(typeof(LabelOverlay)));
        }

        public LabelOverlay()
        {
        }
        #endregion // Constructors

        #region Public methods
        public override void OnApplyTemplate()
        {
            // Only forwards to the base class; no template parts are looked up here.
            base.OnApplyTemplate();
        }
        #endregion // Public methods

        #region Public properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether overlay can be moved by dragging with the mouse.
        /// </summary>
        public bool Movable
        {
            get { return (bool)GetValue(MovableProperty); }
            set { SetValue(MovableProperty, value); }
        }
        #endregion // Public properties
    }
}
