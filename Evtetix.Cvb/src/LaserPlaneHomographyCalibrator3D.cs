/*
 * Laser plane calibrator subtype that adds nothing beyond its type and only forwards its handle to
 * the base class.
 */
using System;

namespace Evtetix.Cvb
{
   public class LaserPlaneHomographyCalibrator3D : LaserPlaneCalibrator3D
   {
      internal LaserPlaneHomographyCalibrator3D(IntPtr handle) : base(handle)
      {
      }
   }
}
