using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Overlays
{
    using Geometry = System.Windows.Media.Geometry; // Evtetix.Cvb.Geometry is a namespace
    /// <summary>
    /// An <see cref="ImageOverlay"/> that is not clipped to the boundaries of its parent.
    /// </summary>
    public class NonClippingImageOverlay : ImageOverlay
    {
        /// <summary>
        /// Initializes the <see cref="NonClippingImageOverlay"/> class.
        /// </summary>
        static NonClippingImageOverlay()
        {
            // Routes width and height coercion for this type through the virtual
            // CoerceOverlayWidth and CoerceOverlayHeight, so derived classes can adjust sizes by
            // overriding them.
            OverlayWidthProperty.OverrideMetadata(typeof(NonClippingImageOverlay),
                new FrameworkPropertyMetadata(0.0, null,
                    new CoerceValueCallback((d, o) =>
                        CoerceOverlaySize(d, o, Orientation.Horizontal))));

            OverlayHeightProperty.OverrideMetadata(typeof(NonClippingImageOverlay),
                new FrameworkPropertyMetadata(0.0, null,
                    new CoerceValueCallback((d, o) =>
                        CoerceOverlaySize(d, o, Orientation.Vertical))));
        }

        /// <summary>
        /// Returns a <see cref="Geometry"/> that forms the clipping area of the element.
        /// </summary>
        /// <param name="layoutSlotSize">The size of the parent element.</param>
        /// <returns>
        /// A <see cref="Geometry"/> that forms the clipping area of the element.
        /// </returns>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // A null clip lets the overlay draw beyond the slot its parent arranged it in.
            return null;
        }

        // ------------------------------------------------------------------------------
        private static object CoerceOverlaySize(DependencyObject d, object value,
            Orientation o)
        {
            // Any other object or orientation gets the proposed value back unchanged.
            if (d is NonClippingImageOverlay overlay)
            {
                if (o == Orientation.Horizontal)
                {
                    // The coerce callback receives a boxed value, so it is converted before the
                    // typed override is called.
                    return overlay.CoerceOverlayWidth(
                        Convert.ToDouble(value));
                }
                else if (o == Orientation.Vertical)
                {
                    return overlay.CoerceOverlayHeight(
                        Convert.ToDouble(value));
                }
            }
            return value;
        }

        /// <summary>
        /// Returns a coerced value for the X coordinate (or width).
        /// </summary>
        /// <param name="value">The proposed value of the active property.</param>
        /// <returns>The new value that the active property should be set to.</returns>
        protected virtual double CoerceOverlayWidth(double value)
        {
            return value;
        }

        /// <summary>
        /// Returns a coerced value for the Y coordinate (or height).
        /// </summary>
        /// <param name="value">The proposed value of the active property.</param>
        /// <returns>The new value that the active property should be set to.</returns>
        protected virtual double CoerceOverlayHeight(double value)
        {
            return value;
        }
    }
}
