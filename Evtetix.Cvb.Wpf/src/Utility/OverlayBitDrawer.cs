using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Wpf.Utility
{
    /// <summary>
    /// Draws to the overlay mask of an image, which is the lowest bit of the first plane. Set ORs
    /// that bit in, Erase ANDs it out, so the other bits of the pixels keep their values.
    /// </summary>
    internal static class OverlayBitDrawer
    {
        private const int OverlayPlane = 0;

        private static _DrawMode NativeMode(OverlayBitDrawMode mode)
        {
            return mode == OverlayBitDrawMode.Erase ? _DrawMode.And : _DrawMode.Or;
        }

        /// <summary>
        /// The value combined with the pixels: 1 to set the bit, all other bits of the plane's
        /// pixel depth to erase it (254 for 8 bit).
        /// </summary>
        private static double Intensity(ImagePlane plane, OverlayBitDrawMode mode)
        {
            return mode == OverlayBitDrawMode.Erase ? (1L << plane.DataType.BitsPerPixel) - 2 : 1.0;
        }

        public static void DrawLine(Image image, OverlayBitDrawMode mode, int thickness, Point2D p0, Point2D p1)
        {
            var plane = image.Planes[OverlayPlane];
            ImageDrawer.DrawLine(plane, Intensity(plane, mode), thickness, p0.X, p0.Y, p1.X, p1.Y, NativeMode(mode));
        }

        public static void FillEllipse(Image image, OverlayBitDrawMode mode, int centerX, int centerY, int radiusA, int radiusB)
        {
            var plane = image.Planes[OverlayPlane];
            ImageDrawer.FillEllipse(plane, Intensity(plane, mode), centerX, centerY, radiusA, radiusB, Angle.Zero, NativeMode(mode));
        }

        public static void FillRectangle(Image image, OverlayBitDrawMode mode, Rect rectangle)
        {
            var plane = image.Planes[OverlayPlane];
            ImageDrawer.FillRectangle(plane, new Area2D(rectangle), Intensity(plane, mode), NativeMode(mode));
        }

        public static void FloodFill(Image image, OverlayBitDrawMode mode, Point2D seed)
        {
            if (image.IsDisposed) throw new ObjectDisposedException(image.GetType().Name);

            Processing.StandardProcessing(() => ImgLib.FloodFillBitwise(image.Handle, OverlayPlane, seed.X, seed.Y,
                (int)NativeMode(mode), mode == OverlayBitDrawMode.Erase ? ~1 : 1));
            image.RaisePixelContentChanged();
        }
    }
}
