using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents sensor settings such as reverse, offsets, and scaling
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct SensorSettings
	{
		#region Constructors



		/// <summary>
		/// Constructs a new instance out of the passed values.
		/// </summary>
		/// <param name="rangeScale">Scales the range value. Multiply rangeScale with the range value to get range in meter</param>
		/// <param name="pixelPosition">Define whether the origin (0, 0) is the image center or the image's top-left corner</param>
		/// <param name="pixelsMirrored">Define whether the pixel and the OMU coordinates systems are mirrored or not</param>
		/// <param name="sensorRoi">Defines the ROI that was used to acquire the data</param>
		/// <param name="resolutionReduction">The resolution reduction relative to the full camera resolution.</param>
		public SensorSettings(double rangeScale,
			SensorPixelPosition pixelPosition,
			SensorPixelsMirrored pixelsMirrored,
			Rect sensorRoi,
			Point2Dd resolutionReduction)
		{
			// Size must match the field offsets. The last field starts at offset 36, so a total of
			// 52 leaves 16 bytes for ResolutionReduction.
			Size = 52;
			_rangeScale = rangeScale;
			_pixelPosition = pixelPosition;
			_pixelsMirrored = pixelsMirrored;
			// The ROI is stored as four separate ints at offsets 20 to 32, not as a Rect, so the
			// layout stays fixed.
			_offsetLeft = sensorRoi.Left;
			_offsetTop = sensorRoi.Top;
			_width = sensorRoi.Width;
			_height = sensorRoi.Height;
			_resolutionReduction = resolutionReduction;

			// Every field must be assigned before these checks, because they call instance members
			// on the struct. An all-zero ROI, as in Default, is accepted only when neither axis is
			// mirrored.
			if (SensorRoi.Left == 0 && SensorRoi.Top == 0 && SensorRoi.Width == 0 && SensorRoi.Height == 0)
			{
				if (MirrorX() || MirrorY())
				{
					// This exception checks for the reverse flag !!!
					throw new ArgumentException("Sensor ROI is not valid");

				}

			}

			// A negative width is allowed only with X mirroring, and a negative height only with Y
			// mirroring.
			if (!MirrorX() && SensorRoi.Width < 0)
			{
				throw new ArgumentException("reverse_x = false and sensorRoi.Width < 0 are contradictory. Please set reverse_x to TRUE.");
			}

			if (!MirrorY() && SensorRoi.Height < 0)
			{
				throw new ArgumentException("reverse_y = false and sensorRoi.Height < 0 are contradictory. Please set reverse_y to TRUE.");
			}

			// Offsets may never be negative, even when an axis is mirrored.
			if (SensorRoi.Left < 0 || SensorRoi.Top < 0)
			{
				throw new ArgumentException("Sensor ROI is not valid. Offset must be positive.");
			}


			// With Absolute positioning only Top is forced to zero; Left may be any non-negative
			// value.
			if (PixelPosition == SensorPixelPosition.Absolute && SensorRoi.Top != 0)
			{
				throw new ArgumentException("Sensor ROI is not valid: sensorRoi.Top must be zero as absolutePosition = true");
			}
		}

		#endregion

		#region Fields and Properties

		/// <summary>
		/// Fields and properties are organized exactly as in the C code to ensure the compatibility.
		/// Therefore we need explicit layout
		/// </summary>
		[FieldOffset(0)]
		internal int Size;

		/// <summary>
		/// Defines the scale of the range.
		/// </summary>
		[FieldOffset(4)]
		private readonly double _rangeScale;

		/// <summary>
		/// Defines the pixel position.
		/// </summary>
		[FieldOffset(12)]
		private readonly SensorPixelPosition _pixelPosition;

		/// <summary>
		/// Defines the pixel mirroring of the sensor.
		/// </summary>
		[FieldOffset(16)]
		private readonly SensorPixelsMirrored _pixelsMirrored;

		/// <summary>
		/// Defines the horizontal pixel shift.
		/// </summary>
		[FieldOffset(20)]
		private readonly int _offsetLeft;

		/// <summary>
		/// Defines the vertical pixel shift.
		/// </summary>
		[FieldOffset(24)]
		private readonly int _offsetTop;

		/// <summary>
		/// Defines the width of the sensor image data.
		/// </summary>
		[FieldOffset(28)]
		private readonly int _width;

		/// <summary>
		/// Defines the height of the sensor image data.
		/// </summary>
		[FieldOffset(32)]
		private readonly int _height;

		/// <summary>
		/// Resolution reduction.
		/// </summary>
		[FieldOffset(36)]
		private Point2Dd _resolutionReduction;


		/// <summary>
		/// Scales the range(omu) to meters
		/// </summary>
		public double RangeScale => _rangeScale;

		/// <summary>
		/// Indicates whether the origin (0,0) is the image center or the image's top-left corner
		/// </summary>
		public SensorPixelPosition PixelPosition => _pixelPosition;

		/// <summary>
		/// Define whether the pixel and the OMU coordinates systems are mirrored or not
		/// </summary>
		public SensorPixelsMirrored PixelsMirrored => _pixelsMirrored;

		/// <summary>
		/// Returns the Sensor ROI that was used in the generated PMD data
		/// </summary>
		public Rect SensorRoi => new Rect(new Point2D(_offsetLeft, _offsetTop), new Size2D(_width, _height));


		/// <summary>
		/// Returns the mathematical resolution reduction relative to the full sensor resolution.
		/// </summary>
		public Point2Dd ResolutionReduction => _resolutionReduction;

		/// <summary>
		/// Default sensor settings (range_scale = 1.0, position = SENSOR_PIXELPOSITION_ABS, reverse = SENSOR_PIXELS_NO_REVERSING, pixel_roi = NULL, resolution_reduction_x = resolution_reduction_y = 1.0)
		/// </summary>
		public static readonly SensorSettings Default = new SensorSettings(
			1.0,
			SensorPixelPosition.Absolute,
			SensorPixelsMirrored.None,
			new Rect(0, 0, 0, 0),
			new Point2Dd(1, 1));

		#endregion

		#region Operators and Equals overrides

		/// <summary>
		/// returns whether the settings are different from each other
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns></returns>
		public static bool operator !=(SensorSettings lhs, SensorSettings rhs)
		{
			// Size is not compared. The ROI is compared as a rebuilt Rect, and doubles are
			// compared exactly, so a NaN RangeScale makes an instance unequal to itself.
			return (lhs.RangeScale != rhs.RangeScale ||
					lhs.PixelPosition != rhs.PixelPosition ||
					lhs.PixelsMirrored != rhs.PixelsMirrored ||
					lhs.SensorRoi != rhs.SensorRoi ||
					lhs.ResolutionReduction != rhs.ResolutionReduction);
		}


		/// <summary>
		/// returns whether the settings are the same as each other
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns></returns>
		public static bool operator ==(SensorSettings lhs, SensorSettings rhs)
		{
			// == is defined as the negation of != so the two operators cannot disagree.
			return (!(lhs != rhs));
		}



		/// <summary>
		/// Returns whether this instance equals a specified object.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SensorSettings))
			{
				return false;
			}

			// A null or boxed non-SensorSettings obj has already returned false, so this unboxing
			// cannot fail.
			return (this == (SensorSettings)obj);
		}

		/// <summary>
		/// Returns a hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}


		#endregion

		#region Internal helpers

		private bool MirrorX()
		{
			// XY counts as mirroring for both axes.
			return ((PixelsMirrored == SensorPixelsMirrored.X) || (PixelsMirrored == SensorPixelsMirrored.XY));
		}

		private bool MirrorY()
		{
			return ((PixelsMirrored == SensorPixelsMirrored.Y) || (PixelsMirrored == SensorPixelsMirrored.XY));
		}

		#endregion


	}
}
