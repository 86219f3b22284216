using System;
using System.Collections.Generic;

namespace Evtetix.Cvb.Foundation.Utilities
{
    /// <summary>
    /// Provides internal extension methods.
    /// </summary>
    internal static class InternalExtensions
    {
        /// <summary>
        /// Converts a given managed pixel list into its unmanaged representative.
        /// </summary>
        /// <remarks>
        /// The pixel list format has to be the same as returned or accepted by CVB internal functions. Use
        /// <see cref="ImgLib.CreatePixelList(int)"/> to construct the required format. <b>ATTENTION</b>: internally the
        /// data items have to be sorted after <see cref="Point2Di.Y"/> as the first key and <see cref="Point2Di.X"/> as
        /// the second one, please use the <see cref="IntegerPointSortComparer"/> for that purpose.
        /// </remarks>
        /// <returns>An <see cref="IntPtr"/> to the unmanaged data structure.</returns>
        public static IntPtr ToUnmanagedPixelList<TObject>(
            this ICollection<TObject> managedCollection,
            int pixelListDimension) where TObject : IPosition
        {
            // The caller owns the returned pixel list, because nothing here releases it.
            IntPtr unmanagedPixelListPointer = ImgLib.CreatePixelList(pixelListDimension);

            // One buffer is reused for every pixel. Only indices 0 and 1 are written, so
            // pixelListDimension must be at least 2 or the writes throw IndexOutOfRangeException.
            // With a dimension above 2, the extra entries stay 0.0 for every pixel.
            double[] doubleArray = new double[pixelListDimension];
            // Items are added in enumeration order, with no sorting or removal of duplicates. The
            // caller must sort by Y, then X, beforehand. An empty collection yields an empty list.
            foreach (IPosition item in managedCollection)
            {
                doubleArray[0] = item.X;
                doubleArray[1] = item.Y;
                ImgLib.AddPixel(unmanagedPixelListPointer, doubleArray);
            }

            return unmanagedPixelListPointer;
        }

        /// <inheritdoc cref="ToUnmanagedPixelList{TObject}(ICollection{TObject}, int)"/>
        /// <summary>
        /// The resulting handle has a dimension <c>= 2</c> with the values <c>{ X, Y }</c>.
        /// </summary>
        public static IntPtr ToUnmanagedPixelList<TObject>(
            this ICollection<TObject> managedCollection) where TObject : IPosition
        {
            // Dimension 2 exactly fits the X and Y values written per pixel.
            return managedCollection.ToUnmanagedPixelList(2);
        }
    }
}
