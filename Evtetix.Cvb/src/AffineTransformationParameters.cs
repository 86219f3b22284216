namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents a structure of different affine transformation parameters.
	/// </summary>
	public struct AffineTransformationParameters
	{
		/// <summary>
		/// Returns the rotation angles of the affine transform
		/// </summary>
		public Point3Dd RotationAngles { get; set; }

		/// <summary>
		/// Returns the scale factor of the affine transform
		/// </summary>
		public Factors3D Scale { get; set; }

		/// <summary>
		/// Variable to solve the linear transformation xNew = [1 SYX SZX; SXY 1 SZY; SXZ SYZ 1] * x
		/// </summary>
		public double Syx { get; set; }

		/// <summary>
		/// Variable to solve the linear transformation xNew = [1 SYX SZX; SXY 1 SZY; SXZ SYZ 1] * x
		/// </summary>
		public double Syz { get; set; }

		/// <summary>
		/// Defines the inclination factor along X, which moves points "to the left" depending of their Z position.
		/// </summary>
		public double InclinationX { get; set; }

		/// <summary>
		/// Defines the inclination factor along Z.
		/// </summary>
		public double InclinationZ { get; set; }
	}
}
