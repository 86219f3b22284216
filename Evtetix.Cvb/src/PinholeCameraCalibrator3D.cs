using System;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Provides transformation of 2D image coordinates to 3D space coordinates.
    /// </summary>
    public class PinholeCameraCalibrator3D : Calibrator3D
    {
        /// <summary>
        /// Instantiates a new pinhole calibrator object.
        /// </summary>
        /// <param name="f">Focus of the pinhole camera in mm (converts the u coordinate).</param>
        /// <param name="center">Principal center of the camera in pixels (same units of measure as u).</param>
        public PinholeCameraCalibrator3D(double f, Point2Dd center)
            : this(f, f, center, 1)
        {
        }

        /// <summary>
        /// Instantiates a new pinhole calibrator object.
        /// </summary>
        /// <param name="f">Focus of the pinhole camera in mm (converts the u coordinate).</param>
        /// <param name="center">Principal center of the camera in pixels (same units of measure as u).</param>
        /// <param name="zDivisor">Scaling factor of the z value.</param>
        public PinholeCameraCalibrator3D(double f, Point2Dd center, double zDivisor)
            : this(f, f, center, zDivisor)
        {
        }

        /// <summary>
        /// Instantiates a new pinhole calibrator object.
        /// </summary>
        /// <param name="fx">Focus of the pinhole camera in mm (converts the x coordinate).</param>
        /// <param name="fy">Focus of the pinhole camera in mm (converts the y coordinate).</param>
        /// <param name="center">Principal center of the camera in pixels (same units of measure as u,v).</param>
        public PinholeCameraCalibrator3D(double fx, double fy, Point2Dd center)
            : this(Create(fx, fy, center, 1))
        {
        }

        /// <summary>
        /// Instantiates a new pinhole calibrator object.
        /// </summary>
        /// <param name="fx">Focus of the pinhole camera in mm (converts the x coordinate).</param>
        /// <param name="fy">Focus of the pinhole camera in mm (converts the y coordinate).</param>
        /// <param name="center">Principal center of the camera in pixels (same units of measure as u,v).</param>
        /// <param name="zDivisor">Scaling factor of the z value.</param>
        public PinholeCameraCalibrator3D(double fx, double fy, Point2Dd center, double zDivisor)
            : this(Create(fx, fy, center, zDivisor))
        {
        }

        /// <summary>
        /// Wraps a handle that is already created, either the one from Create or one supplied
        /// internally.
        /// </summary>
        internal PinholeCameraCalibrator3D(IntPtr handle) 
            : base(handle)
        {
        }

        /// <summary>
        /// Runs inside the constructor chain before the base constructor, so a native failure
        /// throws before any calibrator object exists. The single-focus constructors pass the same
        /// value for fx and fy, and those without zDivisor pass 1.
        /// </summary>
        private static IntPtr Create(double fx, double fy, Point2Dd center, double zDivisor)
        {
            IntPtr handle;

            // The native argument order differs from the constructors: zDivisor comes before the
            // two center coordinates.
            var result = CVCore3DLib.CreatePinholeCameraCalibrator(fx, fy, zDivisor, center.X, center.Y, out handle);
            if (result < 0) throw SystemInfo.GetLastError();

            return handle;
        }

    }
}
