namespace Evtetix.Cvb
{
	namespace ShapeFinder2
	{
		/// <summary>
		/// We need a copy of the structure designed to be passed to native code
		/// </summary>
		struct SymmetryParameters
		{
			/// <summary>
			/// Layout follows the native symmetry structure; angles are in degrees.
			/// </summary>
			internal double A0, A1;			// minimal and maximal deliberable relative a rotation
			internal double R0, R1;			// minimal and maximal deliberable scale factor
			internal int ContrastMode;												// Controls the center of the relative contrast polarity
			// normal   = Center of the contrast range is in the center of the image.
			// shading = Center of the contrast range is relative to a 3x3 subwindow.
											
			internal SymmetryParameters(ValueRange<Angle> rotation, ValueRange<double> scale)
			{
				// Always 0 here; callers set ContrastMode after construction when needed.
				this.ContrastMode = 0;

				this.A0 = rotation.Min.Deg;
				this.A1 = rotation.Max.Deg;

				this.R0 = scale.Min;
				this.R1 = scale.Max;
			}
		}
	}
}
