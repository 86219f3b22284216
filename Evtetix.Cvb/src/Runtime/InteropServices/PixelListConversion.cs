using System;
using System.Collections.Generic;

using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Provides conversion routines from an <see cref="Image"/> to a <see cref="IPixelList"/>
    /// and vice versa.
    /// </summary>
    public static class PixelListConversion
    {
        /// <summary>
        /// Converts a pixel list handle to a managed array.
        /// </summary>
        /// <param name="pl">Native pixel list handle.</param>
        /// <returns>Managed array with pixel data of type <see cref="LocalMaximum"/>.</returns>
        public static LocalMaximum[] ToLocalMaxima(IntPtr pl)
        {
            // A zero handle yields null, not an empty array.
            if (pl == IntPtr.Zero)
            {
                return null;
            }

            int dim = ImgLib.PixelListDimension(pl);

            // we need at least three additional values for each local maximum
            if (dim < 3)
            {
                // Every entry must carry at least three values; a list with fewer is rejected
                // before any entry is read.
                throw new InvalidOperationException(string.Format(Messages.InsufficientData, "creation of local maxima"));
            }

            int count = ImgLib.PixelListCount(pl);
            var result = new LocalMaximum[count];

            // gets the meta information (height, width and value) about the current local maximum
            double[] arr = new double[dim];

            for (int i = 0; i < count; i++)
            {
                // The same buffer is refilled for every entry, so it holds only the values of
                // entry i when the constructor runs.
                ImgLib.ListPixelEx(pl, i, arr);
                result[i] = new LocalMaximum(arr);
            }

            return result;
        }

        /// <summary>
        /// Converts a pixel list handle to a managed array.
        /// </summary>
        /// <param name="pl">Native pixel list handle.</param>
        /// <returns>Managed array with pixel data of type <see cref="Point2Dd"/>.</returns>
        public static Point2Dd[] ToPoints(IntPtr pl)
        {
            if (pl == IntPtr.Zero)
            {
                return null;
            }

            var result = new Point2Dd[ImgLib.PixelListCount(pl)];
            // Unlike ToLocalMaxima, the dimension is not checked here; the buffer is simply sized
            // to whatever the list reports.
            double[] arr = new double[ImgLib.PixelListDimension(pl)];

            for (int i = 0; i < result.Length; i++)
            {
                ImgLib.ListPixelEx(pl, i, arr);
                result[i] = new Point2Dd(arr);
            }

            return result;
        }

        /// <summary>
        /// Converts a collection of coordinates to a native pixel list handle.
        /// </summary>
        /// <param name="pixels">Coordinates to convert.</param>
        /// <returns>Native pixel list handle.</returns>
        public static IntPtr FromPositions(ICollection<IPosition> pixels)
        {
            if (pixels == null)
            {
                throw new ArgumentNullException("pixels");
            }

            // The new list is two-dimensional, with X at index 0 and Y at index 1. The caller owns
            // the returned handle and releases it with ReleaseNativeHandle. An empty collection
            // still yields a new list with no entries.
            var pl = ImgLib.CreatePixelList(2);
            double[] arr = new double[2];

            foreach (var pxl in pixels)
            {
                arr[0] = pxl.X;
                arr[1] = pxl.Y;
                ImgLib.AddPixel(pl, arr);
            }

            return pl;
        }

        /// <summary>
        /// Releases an pixel-list object.
        /// </summary>
        /// <param name="handle">Native pixel list handle.</param>
        public static void ReleaseNativeHandle(IntPtr handle)
        {
            // The handle is a by-value parameter, so zeroing it through the ref argument never
            // reaches the caller's variable. The caller must not use its copy afterwards.
            ImgLib.ReleaseObject(ref handle);
        }
    }
}
