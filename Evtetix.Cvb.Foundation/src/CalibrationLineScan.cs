using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Evtetix.Cvb.Geometry2D;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// A result of <see cref="CalibrationLineScan.CreateLineScanCalibration"/>.
    /// </summary>
    public readonly struct LineScanCalibrator
    {
        /// <summary>
        /// The <see cref="NonLinearTransformation"/> of the calibration.
        /// </summary>
        public NonLinearTransformation Transformation { get; }

        /// <summary>
        /// The pixelsize of the calibration.
        /// </summary>
        public double PixelSize { get; }

        /// <summary>
        /// Mean distance between transformed edge and stripe center.
        /// </summary>
        public double MeanError { get; }

        /// <summary>
        /// Standard deviation of the calibration result.
        /// </summary>
        public double StandardDeviation { get; }

        /// <summary>
        /// Returns an instance of <see cref="LineScanCalibrator"/>.
        /// </summary>
        /// <param name="transformation">The <see cref="NonLinearTransformation"/> of the calibration.</param>
        /// <param name="pixelSize">The pixelsize of the calibration.</param>
        /// <param name="meanError">Mean distance between transformed edge and stripe center.</param>
        /// <param name="standardDeviation">Standard deviation of the calibration result.</param>
        public LineScanCalibrator(NonLinearTransformation transformation, double pixelSize, double meanError, double standardDeviation) =>
            (Transformation, PixelSize, MeanError, StandardDeviation) = (transformation, pixelSize, meanError, standardDeviation);
    }

    /// <summary>
    /// Used for camera calibration of line scan line cameras.
    /// </summary>
    public class CalibrationLineScan
    {
        /// <summary>
        /// Calculates two calibration points from an caibration pattern in an image.
        /// These points provide the required information to calculate the correct pixel size in direction of the camera movement.
        /// The marks are expected to be rather rectangular. If the marks are round the calculation may be wrong. 
        /// </summary>
        /// <param name="imagePlane">Image plane with the calibration pattern.</param>
        /// <param name="aoi">AOI on the image with the calibration pattern.</param>
        /// <param name="contrast">Specifies whether the calibration pattern is dark on a bright background or vice versa.</param>
        /// <param name="minContrast">Defines the minimum deflection required to detect that a pixel is still part of the line.</param>
        /// <param name="pointSizeRange">The pointSizeRange defines a range that is used to filter valid marks for the calibration.</param>
        /// <param name="scanDirection">The direction in which the line scan camera is moving.</param>
        /// <returns>
        /// An array of two points on success. null on error.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">Thrown if the image plane's parent image was already disposed.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static Point2Dd[] CalculateTwoPointsForCalibrationOfMovement(ImagePlane imagePlane, Area2D aoi, CalibrationPatternContrast contrast, int minContrast, ValueRange<double> pointSizeRange, ScanDirection scanDirection)
        {
            // Checked first so a disposed parent image raises ObjectDisposedException instead of
            // passing a dead handle to native code.
            if (imagePlane.Parent.IsDisposed)
            {
                throw new ObjectDisposedException(imagePlane.Parent.GetType().Name);
            }

            // The two out arguments write straight into the array slots, so the array must exist
            // with length 2 before the call.
            Point2Dd[] result = new Point2Dd[2];
            // Negative results are errors; zero and positive results count as success and the
            // points are returned.
            int r = FoundationLib.GetTwoPointsForCalibrationOfMovement(imagePlane.Parent.Handle, imagePlane.Plane, aoi, contrast,
                minContrast, pointSizeRange.Min, pointSizeRange.Max, scanDirection, out result[0], out result[1]);
            if (r < 0)
            {
                throw CvbException.FromCvbResult(r);
            }

            return result;
        }

        /// <summary>
        /// Calculates a <see cref="LineScanCalibrator"/> used in line scan calibration.
        /// </summary>
        /// <param name="calibrationPoint1">The first of two Point2Ds obtained through <see cref="CalculateTwoPointsForCalibrationOfMovement"/>.</param>
        /// <param name="calibrationPoint2">The <see cref="calibrationPoint1"/> second of two Point2Ds obtained through <see cref="CalculateTwoPointsForCalibrationOfMovement"/>.</param>
        /// <param name="referenceDistanceCalibrationPoints">The distance traveled between <see cref="calibrationPoint1"/> and <see cref="calibrationPoint2"/> in mm.</param>
        /// <param name="edgeDetectionResult">the <see cref="EdgeDetectionResult"/> obtained through <see cref="AdvEdgeDetection.LineDetection"/>.</param>
        /// <param name="referenceWidthStripes">The width between the dark stripes of the calibration pattern in mm.</param>
        /// <param name="configuration">Configurations for a <see cref="LineScanCalibrator"/></param>
        /// <returns>A <see cref="LineScanCalibrator"/> consisting of the NonLinearTransformation, PixelSize, MeanError and StandardDeviation.</returns>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        [SuppressMessage("Style", "IDE0002:Simplify Member Access", Justification = "Disambiguate from EdgeDetectionResult Method")]
        public static unsafe LineScanCalibrator CreateLineScanCalibration(Point2Dd calibrationPoint1, Point2Dd calibrationPoint2, double referenceDistanceCalibrationPoints, EdgeDetectionResult edgeDetectionResult, double referenceWidthStripes, LineScanCalibrationConfiguration configuration)
        {
            // All four outputs are filled by the native call and are only read after it reported
            // success.
            IntPtr transformation;
            double pixelSize;
            double medianError;
            double standardDeviation;

            // Pinning keeps the managed arrays from moving while native code reads them through
            // raw pointers; the pointers are only valid inside this block.
            fixed (int* scanLineIndices = edgeDetectionResult.ScanLineIndices)
            fixed (double* edgeIndices = edgeDetectionResult.EdgeIndices)
            {
                // Built inside the pinned block but passed by value, so it needs no pinning
                // itself.
                LineScanCalibrationConfigurationInternal internalStruct = configuration.ToInternalStruct();
                // NumProfiles and NumEdgesPerProfile tell native code how far to read; they must
                // match the array lengths (edges = profiles * edges per profile), because nothing
                // here checks them.
                var r = FoundationLib.CreateLineScanCalibration(calibrationPoint1, calibrationPoint2, referenceDistanceCalibrationPoints,
                (IntPtr)scanLineIndices, (IntPtr)edgeIndices, edgeDetectionResult.NumProfiles, edgeDetectionResult.NumEdgesPerProfile, referenceWidthStripes,
                internalStruct, out transformation, out pixelSize, out medianError, out standardDeviation);
                if (r < 0)
                {
                    throw CvbException.FromCvbResult(r);
                }
            }
            // The native transformation handle is handed to the NonLinearTransformation wrapper;
            // it is only created when the call succeeded.
            return new LineScanCalibrator(new NonLinearTransformation(transformation), pixelSize, medianError, standardDeviation);
        }
    }
}
