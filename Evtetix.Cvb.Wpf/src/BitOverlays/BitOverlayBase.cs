using System;
using System.Windows;
using System.Windows.Input;
using Evtetix.Cvb.Geometry2D;
using Evtetix.Cvb.Imaging;
using Evtetix.Cvb.Wpf.Controls;
using Evtetix.Cvb.Wpf.ImageEditorTools;
using Evtetix.Cvb.Wpf.Utility;

namespace Evtetix.Cvb.Wpf.BitOverlays
{
    /// <summary>
    /// Abstract base class for bit overlay editor tools.
    /// </summary>
    public abstract class BitOverlayBase : ImageEditorToolBase
    {
        /// <summary>
        /// Gets or sets how the bits are drawn to the overlay mask, defaults to <see cref="OverlayBitDrawMode.Set"/>.
        /// </summary>
        public OverlayBitDrawMode DrawMode
        {
            get { return (OverlayBitDrawMode)GetValue(DrawModeProperty); }
            set { SetValue(DrawModeProperty, value); }
        }
        public static readonly DependencyProperty DrawModeProperty = DependencyProperty.Register("DrawMode",
            typeof(OverlayBitDrawMode), typeof(BitOverlayBase), new PropertyMetadata(OverlayBitDrawMode.Set));

        /// <summary>
        /// Gets whether the tool can draw to the overlay mask.
        /// </summary>
        public bool CanDraw => (bool)GetValue(CanDrawProperty);

        private static readonly DependencyPropertyKey CanDrawKey = DependencyProperty.RegisterReadOnly("CanDraw",
            typeof(bool), typeof(BitOverlayBase), new PropertyMetadata(false, OnCanDrawChanged, CoerceCanDraw));
        public static readonly DependencyProperty CanDrawProperty = CanDrawKey.DependencyProperty;

        /// <summary>
        /// Drawing is possible only when the parent editor has an image that carries an overlay
        /// mask. A null ParentEditor throws despite the null-conditional check.
        /// </summary>
        private static object CoerceCanDraw(DependencyObject d, object baseValue)
        {
            var overlay = d as BitOverlayBase;
            return overlay?.ParentEditor.Image != null
                && overlay.ParentEditor.Image.HasOverlayMask;
        }

        private static void OnCanDrawChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cursor depends on CanDraw, so it has to be coerced again whenever CanDraw
            // changes.
            d.CoerceValue(ToolCursorProperty);
        }

        protected static object CoerceToolCursor(DependencyObject d, object baseValue)
        {
            var overlay = d as BitOverlayBase;
            // Shows the arrow whenever drawing is impossible, whatever cursor a subclass chose.
            if (overlay == null || !overlay.CanDraw)
            {
                return Cursors.Arrow;
            }
            return baseValue;
        }

        static BitOverlayBase()
        {
            ToolCursorProperty.OverrideMetadata(typeof(BitOverlayBase),
                new PropertyMetadata(Cursors.Cross, null, CoerceToolCursor));
        }

        /// <summary>
        /// Creates a new <see cref="BitOverlayBase"/>.
        /// </summary>
        /// <param name="editor">The parent image editor the tool will attach itself to.</param>
        protected BitOverlayBase(ImageEditor editor)
            : base(editor)
        {
            ParentImageChanged += (sender, e) =>
                {
                    // The image, and with it the overlay mask, can change at any time, so
                    // availability is checked again.
                    CoerceValue(CanDrawProperty);
                };

            AddHandler(LoadedEvent, (RoutedEventHandler)((sender, e) =>
                {
                    // The coercion callbacks need the parent editor to be available, so both
                    // values are recomputed on load.
                    CoerceValue(CanDrawProperty);
                    CoerceValue(ToolCursorProperty);
                }), true);
        }

        /// <summary>
        /// Gets the image coordinates for the current position of the mouse.
        /// </summary>
        /// <param name="e">The mouse event the position is in relation to.</param>
        /// <returns>The current position in image coordinates.</returns>
        protected Point GetImagePosition(MouseEventArgs e)
        {
            Point position = ParentEditor.TranslatePointToImage(e.GetPosition(ParentEditor));
            // Floors rather than truncates so that negative fractions map to the pixel on their
            // left or above, and every point within a pixel maps to its corner.
            position.X = Math.Floor(position.X);
            position.Y = Math.Floor(position.Y);
            return position;
        }
    }
}
