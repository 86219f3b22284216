using System;

namespace Evtetix.Cvb {
	/// <summary>
	/// Class to represent an AT laser plane 3d calibrator
	/// </summary>
	public sealed class AtCalibrator3D : LaserPlaneCalibrator3D {
		/// <summary>
		/// Internal so that instances come from Calibrator3D.FromHandle, which picks this type for
		/// LaserPlaneAT.
		/// </summary>
		internal AtCalibrator3D(IntPtr handle) : base(handle) {}
	}
}
