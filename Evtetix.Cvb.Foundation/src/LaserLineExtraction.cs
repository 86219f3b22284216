using System;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Functions for extracting the laser line from a gray image and calculating the range values along the line.
    /// </summary>
    public static class LaserLineExtraction
    {
        /// <summary>
        /// Extracts the range line from a mono image without a height calibrator and calculates a range map. Sub-pixel precision is provided.
        /// Additionally, the intensity of each range value can be calculated.
        /// The range map is of the same data type (double 64bit or float 32bit) as the range values.
        /// </summary>
        /// <param name="monoImage">Input image (8, 10, 12, 14 or 16 bit, mono image).</param>
        /// <param name="extractionParams">An instance of <see cref="LineExtractionParameters"/>.</param>
        /// <param name="lineOut">line number in the output image and intensity image where the results are to be written to.</param>
        /// <param name="rangeMap">Output image (double 64 bit or float 32 bit, mono image) where the range values are stored. Range values are of the same data type as the range map.</param>
        /// <exception cref="ArgumentNullException"><paramref name="monoImage"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="rangeMap"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="monoImage"/> has more than one plane.</exception>
        /// <exception cref="ArgumentException"><paramref name="monoImage"/> and <paramref name="rangeMap"/> do not have the same width.</exception>
        /// <exception cref="ArgumentException"><paramref name="rangeMap"/> has more than one plane.</exception>
        /// <exception cref="ArgumentException">Data type of <paramref name="rangeMap"/> is not valid.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Memory for line to be calculated is not allocated in <paramref name="rangeMap"/>.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static void ExtractLaserLineFromMonoImage(Image monoImage, LineExtractionParameters extractionParams, int lineOut, Image rangeMap)
        {
            // Forwards with no intensity image, so only the range map is written.
            ExtractLaserLineFromMonoImage(monoImage, extractionParams, lineOut, rangeMap, (Image)null);
        }

        /// <summary>
        /// Extracts the range line from a mono image without a height calibrator and calculates a range map. Sub-pixel precision is provided.
        /// Additionally, the intensity of each range value can be calculated.
        /// The range map is of the same data type (double 64bit or float 32bit) as the range values.
        /// </summary>
        /// <param name="monoImage">Input image (8, 10, 12, 14 or 16 bit, mono image).</param>
        /// <param name="extractionParams">An instance of <see cref="LineExtractionParameters"/>.</param>
        /// <param name="lineOut">Line number in the output image and intensity image where the results are to be written to.</param>
        /// <param name="rangeMap">Output image (double 64 bit or float 32 bit, mono image) where the range values are stored. Range values are of the same data type as the range map.</param>
        /// <param name="intensityImage">Output image (double 64 bit or float 32 bit, mono image) where the intensity values are stored. Intensity values are of the same data type as the intensity image.</param>
        /// <exception cref="ArgumentNullException"><paramref name="monoImage"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="rangeMap"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="monoImage"/> has more than one plane.</exception>
        /// <exception cref="ArgumentException"><paramref name="monoImage"/> and <paramref name="rangeMap"/> do not have the same width.</exception>
        /// <exception cref="ArgumentException"><paramref name="rangeMap"/> has more than one plane.</exception>
        /// <exception cref="ArgumentException"><paramref name="monoImage"/> and <paramref name="intensityImage"/> do not have the same width.</exception>
        /// <exception cref="ArgumentException"><paramref name="intensityImage"/> has more than one plane.</exception>
        /// <exception cref="ArgumentException">Data type of <paramref name="rangeMap"/> is not valid.</exception>
        /// <exception cref="ArgumentException">Data type of <paramref name="intensityImage"/> is not valid.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Memory for line to be calculated is not allocated in <paramref name="rangeMap"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Memory for line to be calculated is not allocated in <paramref name="intensityImage"/>.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static void ExtractLaserLineFromMonoImage(Image monoImage, LineExtractionParameters extractionParams,
            int lineOut, Image rangeMap, Image intensityImage)
        {
            if (monoImage == null)
            {
                throw new ArgumentNullException(nameof(monoImage));
            }

            // Only more than one plane is rejected; the bit depth of the input is not checked
            // here.
            if (monoImage.Planes.Count > 1)
            {
                throw new ArgumentException($"{nameof(monoImage)} is not a mono image with one plane", nameof(monoImage));
            }

            if (rangeMap == null)
            {
                throw new ArgumentNullException(nameof(rangeMap));
            }

            // The width is compared before the plane checks; each input column gives one range
            // value.
            if (rangeMap.Width != monoImage.Width)
            {
                throw new ArgumentException($"{nameof(monoImage)} and {nameof(rangeMap)} must have the same width");
            }

            if (rangeMap.Planes.Count > 1)
            {
                throw new ArgumentException($"{nameof(rangeMap)} has more than one plane", nameof(rangeMap));
            }

            // Only 32-bit or 64-bit float range maps are accepted; any integer type throws.
            if (rangeMap.Planes[0].DataType != DataTypes.Float32Bpp && rangeMap.Planes[0].DataType != DataTypes.Float64Bpp)
            {
                throw new ArgumentException($"Data type of {nameof(rangeMap)} must be float or double", nameof(rangeMap));
            }

            // lineOut must be a valid row, 0 to Height - 1, e.g. 0..479 for a height of 480.
            if (rangeMap.Height <= lineOut || lineOut < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rangeMap), "Memory for line to be calculated is not allocated in rangeMap");
            }

            // The intensity image is optional; when given, it must pass the same width, plane,
            // type and row checks as the range map.
            if (intensityImage != null)
            {
                if (intensityImage.Width != monoImage.Width)
                {
                    throw new ArgumentException($"{nameof(monoImage)} and {nameof(intensityImage)} must have the same width");
                }

                if (intensityImage.Planes.Count > 1)
                {
                    throw new ArgumentException($"{nameof(intensityImage)} has more than one plane", nameof(intensityImage));
                }

                if (intensityImage.Planes[0].DataType != DataTypes.Float32Bpp &&
                    intensityImage.Planes[0].DataType != DataTypes.Float64Bpp)
                {
                    throw new ArgumentException($"Data type of {nameof(intensityImage)} must be float or double", nameof(intensityImage));
                }

                // The intensity image can have a different height than the range map, so the row
                // is checked against each image.
                if (intensityImage.Height <= lineOut || lineOut < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(lineOut), "Memory for line to be calculated is not allocated in intensityImage");
                }
            }

            // A null intensity image is passed as IntPtr.Zero, so the native code skips the
            // intensity output.
            int result = CVMetricLib.ExtractLaserLineFromMonoImage(monoImage.Handle, extractionParams, lineOut, rangeMap.Handle,
                intensityImage == null ? IntPtr.Zero : intensityImage.Handle);
            if (result < 0)
            {
                // Negative results are errors; the rest count as success.
                SystemInfo.ThrowLastError();
            }
        }
    }
}
