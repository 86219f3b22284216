using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Configuration for <see cref="CalibrationLineScan.CreateLineScanCalibration"/>.
    /// </summary>
    public class LineScanCalibrationConfiguration
    {
        /// <summary>
        /// The maximal number of iterations for the non-linear optimization.
        /// </summary>
        public int MaxIterations { get; set; }

        /// <summary>
        /// The degree of the non-linear transformation.
        /// </summary>
        public int PolyDegree { get; set; }

        /// <summary>
        /// The maximal distance between two consecutive iteration steps to achieve convergence.
        /// </summary>
        public double Tolerance { get; set; }

        /// <summary>
        /// The scan direction.
        /// </summary>
        public ScanDirection ScanDirection { get; set; }

        /// <summary>
        /// Additional configuration for pre-deined pixel sizes.
        /// </summary>
        public PreDefinedPixelSizeMode PreDefinedPixelSizeMode { get; set; }

        /// <summary>
        /// The pixel size in mm. Only used when <see cref="PreDefinedPixelSizeMode"/> is set to <see cref="PreDefinedPixelSizeMode.PixelSizeIsPredefined"/>
        /// </summary>
        public double PixelSize { get; set; }

        /// <summary>
        /// Returns an instance of <see cref="LineScanCalibrationConfiguration"/>.
        /// </summary>
        public LineScanCalibrationConfiguration()
        {
            // Defaults: 50 iterations, polynomial degree 3, tolerance 1e-6, scan along Y, no
            // predefined pixel size, 1.0 mm pixel size.
            MaxIterations = 50;
            PolyDegree = 3;
            Tolerance = 0.000001;
            ScanDirection = ScanDirection.Y;
            PreDefinedPixelSizeMode = PreDefinedPixelSizeMode.DoNotUse;
            // Only read when the predefined pixel size mode is active; 1.0 keeps the field defined
            // otherwise.
            PixelSize = 1.0; 
        }

        /// <summary>
        /// The casts to uint do not check range, so a negative MaxIterations or PolyDegree wraps to
        /// a large unsigned value, e.g. -1 becomes 4294967295.
        /// </summary>
        internal LineScanCalibrationConfigurationInternal ToInternalStruct()
        {
            return new LineScanCalibrationConfigurationInternal()
            {
                MaxIterations = (uint)MaxIterations,
                PolyDegree = (uint)PolyDegree,
                Tolerance = Tolerance,
                ScanDirection = ScanDirection,
                PreDefinedPixelSizeMode = PreDefinedPixelSizeMode,
                PixelSize = PixelSize
            };
        }
    }

    /// <summary>
    /// Sequential layout fixes field order for the native call; reordering these properties changes
    /// the memory layout the library reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LineScanCalibrationConfigurationInternal
    {
        public uint MaxIterations { get; set; }
        public uint PolyDegree { get; set; }
        public double Tolerance { get; set; }
        public ScanDirection ScanDirection { get; set; }
        public PreDefinedPixelSizeMode PreDefinedPixelSizeMode { get; set; }
        public double PixelSize { get; set; }
    }
}
