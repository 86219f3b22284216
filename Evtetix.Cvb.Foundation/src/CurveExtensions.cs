using System;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Methods that extend the functionality of curve.
    /// </summary>
    public static class CurveExtensions
    {
        /// <summary>
        /// Calculates the size of the area enclosed by start, end point of the curve together with its connecting straight line.
        /// The area represents a segment of the circle, where the inner area of the triangular part is added or subtracted
        /// according to the sign of the size.
        /// </summary>
        /// <param name="curve">The array of points of the curve.</param>
        /// <returns>The size of the area segment of the circle.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="curve"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Curve must contain at least 2 points.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static unsafe double EnclosedArea(this Point2Dd[] curve)
        {
            if (curve == null)
            {
                throw new ArgumentNullException(nameof(curve));
            }

            // At least two points are needed for a start and an end point; one point throws before
            // the native call.
            if (curve.Length < 2)
            {
                throw new ArgumentException("Curve must contain at least 2 points", nameof(curve));
            }

            double value;

            fixed (Point2Dd* curvePtr = curve)
            {
                var r = FoundationLib.CalculateEnclosedArea((IntPtr)curvePtr, curve.Length, out value);
                if (r < 0)
                {
                    SystemInfo.ThrowLastError();
                }
            }

            // The value is signed; the sign follows the side of the chord the curve runs on.
            return value;
        }
    }
}
