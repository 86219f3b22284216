using Evtetix.Cvb.Foundation.Properties;
using System;

using System.IO;

using Evtetix.Cvb.Runtime.InteropServices;

using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// This class provides functions to create and analyze calibration patterns.
    /// </summary>
    /// <example>
    /// This sample creates a A4 checkerboard image that can be used for extracting the calibration points using
    /// <see cref="ExtractCalibrationLists"/>.
    /// <code>
    /// using (Image image = CalibrationPattern.Create(CalibrationPatternStyle.CheckerboardCorner,  CalibrationPatternContrast.BlackOnWhite,
    ///     CalibrationPatternFormat.A4, CalibrationPatternOrientation.Portrait, 9, 12, 10, 10, 100))
    /// {
    ///     // Store the result image.
    ///     VisualDebugger.StoreImage(image);
    /// }
    /// </code>
    /// </example>
    public static class CalibrationPattern
    {
        /// <summary>
        /// This function creates a calibration pattern.
        /// </summary>
        /// <example>
        /// This sample creates a A4 checkerboard image that can be used for extracting the calibration points using
        /// <see cref="ExtractCalibrationLists"/>.
        /// <code>
        /// using (Image image = CalibrationPattern.Create(CalibrationPatternStyle.CheckerboardCorner,  CalibrationPatternContrast.BlackOnWhite,
        ///     CalibrationPatternFormat.A4, CalibrationPatternOrientation.Portrait, 9, 12, 10, 10, 100))
        /// {
        ///     // Store the result image.
        ///     VisualDebugger.StoreImage(image);
        /// }
        /// </code>
        /// </example>
        /// <param name="style">Pattern style.</param>
        /// <param name="contrast">Desired contrast of the pattern.</param>
        /// <param name="width">Width of the resulting image.</param>
        /// <param name="height">Height of the resulting image.</param>
        /// <param name="numColumns">Number of columns in the pattern.</param>
        /// <param name="numRows">Number of rows in the pattern.</param>
        /// <returns>Mono8 image containing calibration pattern.</returns>
        public static Image Create(
                CalibrationPatternStyle style,
                CalibrationPatternContrast contrast,
                int width,
                int height,
                int numColumns,
                int numRows)
        {
            // No source image exists, so this uses StandardProcessing and wraps the returned
            // handle with Image.FromHandle, rather than using StandardProcessingImg as Transform2D
            // does. The native argument order is width, height, columns, rows, style, contrast.
            // This differs from the public parameter order, where style and contrast come first,
            // so the two lists must not be aligned by position.
            return Image.FromHandle(StandardProcessing((out IntPtr img) =>
                FoundationLib.CreateCalibrationPattern(
                    width,
                    height,
                    numColumns,
                    numRows,
                    (int)style,
                    (int)contrast,
                    out img)));
        }

        /// <summary>
        /// This function creates a calibration pattern.
        /// </summary>
        /// <example>
        /// This sample creates a A4 checkerboard image that can be used for extracting the calibration points using
        /// <see cref="ExtractCalibrationLists"/>.
        /// <code>
        /// using (Image image = CalibrationPattern.Create(CalibrationPatternStyle.CheckerboardCorner,  CalibrationPatternContrast.BlackOnWhite,
        ///     CalibrationPatternFormat.A4, CalibrationPatternOrientation.Portrait, 9, 12, 10, 10, 100))
        /// {
        ///     // Store the result image.
        ///     VisualDebugger.StoreImage(image);
        /// }
        /// </code>
        /// </example>
        /// <param name="style">Pattern style.</param>
        /// <param name="contrast">Desired contrast of the pattern.</param>
        /// <param name="paperSize">Paper size of resulting image.</param>
        /// <param name="orientation">Orientation of resulting image.</param>
        /// <param name="numColumns">Number of columns in the pattern.</param>
        /// <param name="numRows">Number of rows in the pattern.</param>
        /// <param name="horizontalBorder">Horizontal border width in mm.</param>
        /// <param name="verticalBorder">Vertical border width in mm.</param>
        /// <param name="dpi">Resolution in dpi.</param>
        /// <returns>Mono8 image containing calibration pattern.</returns>
        public static Image Create(
                CalibrationPatternStyle style,
                CalibrationPatternContrast contrast,
                CalibrationPatternFormat paperSize,
                CalibrationPatternOrientation orientation,
                int numColumns,
                int numRows,
                double horizontalBorder,
                double verticalBorder,
                int dpi)
        {
            // Only A4 and Letter have native entry points. Every other value, including integers
            // cast to CalibrationPatternFormat, falls through to the default branch.
            switch (paperSize)
            {
                case CalibrationPatternFormat.A4:
                    // Orientation is reduced to a single flag that is true only for Landscape.
                    // Portrait and any undefined orientation value both produce false and
                    // therefore the non-landscape layout. The border widths are in millimetres and
                    // dpi sets the pixel resolution of the page.
                    return Image.FromHandle(StandardProcessing((out IntPtr img) => FoundationLib.CreateCalibrationPatternA4(
                        numColumns,
                        numRows,
                        horizontalBorder,
                        verticalBorder,
                        dpi,
                        orientation == CalibrationPatternOrientation.Landscape,
                        (int)style,
                        (int)contrast,
                        out img)));

                // These arguments match the A4 branch one for one; only the native entry point
                // differs. A parameter added to one branch has to be added to the other as well.
                case CalibrationPatternFormat.Letter:
                    return Image.FromHandle(StandardProcessing((out IntPtr img) => FoundationLib.CreateCalibrationPatternLetter(
                        numColumns,
                        numRows,
                        horizontalBorder,
                        verticalBorder,
                        dpi,
                        orientation == CalibrationPatternOrientation.Landscape,
                        (int)style,
                        (int)contrast,
                        out img)));

                // The message shows the rejected value as its integer, because an undefined enum
                // value has no name, and lists the supported names. This gives "[A4, Letter]".
                default:
                    throw new ArgumentException(
                        string.Format(Messages.UnsupportedValue, (int)paperSize,
                            string.Format("[{0}, {1}]", CalibrationPatternFormat.A4.ToString(), CalibrationPatternFormat.Letter.ToString())),
                        nameof(paperSize));
            }
        }

        /// <summary>
        /// This function analyzes a calibration pattern image and constructs two pixel lists that contain the calibration points.
        /// </summary>
        /// <remarks>
        /// This function is useful to extract the corresponding calibration points of an image of a calibration pattern. According
        /// to the selected <paramref name="style"/> the calibration pattern is analyzed for all control points. These control
        /// points are the checkerboard corners or circle centers respectively. After analyzing the calibration pattern two pixel lists
        /// are create and filled: one with the reference control points and one with the corresponding control points.
        /// 
        /// The pixel lists can then be used for calibrating a camera or to rectify the image taken from the calibration pattern. For
        /// more information how camera canebration works look for the library <i>ImgCal</i>. Some basic information can be found under
        /// 'Theory > Image geometry' in <a href="ImgProc_TUTORIAL.pdf">ImgProc_TUTORIAL.pdf</a>. 
        /// </remarks>
        /// <example>
        /// This sample show how to extract the corresponding control points of a distorted checkerboard image created by
        /// <see cref="CalibrationPattern.Create(CalibrationPatternStyle, CalibrationPatternContrast, CalibrationPatternFormat, CalibrationPatternOrientation, int, int, double, double, int)"/>.
        /// 
        /// <code>
        /// FileInfo info = new FileInfo("../../../../Images/calPattern_CheckerBoard_Distorted.bmp");
        /// Image calPatternImage = Image.FromFile(info.FullName);
        /// ImagePlane monoPlane = calPatternImage.GetPlane("Mono8");
        /// 
        /// ExtractCalibrationLists(monoPlane, out Point2Dd[] originalPixels, out Point2Dd[] transformedPixels, CalibrationPatternStyle.CheckerboardCorner);
        /// </code>
        /// </example>
        /// <param name="plane">An input image plane containing an image of the calibration pattern.</param>
        /// <param name="style">Pattern style.</param>
        /// <param name="contrast">The contrast of the pattern.</param>
        /// <param name="gridSpacing">The spacing in the scanning grid.</param>
        /// <param name="minContrast">Minimum contrast of a corner.</param>
        /// <param name="maxRatio">Scaling factor for the unsharp mask.</param>
        /// <param name="originalPixels">The constructed pixel list containing the reference calibration points (including at least 4x4 points).</param>
        /// <param name="transformedPixels">The constructed pixel list containing the corresponding calibration points.</param>
        public static void ExtractCalibrationLists(
                ImagePlane plane,
                CalibrationPatternStyle style,
                CalibrationPatternContrast contrast,
                int gridSpacing,
                int minContrast,
                double maxRatio,
                out Point2Dd[] originalPixels,
                out Point2Dd[] transformedPixels)
        {
            // The area of interest defaults to the full bounds of the plane's parent image, so the
            // whole image is scanned for control points.
            ExtractCalibrationLists(plane, new Area2D(plane.Parent.Bounds), style, contrast, gridSpacing, minContrast, maxRatio, out originalPixels, out transformedPixels);
        }

        /// <summary>
        /// This function analyzes a calibration pattern image and constructs two pixel lists that contain the calibration points.
        /// </summary>
        /// <remarks>
        /// This function is useful to extract the corresponding calibration points of an image of a calibration pattern. According
        /// to the selected <paramref name="style"/> the calibration pattern is analyzed for all control points. These control
        /// points are the checkerboard corners or circle centers respectively. After analyzing the calibration pattern two pixel lists
        /// are create and filled: one with the reference control points and one with the corresponding control points.
        /// 
        /// The pixel lists can then be used for calibrating a camera or to rectify the image taken from the calibration pattern. For
        /// more information how camera canebration works look for the library <i>ImgCal</i>. Some basic information can be found under
        /// 'Theory > Image geometry' in <a href="ImgProc_TUTORIAL.pdf">ImgProc_TUTORIAL.pdf</a>. 
        /// </remarks>
        /// <example>
        /// This sample show how to extract the corresponding control points of a distorted checkerboard image created by
        /// <see cref="CalibrationPattern.Create(CalibrationPatternStyle, CalibrationPatternContrast, CalibrationPatternFormat, CalibrationPatternOrientation, int, int, double, double, int)"/>.
        /// 
        /// <code>
        /// FileInfo info = new FileInfo("../../../../Images/calPattern_CheckerBoard_Distorted.bmp");
        /// Image calPatternImage = Image.FromFile(info.FullName);
        /// ImagePlane monoPlane = calPatternImage.GetPlane("Mono8");
        /// 
        /// ExtractCalibrationLists(monoPlane, new Area2D(monoPlane.Parent.Bounds), out Point2Dd[] originalPixels, out Point2Dd[] transformedPixels, CalibrationPatternStyle.CheckerboardCorner);
        /// </code>
        /// </example>
        /// <param name="plane">An input image plane containing an image of the calibration pattern.</param>
        /// <param name="aoi">Parameter specifies an area of interest within the input plane.</param>
        /// <param name="style">Pattern style.</param>
        /// <param name="contrast">>The contrast of the pattern.</param>
        /// <param name="gridSpacing">The spacing in the scanning grid.</param>
        /// <param name="minContrast">Minimum contrast of a corner.</param>
        /// <param name="maxRatio">Scaling factor for the unsharp mask.</param>
        /// <param name="originalPixels">The constructed pixel list containing the reference calibration points (including at least 4x4 points).</param>
        /// <param name="transformedPixels">The constructed pixel list containing the corresponding calibration points.</param>
        public static void ExtractCalibrationLists(
                ImagePlane plane,
                Area2D aoi,
                CalibrationPatternStyle style,
                CalibrationPatternContrast contrast,
                int gridSpacing,
                int minContrast,
                double maxRatio,
                out Point2Dd[] originalPixels,
                out Point2Dd[] transformedPixels)
        {
            // The parent's native handle is used below. The disposal check therefore raises a
            // managed ObjectDisposedException named after the parent's type before any native call
            // sees a stale handle.
            if (plane.Parent.IsDisposed)
            {
                throw new ObjectDisposedException(plane.Parent.GetType().Name);
            }

            // Both handles start at IntPtr.Zero because the finally block reads them. C# requires
            // them to be definitely assigned there even if StandardProcessing throws before
            // writing its out parameters.
            IntPtr referencePointpixel = IntPtr.Zero;
            IntPtr correspondingPointpixel = IntPtr.Zero;

            try
            {
                // The first out handle of the native call becomes the reference list and the
                // second becomes the corresponding list. Swapping them would exchange
                // originalPixels and transformedPixels.
                StandardProcessing((out IntPtr x, out IntPtr y)
                    => FoundationLib.GetCalibrationLists(
                        plane.Parent.Handle,
                        plane.Plane,
                        (int)style,
                        (int)contrast,
                        aoi,
                        gridSpacing,
                        minContrast,
                        maxRatio,
                        out x,
                        out y), out referencePointpixel, out correspondingPointpixel);

                // Both lists are read here, inside the try block, before the finally block
                // releases the native handles. Any later access to the pixel lists must also
                // happen before that release.
                originalPixels = PixelListConversion.ToPoints(referencePointpixel);
                transformedPixels = PixelListConversion.ToPoints(correspondingPointpixel);
            }
            finally
            {
                // The native lists are released on success and on failure alike, so they never
                // outlive this call. The handles are passed by ref so the release call can update
                // the local variables.
                ImgLib.ReleaseObject(ref referencePointpixel);
                ImgLib.ReleaseObject(ref correspondingPointpixel);
            }
        }
    }
}
