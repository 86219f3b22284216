/*
 * Converts Cvb images for WPF display, either into a new BitmapSource built from a GDI+ Bitmap and
 * an HBITMAP, or by writing pixels into an existing WriteableBitmap's back buffer. The WriteImage
 * overloads all lead to one core method. It checks the rectangles, resamples through img.Map when
 * the source and target sizes differ, then locks the bitmap and picks a writer. Images that need
 * rescaling go through a temporary GDI+ bitmap, images with more than two planes are copied
 * through a wrapped view of the back buffer, and the rest are copied from plane 0 as grey by
 * pointer loops.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evtetix.Cvb.Extensions;

namespace Evtetix.Cvb.Wpf
{
    public static class ImageExtensions
    {
        /// <summary>
        /// Frees the GDI handle that GetHbitmap creates; without this call every conversion would
        /// leak one GDI object.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// The HBITMAP is deleted in the finally block, so it is released whether or not
        /// CreateBitmapSourceFromHBitmap succeeds.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Bitmap bmp)
        {
            var hBitmap = bmp.GetHbitmap();
            try
            {
                // Passes no palette, an empty rect (the whole bitmap) and default size options.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions()
                );
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Renders the image through ToBitmap as 32bpp RGB at the requested size, then converts it;
        /// the intermediate Bitmap is disposed as soon as the BitmapSource exists.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Image img, int width, int height, Cvb.Rect sourceRect, PlaneConfiguration planes, double gain, int offset, HighBitScaleMode mode)
        {
            using (var bmp = img.ToBitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb, sourceRect, planes, gain, offset, mode))
                return bmp.ToBitmapSource();
        }

        public static BitmapSource ToBitmapSource(this Image img, HighBitScaleMode mode)
        {
            // Goes through the width/height overload, which supplies the full image bounds, a
            // plane configuration built from img, gain 1.0 and offset 0.
            return ToBitmapSource(img, 0, 0, mode);
        }

        public static BitmapSource ToBitmapSource(this Image img)
        {
            return ToBitmapSource(img, HighBitScaleMode.Default);
        }

        public static BitmapSource ToBitmapSource(this Image img, int width, int height, HighBitScaleMode mode)
        {
            return ToBitmapSource(img, width, height, img.Bounds, new PlaneConfiguration(img), 1.0, 0, mode);
        }

        /// <summary>
        /// Gives the GDI+ format used for the temporary bitmap in WriteSpecialImage, so that its
        /// rows can be copied straight into the target; WriteImage also calls it only as a format
        /// check. Any format other than these four throws NotSupportedException.
        /// </summary>
        private static System.Drawing.Imaging.PixelFormat GetDrawingPixelFormat(this BitmapSource bm)
        {
            var fmt = bm.Format;

            if (fmt == PixelFormats.Bgr24) return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            // Bgr32 and Bgra32 both map to 32bpp ARGB, because both use four bytes per pixel in B,
            // G, R, X/A order.
            if (fmt == PixelFormats.Bgr32) return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            if (fmt == PixelFormats.Bgra32) return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            // Gray8 has no direct GDI+ counterpart here, so it is rendered as 24-bit and reduced
            // to grey afterwards.
            if (fmt == PixelFormats.Gray8) return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            throw new NotSupportedException(string.Format(Properties.Messages.ImageDataTypeNotSupported, fmt.ToString()));
        }

        private static void WriteSpecialImage(WriteableBitmap bm, Image img, Cvb.Rect sourceRect, System.Windows.Int32Rect targetRect, HighBitScaleMode mode)
        {
            // Renders the source rectangle at the target size using mode, so that high-bit data is
            // scaled down before it reaches the 8-bit target.
            using (var tmp = img.ToBitmap(targetRect.Width, targetRect.Height, bm.GetDrawingPixelFormat(), sourceRect, new PlaneConfiguration(img), 1.0, 0, mode))
            {
                // LockBits exposes Scan0 and Stride for the copy. UnlockBits runs in finally. For
                // formats other than Gray8, the locked rows are written unchanged with the
                // temporary bitmap's own stride.
                var bmpData = tmp.LockBits(new System.Drawing.Rectangle(0, 0, tmp.Width, tmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, tmp.PixelFormat);
                try
                {
                    // A Gray8 target gets the 24-bit temporary bitmap converted to 8-bit grey.
                    if (bm.Format == PixelFormats.Gray8)
                    {
                        // Treats the locked 24-bit data as a Bgr24 source and converts it to
                        // Gray8. This happens while the bits are still locked, because it reads
                        // from Scan0.
                        var gray = new FormatConvertedBitmap(System.Windows.Media.Imaging.BitmapSource.Create(tmp.Width, tmp.Height, 96, 96, PixelFormats.Bgr24, null, bmpData.Scan0, bmpData.Stride * bmpData.Height, bmpData.Stride), PixelFormats.Gray8, null, 0);
                        // The grey buffer is packed at one byte per pixel, so its stride is
                        // tmp.Width; for example, 640×480 gives 640-byte rows and 307200 bytes.
                        var pixels = new byte[tmp.Width * tmp.Height];
                        gray.CopyPixels(pixels, tmp.Width, 0);
                        bm.WritePixels(targetRect, pixels, tmp.Width, 0);
                    }
                    else
                        bm.WritePixels(targetRect, bmpData.Scan0, bmpData.Stride * bmpData.Height, bmpData.Stride);
                }
                finally
                {
                    tmp.UnlockBits(bmpData);
                }
            }
        }

        /// <summary>
        /// Copies only plane 0 as 8-bit grey into the target's pixel format. Direct pointer
        /// arithmetic is used when the plane offers linear access, and Vpat offset tables are used
        /// otherwise. An unknown target format only raises Trace.Fail and writes nothing.
        /// </summary>
        private static unsafe void WriteMono8Image(WriteableBitmap bm, Image img, Cvb.Rect sourceRect, System.Windows.Int32Rect targetRect)
        {
            var imgPlane = img.Planes[0];
            var fmt = bm.Format;

            if (imgPlane.TryGetLinearAccess(out Cvb.LinearAccessData accessData))
            {
                // xinc is the number of bytes between neighbouring pixels and yinc the number
                // between neighbouring lines; either may differ from 1 or the width.
                var xinc = accessData.XInc.ToInt32();
                var yinc = accessData.YInc.ToInt32();
                var xwidth = sourceRect.Width * xinc;
                // For example, with Left=10, Top=5, xinc=1 and yinc=640, the source starts 10+3200
                // bytes past BasePtr. pLimit lies Height lines further on, and the writers stop on
                // exact equality with it.
                var pSrc = (byte*)accessData.BasePtr.ToPointer() + sourceRect.Left * xinc + sourceRect.Top * yinc;
                var pLimit = pSrc + sourceRect.Height * yinc;

                // The target start is row Y times the back-buffer stride plus X times the bytes
                // per pixel: 1 for Gray8, 3 for Bgr24, 4 for Bgra32.
                if (fmt == PixelFormats.Gray8) WriteLinearMono8ImageGray8(pSrc, pLimit, xinc, yinc, xwidth, (byte*)bm.BackBuffer.ToPointer() + targetRect.Y * bm.BackBufferStride + targetRect.X, bm.BackBufferStride);
                else if (fmt == PixelFormats.Bgr24) WriteLinearMono8ImageBgr24(pSrc, pLimit, xinc, yinc, xwidth, (byte*)bm.BackBuffer.ToPointer() + targetRect.Y * bm.BackBufferStride + targetRect.X * 3, bm.BackBufferStride);
                else if (fmt == PixelFormats.Bgra32) WriteLinearMono8ImageBgra32(pSrc, pLimit, xinc, yinc, xwidth, (byte*)bm.BackBuffer.ToPointer() + targetRect.Y * bm.BackBufferStride + targetRect.X * 4, bm.BackBufferStride);
                else Trace.Fail("Unsupported format: " + fmt.ToString());
            }
            else
            {
                // Without linear access, pixel (x, y) sits at BasePtr + entries[y].OffsetY +
                // entries[x].OffsetX, using per-coordinate offset tables.
                var vpat = imgPlane.Vpat;
                var pSrc = (byte*)vpat.BasePtr.ToPointer();

                if (fmt == PixelFormats.Gray8) WriteNonlinearMono8ImageGray8(sourceRect, pSrc, vpat, (byte*)bm.BackBuffer.ToPointer() + targetRect.Y * bm.BackBufferStride + targetRect.X, bm.BackBufferStride);
                else if (fmt == PixelFormats.Bgr24) WriteNonlinearMono8ImageBgr24(sourceRect, pSrc, vpat, (byte*)bm.BackBuffer.ToPointer() + targetRect.Y * bm.BackBufferStride + targetRect.X * 3, bm.BackBufferStride);
                else if (fmt == PixelFormats.Bgra32) WriteNonlinearMono8ImageBgra32(sourceRect, pSrc, vpat, (byte*)bm.BackBuffer.ToPointer() + targetRect.Y * bm.BackBufferStride + targetRect.X * 4, bm.BackBufferStride);
                else Trace.Fail("Unsupported format: " + fmt.ToString());
            }
        }

        /// <summary>
        /// Spreads each grey byte into B, G and R and sets alpha to 255; for example, 0x80 becomes
        /// the uint 0xFF808080, which is stored as the bytes 80 80 80 FF on little-endian machines.
        /// </summary>
        private static unsafe void WriteLinearMono8ImageBgra32(byte* pLineSrc, byte* pLineEndSrc, int xIncSrc, int yIncSrc, int lineOffsetSrc, byte* pLineTgt, int yIncTgt)
        {
            // Both loops end on pointer equality, so the row end and pLineEndSrc must be exact
            // multiples of xIncSrc and yIncSrc from the start; the caller computes them that way.
            while (pLineSrc != pLineEndSrc)
            {
                byte* pSrc = pLineSrc;
                byte* pLineSrcEnd = pLineSrc + lineOffsetSrc;
                uint* pTgt = (uint*)pLineTgt;

                while (pSrc != pLineSrcEnd)
                {
                    uint val = *pSrc;
                    *pTgt = val | (val << 8) | (val << 16) | 0xff000000;
                    pSrc += xIncSrc;
                    pTgt++;
                }
                pLineSrc += yIncSrc;
                pLineTgt += yIncTgt;
            }
        }

        /// <summary>
        /// Writes three identical bytes per pixel; the target pointer advances by three while the
        /// source advances by xIncSrc.
        /// </summary>
        private static unsafe void WriteLinearMono8ImageBgr24(byte* pLineSrc, byte* pLineEndSrc, int xIncSrc, int yIncSrc, int lineOffsetSrc, byte* pLineTgt, int yIncTgt)
        {
            while (pLineSrc != pLineEndSrc)
            {
                byte* pSrc = pLineSrc;
                byte* pLineSrcEnd = pLineSrc + lineOffsetSrc;
                byte* pTgt = pLineTgt;

                while (pSrc != pLineSrcEnd)
                {
                    byte val = *pSrc;
                    *pTgt++ = val;
                    *pTgt++ = val;
                    *pTgt++ = val;
                    pSrc += xIncSrc;
                }
                pLineSrc += yIncSrc;
                pLineTgt += yIncTgt;
            }
        }

        /// <summary>
        /// Copies one byte per pixel and gathers strided source pixels into a packed target row.
        /// </summary>
        private static unsafe void WriteLinearMono8ImageGray8(byte* pLineSrc, byte* pLineEndSrc, int xIncSrc, int yIncSrc, int lineOffsetSrc, byte* pLineTgt, int yIncTgt)
        {
            while (pLineSrc != pLineEndSrc)
            {
                byte* pSrc = pLineSrc;
                byte* pLineSrcEnd = pLineSrc + lineOffsetSrc;
                byte* pTgt = pLineTgt;

                while (pSrc != pLineSrcEnd)
                {
                    *pTgt = *pSrc;
                    pSrc += xIncSrc;
                    pTgt++;
                }
                pLineSrc += yIncSrc;
                pLineTgt += yIncTgt;
            }
        }

        /// <summary>
        /// The loops include Right and Bottom, matching the range check in WriteImage, which treats
        /// them as the last valid coordinates.
        /// </summary>
        private static unsafe void WriteNonlinearMono8ImageBgra32(Cvb.Rect sourceRect, byte* pBaseSrc, Cvb.Vpat vpat, byte* pLineTgt, int yIncTgt)
        {
            var entries = (Cvb.Vpat.Entry*)vpat.VpatPtr;

            for (int y = sourceRect.Top; y <= sourceRect.Bottom; y++)
            {
                // The tables are indexed by absolute source coordinates, so the source rectangle's
                // offset comes from the entries and not from the starting pointer.
                byte* lineSrc = pBaseSrc + entries[y].OffsetY.ToInt64();
                uint* pTgt = (uint*)pLineTgt;

                for (int x = sourceRect.Left; x <= sourceRect.Right; x++)
                {
                    uint val = lineSrc[entries[x].OffsetX.ToInt64()];
                    *pTgt = val | (val << 8) | (val << 16) | 0xff000000;
                    pTgt++;
                }
                pLineTgt += yIncTgt;
            }
        }

        private static unsafe void WriteNonlinearMono8ImageBgr24(Cvb.Rect sourceRect, byte* pBaseSrc, Cvb.Vpat vpat, byte* pLineTgt, int yIncTgt)
        {
            var entries = (Cvb.Vpat.Entry*)vpat.VpatPtr;

            for (int y = sourceRect.Top; y <= sourceRect.Bottom; y++)
            {
                byte* lineSrc = pBaseSrc + entries[y].OffsetY.ToInt64();
                byte* pTgt = pLineTgt;

                for (int x = sourceRect.Left; x <= sourceRect.Right; x++)
                {
                    byte val = lineSrc[entries[x].OffsetX.ToInt64()];
                    *pTgt++ = val;
                    *pTgt++ = val;
                    *pTgt++ = val;
                }
                pLineTgt += yIncTgt;
            }
        }

        private static unsafe void WriteNonlinearMono8ImageGray8(Cvb.Rect sourceRect, byte* pBaseSrc, Cvb.Vpat vpat, byte* pLineTgt, int yIncTgt)
        {
            var entries = (Cvb.Vpat.Entry*)vpat.VpatPtr;

            for (int y = sourceRect.Top; y <= sourceRect.Bottom; y++)
            {
                byte* lineSrc = pBaseSrc + entries[y].OffsetY.ToInt64();
                byte* pTgt = pLineTgt;

                for (int x = sourceRect.Left; x <= sourceRect.Right; x++)
                {
                    *pTgt = lineSrc[entries[x].OffsetX.ToInt64()];
                    pTgt++;
                }
                pLineTgt += yIncTgt;
            }
        }

        /// <summary>
        /// Wraps the back buffer as an 8-bit BGR image whose pixel step is the bitmap's bytes per
        /// pixel. CopyTo then copies sourceRect to the target position. The wrapper is disposed
        /// afterwards, but the memory still belongs to bm.
        /// </summary>
        private static unsafe void WriteColor8Image(WriteableBitmap bm, Image img, Cvb.Rect sourceRect, System.Windows.Int32Rect targetRect)
        {
            // Map destination rectangle to WriteableBitmap
            using (var imgTarget = WrappedImage.FromBgrPixels(bm.BackBuffer, bm.BackBufferStride * bm.PixelHeight, bm.PixelWidth, bm.PixelHeight, PixelDataType.UInt, 8, bm.Format.BitsPerPixel / 8, bm.BackBufferStride, 1))
                img.CopyTo(imgTarget, sourceRect, new Point2D(targetRect.X, targetRect.Y));

            // Make all written pixels opaque, since the format of the bitmap is usually BGR32, not BGRA32
            if (bm.Format.Masks.Count == 4)
            {
                // lineLength is the byte span of one target row; for example, Width=100 gives 400
                // bytes. pLast lies Height strides below the first target row, and the loop sets
                // byte 3 of each pixel to 255.
                var stride = bm.BackBufferStride;
                var lineLength = targetRect.Width * 4;
                var p = (byte*)bm.BackBuffer.ToPointer() + targetRect.Y * stride + targetRect.X * 4;
                var pLast = p + targetRect.Height * stride;

                while (p != pLast)
                {
                    for (var px = p; px != p + lineLength; px += 4)
                        px[3] = 0xff;

                    p += stride;
                }
            }
        }

        /// <summary>
        /// Checks the arguments, resamples if needed, and then writes with the bitmap locked. Right
        /// and Bottom must lie inside the image and the bitmap, otherwise
        /// ArgumentOutOfRangeException is thrown.
        /// </summary>
        public static void WriteImage(this WriteableBitmap bm, Image img, Cvb.Rect sourceRect, Cvb.Rect targetRect, HighBitScaleMode mode)
        {
            if (img == null) throw new ArgumentNullException("img");
            // Throws NotSupportedException for an unusable bitmap format before any locking or
            // copying.
            GetDrawingPixelFormat(bm); // just to throw exception if the bitmap format is not supported

            // Check rectangles
            if (sourceRect.Left < 0 || sourceRect.Top < 0 || sourceRect.Right >= img.Width || sourceRect.Bottom >= img.Height)
                throw new ArgumentOutOfRangeException("sourceRect");

            if (targetRect.Left < 0 || targetRect.Top < 0 || targetRect.Right >= bm.PixelWidth || targetRect.Bottom >= bm.PixelHeight)
                throw new ArgumentOutOfRangeException("targetRect");

            // If sourceRect and targetRect don't have the same size, initialize a zoom/scale access to the source image
            if (sourceRect.Width != targetRect.Width || sourceRect.Height != targetRect.Height)
            {
                // Map yields a source of exactly the target size, so the recursive call takes the
                // equal-size branch; the mapped image is disposed after writing.
                using (var imgZoomed = img.Map(sourceRect, new Size2D(targetRect.Width, targetRect.Height)))
                    WriteImage(bm, imgZoomed, imgZoomed.Bounds, targetRect, mode);
            }
            else
            {
                // The back buffer may only be written while locked. Unlock runs in finally, so an
                // exception never leaves the bitmap locked.
                bm.Lock();

                // Map destination rectangle to WriteableBitmap
                var tgtRect = new System.Windows.Int32Rect(targetRect.Left, targetRect.Top, targetRect.Width, targetRect.Height);

                // IsSpecial is tested first, so images that are not 8-bit or that carry overlays
                // never reach the byte-based copy paths. More than two planes means a colour copy;
                // otherwise plane 0 is copied as grey. AddDirtyRect runs before Unlock so WPF
                // redraws the written area.
                try
                {
                    // Copy mapped format to WriteableBitmap
                    if (img.IsSpecial()) WriteSpecialImage(bm, img, sourceRect, tgtRect, mode);
                    else if (img.Planes.Count > 2) WriteColor8Image(bm, img, sourceRect, tgtRect);
                    else WriteMono8Image(bm, img, sourceRect, tgtRect);

                    // Mark area as written
                    bm.AddDirtyRect(tgtRect);
                }
                finally
                {
                    bm.Unlock();
                }
            }
        }

        public static bool IsSpecial(this Image img)
        {
            if (img == null) throw new ArgumentNullException("img");

            // Direct conversion to WriteableBitmap means:
            // Has overlay, or multiple planes and not all have the same data type
            // or plane is not 8 bits per pixel (bit depth must be rescaled)

            var dtype = img.Planes[0].DataType;
            // For example, a 12-bit unsigned mono plane has BitsPerPixel 12 > 8, so it counts as
            // special and is rescaled through ToBitmap with the chosen mode. Only plane 0's type
            // is checked for depth; DataTypesIdentical covers the other planes.
            return img.HasOverlayMask || !img.Planes.DataTypesIdentical || dtype.BitsPerPixel > 8 || !dtype.IsUnsignedInteger;
        }

        public static void WriteImage(this WriteableBitmap bm, Image img, System.Windows.Int32Rect sourceRect, System.Windows.Int32Rect targetRect, HighBitScaleMode mode)
        {
            // Converts each Int32Rect's X, Y, Width and Height into a Cvb.Rect from its position
            // and size.
            WriteImage(bm,
                img,
                new Cvb.Rect(new Cvb.Point2D(sourceRect.X, sourceRect.Y), new Cvb.Size2D(sourceRect.Width, sourceRect.Height)),
                new Cvb.Rect(new Cvb.Point2D(targetRect.X, targetRect.Y), new Cvb.Size2D(targetRect.Width, targetRect.Height)), mode);
        }

        public static void WriteImage(this WriteableBitmap bm, Image img, Cvb.Rect sourceRect, HighBitScaleMode mode)
        {
            // The target is the whole bitmap, so a source rectangle of a different size is scaled
            // to the bitmap's pixel size.
            WriteImage(bm, img, sourceRect, new Cvb.Rect(Cvb.Point2D.Empty, new Cvb.Size2D(bm.PixelWidth, bm.PixelHeight)), mode);
        }

        public static void WriteImage(this WriteableBitmap bm, Image img, System.Windows.Int32Rect sourceRect, HighBitScaleMode mode)
        {
            WriteImage(bm, img,
                new Cvb.Rect(new Cvb.Point2D(sourceRect.X, sourceRect.Y), new Cvb.Size2D(sourceRect.Width, sourceRect.Height)), mode);
        }

        public static void WriteImage(this WriteableBitmap bm, Image img, HighBitScaleMode mode)
        {
            // Writes the full image into the full bitmap, resampling if their sizes differ.
            WriteImage(bm, img, img.Bounds, mode);
        }
    }
}
