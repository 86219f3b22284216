/*
 * Calibrator wrapper that exposes a laser plane inclination correction stored in the native
 * calibrator. The constructor reads the sensor settings and a Y factor once and keeps them as
 * read-only values, while the correction property reads or writes the native object on every
 * access.
 */
using System;

namespace Evtetix.Cvb
{
   public class LaserPlaneCalibrator3D : Calibrator3D
   {
      /// <summary>
      /// Native result code that the getter treats as an absent entry, which triggers a fallback
      /// instead of an exception.
      /// </summary>
      private const int EntryNotFound = -2147483602;

      internal LaserPlaneCalibrator3D(IntPtr handle) : base(handle)
      {
         double yFactor = 1.0;
         var result = CVCore3DLib.CalibratorGetSettings(handle, out SensorSettings settings, out yFactor);
         SensorSettings = settings;
         YFactor = yFactor;        
      }

      public Tuple<AffineMatrix3D?, AffineTransformationParameters?> CorrectionOfLaserPlaneInclination
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(GetType().Name);

            var result = CVCore3DLib.CalibratorGetCorrectionOfLaserPlaneInclinationParameters(Handle,
               out AffineMatrix3D value, out AffineTransformationParameters offsets);
            // Tries the matrix-plus-offsets entry first, then the matrix alone. If neither exists
            // the result is (null, null), and a matrix-only entry yields (matrix, null); any other
            // negative code throws.
            if (result == EntryNotFound)
            {
               result = CVCore3DLib.CalibratorGetCorrectionOfLaserPlaneInclination(Handle, out value);
               if (result == EntryNotFound)
                  return Tuple.Create<AffineMatrix3D?, AffineTransformationParameters?>(null, null);
               else if (result < 0)
                  throw CvbException.FromCvbResult(result, "Error getting correction of laser plane inclination");
               return Tuple.Create<AffineMatrix3D?, AffineTransformationParameters?>(value, null);
            }
            else if (result < 0)
               throw CvbException.FromCvbResult(result, "Error getting correction of laser plane inclination");

            return Tuple.Create<AffineMatrix3D?, AffineTransformationParameters?>(value, offsets);
         }
         set
         {
            if (IsDisposed)
               throw new ObjectDisposedException(GetType().Name);

            int result;
            // Without offsets only the matrix is written. In both branches a null Item1 is written
            // as AffineMatrix3D.Identity.
            if(!value.Item2.HasValue)
               result = CVCore3DLib.CalibratorSetCorrectionOfLaserPlaneInclination(Handle,
                  value.Item1.HasValue ? value.Item1.Value : AffineMatrix3D.Identity);
            else
               result = CVCore3DLib.CalibratorSetCorrectionOfLaserPlaneInclinationParameters(Handle,
                  value.Item1.HasValue ? value.Item1.Value : AffineMatrix3D.Identity, value.Item2.Value);

            if (result < 0)
               throw CvbException.FromCvbResult(result, "Error setting correction of laser plane inclination");
         }
      }

      public SensorSettings SensorSettings { get; }
      public double YFactor { get; }
   }
}
