/*
 * Laser plane calibrator subtype that only forwards its native handle to the base class; all
 * behaviour is inherited.
 */
using System;

namespace Evtetix.Cvb
{
   public class LaserPlaneZigZagCalibrator3D : LaserPlaneCalibrator3D
   {
      internal LaserPlaneZigZagCalibrator3D(IntPtr handle) : base(handle)
      {
      }
   }
}
