using System;
using System.Diagnostics;

namespace Evtetix.Cvb {

	/// <summary>
	/// Signed (optionally trimmed) angle
	/// </summary>
	public struct Angle : IComparable<Angle> {

		/// <summary>
		/// Angle zero
		/// </summary>
		public static readonly Angle Zero = new Angle();

		/// <summary>
		/// Without an explicit flag, angles stay untrimmed: FromDegrees(270) keeps 270°.
		/// </summary>
		internal const bool TrimDefault = false;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double _rad; // value in rad, trimmed range: (-PI PI]

		private bool _trim;

		/// <summary>
		/// Initializes an Angle with 0
		/// </summary>
		public Angle(bool trim) {
			// A struct constructor must assign every field. Angle.Zero uses the parameterless form
			// instead, which gives 0 and untrimmed.
			_rad = 0;
			_trim = trim;
		}

		/// <summary>
		/// Gets an angle instance directly from a degrees scale value
		/// </summary>
		/// <param name="deg">The degrees scale value</param>
		/// <param name="trim">if set to <c>true</c> the angle gets trimmed to the range (-180° 180°].</param>
		/// <returns>An angle instance</returns>
		public static Angle FromDegrees(double deg, bool trim) {
			var result = new Angle(trim);
			result.Deg = deg;
			return result;
		}

		/// <summary>
		/// Gets an angle instance directly from a degrees scale value
		/// </summary>
		/// <param name="deg">The degrees scale value</param>
		/// <returns>An angle instance</returns>
		public static Angle FromDegrees(double deg) {
			return FromDegrees(deg, TrimDefault);
		}

		/// <summary>
		/// Gets an angle instance directly from a radians scale value
		/// </summary>
		/// <param name="rad">The radians scale value</param>
		/// <param name="trim">if set to <c>true</c> the angle gets trimmed to the range (-PI PI].</param>
		/// <returns>An angle instance</returns>
		public static Angle FromRadians(double rad, bool trim) {
			var result = new Angle(trim);
			result.Rad = rad;
			return result;
		}

		/// <summary>
		/// Gets an angle instance directly from a radians scale value
		/// </summary>
		/// <param name="rad">The radians scale value</param>
		/// <returns>An angle instance</returns>
		public static Angle FromRadians(double rad) {
			return FromRadians(rad, TrimDefault);
		}

		/// <summary>
		/// Implements the operators "<" using angular relation
		/// </summary>
		/// <remarks>Equal items are not smaller</remarks>
		public static bool operator <(Angle lhs, Angle rhs) {
			// Comparison uses the raw radian values, not the angular distance. Untrimmed 350° is
			// greater than 10°, while the trimmed equivalent, -10°, is smaller.
			return lhs.Rad < rhs.Rad;
		}

		/// <summary>
		/// Implements the operators ">" using angular relation (only use either <, or "==" and ">")
		/// </summary>
		/// <remarks>Equal items are not greater</remarks>
		public static bool operator >(Angle lhs, Angle rhs) {
			return lhs.Rad > rhs.Rad;
		}

		/// <summary>
		/// Calculates the sum of angles. Trim is only preserved if the angles are both trimmed.
		/// </summary>
		public static Angle operator +(Angle lhs, Angle rhs) {
			// The sum is trimmed only if both operands are. Trimmed 170° plus trimmed 20° gives
			// -170°, but if either operand is untrimmed the result is 190°.
			return FromRadians(lhs.Rad + rhs.Rad, lhs.IsTrimmed && rhs.IsTrimmed);
		}

		/// <summary>
		/// Calculates the difference of angles. Trim is only preserved if the angles are both trimmed.
		/// </summary>
		public static Angle operator -(Angle lhs, Angle rhs) {
			return FromRadians(lhs.Rad - rhs.Rad, lhs.IsTrimmed && rhs.IsTrimmed);
		}
		/// <summary>
		/// Scales an angle.
		/// </summary>
		public static Angle operator *(double lhs, Angle rhs) {
			return FromRadians(rhs.Rad * lhs, rhs.IsTrimmed);
		}

		/// <summary>
		/// Devides an angle equally.
		/// </summary>
		public static Angle operator /(Angle lhs, double rhs) {
			return FromRadians(lhs.Rad / rhs, lhs.IsTrimmed);
		}

		/// <summary>
		/// Scales an angle.
		/// </summary>
		public static Angle operator *(Angle lhs, double rhs) {
			return rhs * lhs;
		}

		/// <summary>
		/// Compares two angles
		/// </summary>
		public static bool operator ==(Angle lhs, Angle rhs) {
			// The trim flag is not compared, and there is no wrapping, so untrimmed 360° and 0°
			// are not equal.
			return lhs.Rad == rhs.Rad; // floating point equality is implied to complete theoretical sets
		}

		/// <summary>
		/// Compares two angles
		/// </summary>
		public static bool operator !=(Angle lhs, Angle rhs) {
			return !(lhs == rhs);
		}

		/// <summary>
		/// Gets a descriptive string of the angle in degrees
		/// </summary>
		public override string ToString() {
			// The output is rounded to at most three decimals and uses the current culture's
			// separator, so 12.34567° becomes "12.346°".
			return string.Format("{0}°", Deg.ToString("0.###"));
		}

		/// <summary>
		/// Returns a value indicating equality of the angles
		/// </summary>
		public override bool Equals(object obj) {
			if (!(obj is Angle)) return false;

			return this == (Angle)obj;
		}

		/// <summary>
		/// Gets the angles hash code
		/// </summary>
		public override int GetHashCode() {
			// The hash uses only Rad, matching ==, which also ignores the trim flag.
			return Rad.GetHashCode();
		}

		/// <summary>
		/// Trims value to 2PI range
		/// </summary>
		private void Trim() {
			// Wraps by whole turns into (-PI, PI]. For example, 450° becomes 90° and -180° becomes
			// 180°. The value is first reduced modulo 2*PI, infinities become NaN, and
			// NaN passes through unchanged.
			if (!_trim) return;

			_rad %= 2.0 * System.Math.PI;
			while (_rad > System.Math.PI) _rad -= 2.0 * System.Math.PI;
			while (_rad <= -System.Math.PI) _rad += 2.0 * System.Math.PI;
		}

		/// <summary>
		/// Gets or sets the angle in (trimmed) degrees (-180° 180°]
		/// </summary>
		public double Deg {
			get { return _rad * 180.0 / System.Math.PI; }
			set {
				_rad = value * System.Math.PI / 180;
				Trim();
			}
		}

		/// <summary>
		/// Gets or sets the angle in (trimmed) radians (-PI PI]
		/// </summary>
		public double Rad {
			get { return _rad; }
			set {
				_rad = value;
				Trim();
			}
		}

		/// <summary>
		/// Gets a value indicating whether the angle is trimmed
		/// </summary>
		/// <remarks>Set this in the constructor</remarks>
		public bool IsTrimmed {
			get { return _trim; }
			// Switching trimming on wraps the current value at once. Switching it off later does
			// not bring back the value from before the wrap.
			set {
				_trim = value;
				Trim();
			}
		}

		/// <summary>
		/// Compares this angle with another angle
		/// </summary>
		public int CompareTo(Angle other) {
			if (this < other) return -1;
			if (this > other) return 1;

			// Returns 0 exactly when neither < nor > holds on Rad, which matches == for ordinary
			// numbers.
			return 0; // needs to be consistent with implementation of Equals
		}
	}
}
