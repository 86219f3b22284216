using System;
namespace Evtetix.Cvb {

	/// <summary>
	/// Provides EvtetixCv.AngleMath library methods
	/// </summary>
	public static class AngleMath {

		/// <summary>
		/// Handling of absolute is application specific.
		/// The trim setting is preserved.
		/// </summary>
		public static Angle Abs(Angle a) {

			// An untrimmed 270° stays 270°, and a trimmed -90° becomes 90°.
			return Angle.FromRadians(System.Math.Abs(a.Rad), a.IsTrimmed);
		}

		/// <summary>
		/// The acos function returns the angle Θ, in radians, where cos(Θ) = d.
		/// If d is less than -1 or greater than 1, NaN would be returned.
		/// </summary>
		/// <param name="d">The d.</param>
		public static Angle Acos(double d) {

			var result = System.Math.Acos(d);
			// The inverse functions always return untrimmed angles. Acos gives [0, PI] and Asin
			// gives [-PI/2, PI/2], and NaN input yields a NaN angle.
			return Angle.FromRadians(result, false);
		}

		/// <summary>
		/// The asin function returns the angle Θ, in radians, where sin(Θ) = d
		/// If d is less than -1 or greater than 1, NaN would be returned.
		/// </summary>
		public static Angle Asin(double d) {

			var result = System.Math.Asin(d);
			return Angle.FromRadians(result, false);
		}

		/// <summary>
		/// The atan function returns the angle Θ, in radians, where tan(Θ) = d.
		/// </summary>
		public static Angle Atan(double d) {

			var result = System.Math.Atan(d);
			return Angle.FromRadians(result, false);
		}

		/// <summary>
		/// The atan2 function analyzes the asignment of the x and y variables.
		/// atan2 returns the corresponding value in the range -pi to +pi.
		/// </summary>
		public static Angle Atan2(double y, double x) {
			var result = System.Math.Atan2(y, x);
			// Atan2 covers all four quadrants: y = 1, x = -1 gives 135°. It can return -PI, which
			// the untrimmed flag leaves as it is instead of wrapping it to PI.
			return Angle.FromRadians(result, false);
		}

		/// <summary>
		/// The angle representation is published
		/// </summary>
		public static double Cos(Angle a) {

			// The trig functions use Rad directly, so the trim setting changes the result only by
			// rounding, because they are 2*PI periodic.
			return System.Math.Cos(a.Rad);
		}

		/// <summary>
		/// Calculates the hyperbolic cosine of an angle.
		/// The angle representation is published.
		///
		/// Note for users of EvtetixCv.Image:
		///	Cosh(x) has the property of
		///		 Cosh(x) == Cosh(-x)
		/// Therefore, working with AtanPhaseImage or ZigZagPhaseImage it is recommended to use the preprocessed
		/// ScaTanPhaseImage or a HyperbolicTangensGrayImage
		/// </summary>
		public static double Cosh(Angle a) {

			return System.Math.Cosh(a.Rad);
		}

		/// <summary>
		/// Determines the maximum of the angles.
		/// </summary>
		public static Angle Max(Angle a, Angle b) {

			// Compares the raw radian values, and returns a when the two are equal.
			if (b > a)
				return b;
			return a;
		}

		/// <summary>
		/// Determines the minimum of the angles.
		/// </summary>
		public static Angle Min(Angle a, Angle b) {

			if (b < a)
				return b;
			return a;
		}

		/// <summary>
		/// Returns an integer value indicating the sign of the specified angle.
		/// </summary>
		/// <returns>Returns -1 for negative angles, +1 for positive angles, and 0 for 0 angles</returns>
		public static int Sign(Angle a) {

			// Math.Sign throws ArithmeticException when Rad is NaN.
			return System.Math.Sign(a.Rad);
		}

		/// <summary>
		/// Returns the sine of the specified angle.
		/// </summary>
		/// <param name="a">An angle that is measured in radians.</param>
		public static double Sin(Angle a) {

			return System.Math.Sin(a.Rad);
		}

		/// <summary>
		/// Calculates the Hyperbolic Sine of an angle. The angle representation is published.
		/// The sinh(x) function calculates the hyperbolic sine of x.
		/// </summary>
		public static double Sinh(Angle a) {

			return System.Math.Sinh(a.Rad);
		}

		/// <summary>
		/// Calculates the tangent of a value. The angle representation is published.
		/// </summary>
		public static double Tan(Angle a) {

			// Near ±90° the result is a large finite value, because PI/2 has no exact double
			// representation.
			return System.Math.Tan(a.Rad);
		}

		/// <summary>
		/// tanh returns the hyperbolic tangent
		///
		/// Note for users of EvtetixCv.Image:
		///	The hyperbolic tangant is an allowed preprocess for image phase representation.
		/// ScaTanPhaseImage already uses the convention of the hyperbolic tangent that it considers 4*PI radians in the
		/// full scale phase, in contrast to a range of 2*PI.
		/// </summary>
		public static double Tanh(Angle a) {

			return System.Math.Tanh(a.Rad);
		}
	}
}
