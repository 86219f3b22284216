using System;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents a set of rotation angles alpha, beta and gamma around the Euler three rotation axes (x-axis, y-axis, z-axis)
	/// or the three axes roll, pitch, yaw
	/// </summary>
	public readonly struct RotationAngles3D
	{
		#region Constructors

		/// <summary>
		/// Constructs a new instance out of the three angles.
		/// Alpha, Beta and gamma are the angles around the three axes x, y und z.
		/// </summary>
		public RotationAngles3D(Angle alpha, Angle beta, Angle gamma)
		{
			// Built from three angles, Roll, Pitch and Yaw hold exactly the same values as Alpha,
			// Beta and Gamma.
			Alpha = alpha;
			Beta = beta;
			Gamma = gamma;

			Roll = alpha;
			Pitch = beta;
			Yaw = gamma;
		}

		/// <summary>
		/// Constructs a new instance and calculates the rotation angles from the passed matrix.
		/// </summary>
		/// <param name="matrix">The matrix to calculate the rotation angles from.</param>
		/// <exception cref="CvbException">If the rotation angles cannot be calculated from the passed matrix.</exception>
		public unsafe RotationAngles3D(Matrix3D matrix)
		{
			double alpha, beta, gamma;
			// matrix is a by-value copy on the stack, so its address can be taken without pinning;
			// the pointer is valid only during these calls.
			var reval = CVCore3DLib.RotationAnglesFromRotationMatrix(new IntPtr(&matrix), out alpha, out beta, out gamma);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, "Error creating Rotation angles from matrix");
			}

			// The native call returns degrees.
			Alpha = Angle.FromDegrees(alpha);
			Beta = Angle.FromDegrees(beta);
			Gamma = Angle.FromDegrees(gamma);

			double roll, pitch, yaw;
			// Roll, pitch and yaw come from a second native call on the same matrix, so here they
			// may differ from Alpha, Beta and Gamma.
			reval = CVCore3DLib.RollPitchYawFromRotationMatrix(new IntPtr(&matrix), out roll, out pitch, out yaw);
			if (reval < 0)
			{
				throw CvbException.FromCvbResult(reval, "Error creating Rotation angles from matrix");
			}

			Roll = Angle.FromDegrees(roll);
			Pitch = Angle.FromDegrees(pitch);
			Yaw = Angle.FromDegrees(yaw);

		}

		#endregion

		#region Fields and Properties

		/// <summary>
		/// Returns the angle around the x-axis (or their call "Roll").
		/// </summary>
		public Angle Alpha { get; }

		/// <summary>
		/// Returns the angle around the y-axis (or their call "Pitch").
		/// </summary>
		public Angle Beta { get; }

		/// <summary>
		/// Returns the angle around the z-axis (or their call "Yaw").
		/// </summary>
		public Angle Gamma { get; }

		/// <summary>
		/// Returns the angle around the x-axis (or their call "Alpha").
		/// </summary>
		public Angle Roll { get; }

		/// <summary>
		/// Returns the angle around the y-axis (or their call "Beta").
		/// </summary>
		public Angle Pitch { get; }

		/// <summary>
		/// Returns the angle around the z-axis (or their call "Gamma").
		/// </summary>
		public Angle Yaw { get; }

		#endregion
	}
}
