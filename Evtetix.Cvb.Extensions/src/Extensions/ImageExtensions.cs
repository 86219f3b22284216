/*
 * Extension methods that render images into GDI+ bitmaps, convert this library's points,
 * rectangles and sizes to System.Drawing ones, and copy pixels into a managed array. The ToBitmap
 * overloads fill in defaults and end in the full overload, which sizes a new Bitmap and draws into
 * it through DrawingExtensions.DrawImage. ToPixelBuffer checks the pixel type and fills a pinned
 * array through a native raw-export call.
 */
namespace Evtetix.Cvb.Extensions
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using Image = Evtetix.Cvb.Image;

    /// <summary>
    /// Contains a set of functions for bitmap export and conversions to <see cref="System.Drawing"/> types.
    /// </summary>
    public static class ImageExtensions
    {
        public static double[] GetPixel(this Image img, Point location)
        {
            return img.GetPixel(location.X, location.Y);
        }

        public static Bitmap ToBitmap(this Image img, int width, int height, System.Drawing.Imaging.PixelFormat pfm, Rect sourceRect, PlaneConfiguration planes, double gain, int offset, HighBitScaleMode mode)
        {
            if (img.IsDisposed)
            {
                throw new ObjectDisposedException(img.GetType().Name);
            }
            // Zero is allowed here and means that side is derived from the source rectangle.
            if (width < 0 || height < 0)
            {
                throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, "width, height", "> 0"));
            }
            if (width == 0 && height == 0)
            {
                width = sourceRect.Width;
                height = sourceRect.Height;
            }
            else if (width == 0 && height != 0)
            {
                // Keeps the source aspect ratio: a 640 x 480 source with height 240 gives width
                // round(240 x 1.333) = 320.
                double rat = (double)sourceRect.Width / sourceRect.Height;
                width = (int)Math.Round(height * rat);
            }
            else if (width != 0 && height == 0)
            {
                // The same applies to a missing height: width 100 on a 640 x 480 source gives
                // height 75.
                double rat = (double)sourceRect.Height / sourceRect.Width;
                height = (int)Math.Round(width * rat);
            }
            Bitmap btm = new Bitmap(width, height, pfm);
            using (Graphics dc = Graphics.FromImage(btm))
            {
                // Width - 1 and height - 1 are the indices of the bitmap's last column and row.
                // The Graphics is disposed here, and the caller owns the returned Bitmap.
                dc.DrawImage(img, sourceRect, new Rect(0, 0, (width - 1), (height - 1)), planes, gain, offset, mode);
            }
            return btm;
        }

        public static Bitmap ToBitmap(this Image img, int width, int height, HighBitScaleMode mode)
        {
            // Renders the whole image into a 32bpp RGB bitmap with default planes, a gain of 1.0
            // and an offset of 0.
            return img.ToBitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb, img.Bounds, new PlaneConfiguration(img), 1.0, 0, mode);
        }

        public static Bitmap ToBitmap(this Image img, HighBitScaleMode mode)
        {
            // A width and height of zero make the bitmap the size of the image bounds.
            return img.ToBitmap(0, 0, mode);
        }

        public static Bitmap ToBitmap(this Image img)
        {
            return img.ToBitmap(HighBitScaleMode.Default);
        }

        public static PointF ToPointF(this Point2Dd pt)
        {
            return new PointF((float)pt.X, (float)pt.Y);
        }

        public static Point ToPoint(this Point2Dd pt)
        {
            // Rounds halves upward, unlike Math.Round: 2.5 becomes 3 and -2.5 becomes -2.
            return new Point((int)Math.Floor(pt.X + 0.5), (int)Math.Floor(pt.Y + 0.5));
        }

        public static Point[] ToPoints(this Point2Dd[] arr)
        {
            Point[] pts = new Point[arr.Length];
            for (int k = 0; k < arr.Length; k++)
            {
                pts[k] = ToPoint(arr[k]);
            }
            return pts;
        }

        public static PointF ToPointF(this Point2D pt)
        {
            return new PointF(pt.X, pt.Y);
        }

        public static Point ToPoint(this Point2D pt)
        {
            return new Point(pt.X, pt.Y);
        }

        public static Rectangle ToRectangle(this Rect rect)
        {
            return new Rectangle(ToPoint(rect.Location), ToSize(rect.Size));
        }

        public static Size ToSize(this Size2D size)
        {
            return new Size(size.Width, size.Height);
        }

        /// <summary>
        /// Not an extension method; it adds an integer point to a double point.
        /// </summary>
        public static Point2Dd Add(Point2Dd lhs, Point rhs)
        {
            return new Point2Dd(lhs.X + rhs.X, lhs.Y + rhs.Y);
        }

        public static TPixel[] ToPixelBuffer<TPixel>(this Image image, RawPixelBufferLayout layout) where TPixel : struct
        {
            if (image == null) { throw new ArgumentNullException("image"); }
            // One element type must fit every plane, so all planes need the same data type, and
            // TPixel must match that type's CLR type exactly.
            if (!image.Planes.DataTypesIdentical) { throw new InvalidOperationException(Properties.Messages.IdenticalPlanesRequired); }
            DataType dt = image.Planes[0].DataType;
            Type expected = dt.ClrType ?? throw new InvalidOperationException(Properties.Messages.InvalidDatatype);
            if (typeof(TPixel) != expected)
            {
                throw new InvalidOperationException(Properties.Messages.InvalidBuffertype);
            }
            long size = ImgLib.ImageToMemoryRawSize(image.Handle).ToInt64();
            // The element count is the native raw size divided by bytes per pixel: 921600 bytes at
            // 1 byte per pixel gives 921600 elements.
            TPixel[] pixels = new TPixel[size / dt.BytesPerPixel];
            // Pinning keeps the garbage collector from moving the array while native code writes
            // into it. The pin is released right after the call, before success is checked.
            GCHandle ptrObj = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            bool success = ImgLib.ImageToMemoryRaw(image.Handle, ptrObj.AddrOfPinnedObject(), new IntPtr(size), (int)layout);
            ptrObj.Free();
            if (!success)
            {
                throw new Exception(string.Format(Properties.Messages.UnableToCreateBuffer, "image"));
            }
            return pixels;
        }
    }
}
