using System;
using System.Windows;
using System.Windows.Input;
using Evtetix.Cvb.Imaging;
using Evtetix.Cvb.Wpf.Controls;
using Evtetix.Cvb.Wpf.ImageEditorTools;
using Evtetix.Cvb.Wpf.Utility;

namespace Evtetix.Cvb.Wpf.BitOverlays
{
    /// <summary>
    /// A tool that draws bits to the image overlay mask using flood fill when clicked.
    /// </summary>
    public class FillBitOverlay : BitOverlayBase
    {
        static FillBitOverlay()
        {
            ToolCursorProperty.OverrideMetadata(typeof(FillBitOverlay),
                new PropertyMetadata(Cursors.Cross, null, CoerceToolCursor));
        }

        /// <summary>
        /// Creates a new <see cref="FillBitOverlay"/>.
        /// </summary>
        /// <param name="editor">The parent image editor the tool will attach itself to.</param>
        public FillBitOverlay(ImageEditor editor)
            : base(editor)
        {
            AddHandler(LoadedEvent, new RoutedEventHandler((sender, e) =>
                {
                    ParentEditor.MouseDown += ParentEditor_MouseDown;
                }), true);

            AddHandler(UnloadedEvent, new RoutedEventHandler((sender, e) =>
                {
                    ParentEditor.MouseDown -= ParentEditor_MouseDown;
                }), true);
        }

        private void ParentEditor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CanDraw && e.ChangedButton == MouseButton.Left && e.OriginalSource is DisplayCanvas)
            {
                Point position = GetImagePosition(e);
                if (ParentEditor.Image.Bounds.Contains(position))
                {
                    // Fills the region around the clicked pixel. Modifier keys are not checked,
                    // and the event is never marked handled.
                    OverlayBitDrawer.FloodFill(ParentEditor.Image, DrawMode, new Point2D((int)position.X, (int)position.Y));
                }
            }
        }
    }
}
