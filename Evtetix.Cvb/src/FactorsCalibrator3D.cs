using System;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// The FactorsCalibrator3D class is used to calibrate the
    /// (Xu/Xf, Yv/Yf, Zw/Zf) point cloud coordinate system axes.
    /// </summary>
    public class FactorsCalibrator3D : LaserPlaneCalibrator3D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FactorsCalibrator3D"/> class.
        /// </summary>
        /// <param name="x">The x factor.</param>
        /// <param name="y">The y factor.</param>
        /// <param name="z">The z factor.</param>
        public FactorsCalibrator3D(double x, double y, double z)
            : this(new Factors3D(x, y, z)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactorsCalibrator3D"/> class.
        /// </summary>
        /// <param name="factors">The factors to generate the calibration algorithm.</param>
        public FactorsCalibrator3D(Factors3D factors)
            : this(Create(factors)) { }

        /// <summary>
        /// The public constructors arrive here with the handle already produced by Create.
        /// </summary>
        internal FactorsCalibrator3D(IntPtr handle)
            : base(handle) { }

        /// <summary>
        /// This runs inside the constructor chain before the base constructor. Throwing on a
        /// negative result means the base never receives a handle from a failed creation.
        /// </summary>
        private static IntPtr Create(Factors3D factors)
        {
            var result = CVCore3DLib.CreateFactorsCalibrator(factors, out var calibrator);
            if (result < 0)
            {
                throw SystemInfo.GetLastError();
            }
            return calibrator;
        }
    }
}
