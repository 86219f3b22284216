using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Methods that extend the functionality of <see cref="Calibrator3D"/>.
    /// </summary>
    public static class Calibrator3DExtensions
    {
        /// <summary>
        /// Stores factory information from a <see cref="Calibrator3D"/> to an external file.
        /// </summary>
        /// <param name="calibrator">Calibrator object</param>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="ArgumentNullException"><paramref name="fileName"/> is <c>null</c>.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static void Save(this Calibrator3D calibrator, string fileName)
        {
            // Only null is rejected here; an empty or invalid path is left to the native call and
            // shows up as a CvbException.
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Chooses between the wide-character and narrow-character native entry points to pass
            // the file name as the platform expects.
            var r = StringUtilities.UnmanagedStringCall(
                                    () => CVMetricLib.CVMWrite3DCalibratorW(calibrator.Handle, fileName),
                                    () => CVMetricLib.CVMWrite3DCalibrator(calibrator.Handle, fileName));
            if (r < 0)
            {
                // Negative results are errors and are raised with a fixed message.
                throw CvbException.FromCvbResult(r, "Error saving calibrator");
            }
        }
    }
}
