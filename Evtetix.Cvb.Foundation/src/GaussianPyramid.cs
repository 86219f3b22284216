using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Contains methods for the creation of Gaussian pyramids of images.
    /// </summary>
    public static class GaussianPyramid
    {
        /// <summary>
        /// Reduces the specified image along its width and height by factor 2.
        /// </summary>
        /// <param name="img">The image as input for the down sampling</param>
        /// <returns>The down sampled image</returns>
        public static Image Down(Image img)
        {
            // Check if img is null.
            if (img == null)
                throw new ArgumentNullException(nameof(img));
            // Check if image has been disposed.
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            // Call native image method.
            return Processing.StandardProcessingImg(img, (out IntPtr x) => FoundationLib.PyramidDownSample(img.Handle, out x));

        }

        /// <summary>
        /// Enlarges the specified image along its width and height by factor 2.
        /// </summary>
        /// <param name="img">The image as input img</param>
        /// <returns>The enlarged (up sampled image)</returns>
        public static Image Up(Image img)
        {
            // Check if img is null.
            if (img == null)
                throw new ArgumentNullException(nameof(img));
            // Check if image has been disposed.
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            // Call native image method.
            return Processing.StandardProcessingImg(img, (out IntPtr x) => FoundationLib.PyramidUpSample(img.Handle, out x));

        }
    }
}
