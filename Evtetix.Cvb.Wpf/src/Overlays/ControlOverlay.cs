/*
 * Overrides the length-unit default for this overlay type to device-independent pixels, marks
 * changes as affecting the parent's arrange, and sends new values through the inherited
 * CoerceLengthUnit.
 */
using Evtetix.Cvb.Wpf.Controls;
using System.Windows;

namespace Evtetix.Cvb.Wpf.Overlays
{
    public class ControlOverlay : OverlayBase
    {
        #region constructors

        static ControlOverlay()
        {
            LengthUnitProperty.OverrideMetadata(typeof(ControlOverlay),
                new FrameworkPropertyMetadata(LengthUnit.DeviceIndependentPixel,
                    FrameworkPropertyMetadataOptions.AffectsParentArrange, null, CoerceLengthUnit));
        }

        #endregion
    }
}
