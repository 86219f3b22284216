using System;
using System.Collections.Generic;
using Evtetix.Cvb.Geometry2D;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
	/// <summary>
	/// Provides regression methods.
	/// </summary>
	public static class Regression
	{
		/// <summary>
		/// Calculates a Circle Regression for a given set of 2D points.
		/// </summary>
		/// <param name="points"><p>Set of 2D points.</p>
		/// </param>
		/// <returns>Circle Regression.</returns>
		public static Circle Circle(System.Collections.Generic.ICollection<IPosition> points)
		{
			// The pixel list is a native object and must be released on every path, which is why
			// the finally block follows.
			var handle = PixelListConversion.FromPositions(points);
			try
			{
				double x0, y0, radius;
				int result = FoundationLib.CalculateCircleRegression(handle, out x0, out y0, out radius);
				if (result < 0)
					throw CvbException.FromCvbResult(result);
				return new Circle(new Point2Dd(x0, y0), radius);
			}
			finally
			{
				ImgLib.ReleaseObject(ref handle);
			}
		}

		/// <summary>
		/// Calculates a Ellipse Regression for a given set of 2D points.
		/// </summary>
		/// <param name="points"><p>Set of 2D points.</p>
		/// </param>
		/// <returns>Ellipse Regression.</returns>
		public static Ellipse Ellipse(System.Collections.Generic.ICollection<IPosition> points)
		{
			var handle = PixelListConversion.FromPositions(points);
			try
			{
				double x0, y0, radius, semiMinorAxis, rotation;
				int result = FoundationLib.CalculateEllipseRegression(handle, out x0, out y0, out radius, out semiMinorAxis, out rotation);
				if (result < 0)
					throw CvbException.FromCvbResult(result);
				// Rotation comes back from the native library in degrees. The second native output
				// is passed as the ellipse's first axis, next to the semi-minor axis.
				return new Ellipse(new Point2Dd(x0, y0), radius, semiMinorAxis, Angle.FromDegrees(rotation));
			}
			finally
			{
				ImgLib.ReleaseObject(ref handle);
			}
		}

		/// <summary>
		/// Calculates a Line Regression for a given set of 2D points.
		/// </summary>
		/// <param name="points"><p>Set of 2D points.</p>
		/// </param>
		/// <returns>Line Regression.</returns>
		public static Line Line(System.Collections.Generic.ICollection<IPosition> points)
		{
			var handle = PixelListConversion.FromPositions(points);
			// The line is created before the try block, so the finally block checks it for zero
			// before releasing it.
			var line = FoundationLib.CreateLine2DByRegression(handle);
			// The vector starts at zero so that finally can tell whether it was ever assigned
			// before releasing it.
			var vector = IntPtr.Zero;
			try
			{
				// A zero handle means the regression failed without returning a code, so a fixed
				// error code is used instead.
				if (line == IntPtr.Zero)
					throw CvbException.FromCvbResult(ErrorCodes.Error);

				double distance;
				int result = FoundationLib.GetLine2DOriginDistance(line, out distance);
				if (result < 0)
					throw CvbException.FromCvbResult(result);

				result = FoundationLib.GetLine2DNormalVector(line, out vector);
				if (result < 0)
					throw CvbException.FromCvbResult(result);

				double x, y;
				result = FoundationLib.GetVector2DCartesian(vector, out x, out y);
				if (result < 0)
					throw CvbException.FromCvbResult(result);
				// The line is described by its normal vector and its distance from the origin, not
				// by two points.
				return new Line(new Point2Dd(x, y), distance);
			}
			finally
			{
				// Handles are released in the reverse order of creation, and the pixel list is
				// always released last.
				if (vector != IntPtr.Zero)
					ImgLib.ReleaseObject(ref vector);
				if (line != IntPtr.Zero)
					ImgLib.ReleaseObject(ref line);
				ImgLib.ReleaseObject(ref handle);
			}
		}
	}
}
