/*
 * Wraps the native spectral library's color conversion so a spectral cube can be turned into XYZ,
 * Lab or 8-bit RGB images. An Interpolator is built from a cube plus an observer, an illuminant
 * and an interpolation method, and it owns one native interpolator handle. Each conversion method
 * passes the native handle of its input and of the interpolator to one native call and wraps the
 * returned image handle with Image.FromHandle. Every native call reports failure as a negative
 * result, which is turned into a CvbException. The interpolator must still be undisposed while a
 * conversion runs, which is why the example keeps it in a using block around the call.
 */
using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Spectral
{
	public static class ColorConversion
	{
		/// <summary>
		/// The numeric values are cast to int and handed straight to the native library, so they
		/// must match the native numbering; renumbering or reordering breaks the mapping.
		/// </summary>
		public enum StdObserver
		{
			Undefined = 0,
			Cie2006_2deg = 1,
			Cie2006_10deg = 2,
			Cie1964_10deg = 3,
			Cie1931_2deg = 4
		}

		/// <summary>
		/// Passed to the native library as its int value, like StdObserver, so the numbers here are
		/// part of the native contract.
		/// </summary>
		public enum StdIlluminant
		{
			Undefined = 0,
			E = 1,
			A = 2,
			D50 = 3,
			D65 = 4
		}

		/// <summary>
		/// Linear is the only defined method; its value 0 is what reaches the native constructor
		/// call.
		/// </summary>
		public enum InterpolationMethod
		{
			Linear = 0
		}

		public class Interpolator : INativeHandle, IDisposable
		{
			public event NativeHandleEventDelegate ObjectDisposing;
			/// <summary>
			/// Set only in the constructor; Handle and IsDisposed both read through it, and
			/// Dispose(true) releases it.
			/// </summary>
			readonly SafeCvbObjectHandle _handle = null;

			public Interpolator(Evtetix.Cvb.Spectral.Cube cube, StdObserver stdObserver, StdIlluminant stdIlluminant,
			                    InterpolationMethod interpolationMethod)
			{
				if (cube == null)
					throw new ArgumentNullException("cube");

				IntPtr interpolator;
				int ret = CVSpectralLib.CreateInterpolator(cube.Handle, (int)stdObserver, (int)stdIlluminant, (int)interpolationMethod, out interpolator);
				// A negative result throws before _handle is assigned, so a failed construction
				// never yields an object that holds a handle.
				if(ret < 0)
					throw CvbException.FromCvbResult(ret, "Error creating Interpolator");

				// From here the native handle is owned by this wrapper, and Dispose hands its
				// release to _handle.
				_handle = new SafeCvbObjectHandle(interpolator);
			}

			public IntPtr Handle { get { return _handle.NativeHandle; } }
			public bool IsDisposed { get { return _handle.IsInvalid; } }

			/// <summary>
			/// Only the disposing path touches _handle; when the finalizer calls with false, this
			/// method does nothing.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					_handle.Dispose();
				}
			}

			~Interpolator()
			{
				Dispose(false);
			}

			/// <summary>
			/// ObjectDisposing is raised while the handle is still valid, so listeners can use it.
			/// Any exception a listener throws is swallowed so that disposal always goes on. A
			/// second Dispose call raises the event again.
			/// </summary>
			public void Dispose()
			{
				try
				{
					if (ObjectDisposing != null)
						ObjectDisposing(this);
				}
				catch { }

				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Queried from the native object on every read and not cached; it throws once the
			/// native call fails.
			/// </summary>
			public StdObserver Observer
			{
				get
				{
					int observer;
					int ret = CVSpectralLib.InterpolatorGetObserver(_handle.NativeHandle, out observer);
					if (ret < 0)
						throw CvbException.FromCvbResult(ret, "Error getting Observer from interpolator");
					return (StdObserver)observer;
				}
			}

			public StdIlluminant Illuminant
			{
				get
				{
					int illuminant;
					int ret = CVSpectralLib.InterpolatorGetIlluminant(_handle.NativeHandle, out illuminant);
					if(ret < 0)
						throw CvbException.FromCvbResult(ret, "Error getting Illuminant from interpolator");
					return (StdIlluminant)illuminant;
				}
			}

			/// <summary>
			/// Uses the native two-call pattern. The first call passes a zero pointer to get only
			/// the count. The second call fills an array of that size. For example, a count of 31
			/// gives a 31-element array filled in one pass.
			/// </summary>
			public double[] Wavelengths
			{
				get
				{
					IntPtr numWvl;
					int ret = CVSpectralLib.InterpolatorGetWavelengths(_handle.NativeHandle, IntPtr.Zero, out numWvl);
					if(ret < 0)
						throw CvbException.FromCvbResult(ret, "Error getting number of wavelengths from interpolator");
					// The pointer-sized count is narrowed to int, because that is the type array
					// lengths use.
					double[] wvlArray = new double[(int)numWvl];
					ret = CVSpectralLib.InterpolatorGetWavelengths(_handle.NativeHandle, wvlArray, ref numWvl);
					if(ret < 0)
						throw CvbException.FromCvbResult(ret, "Error getting wavelengths from interpolator");
					return wvlArray;
				}
			}
		}

		/// <summary>
		/// Converts a cube to XYZ
		/// </summary>
		/// <example>
		/// <para>The following code snippet demonstrates the use of the ToXYZ method.</para>
		/// <code language="C#">
		/// <![CDATA[private Evtetix.Cvb.Spectral.Image convertToXYZ(Evtetix.Cvb.Spectral.Cube cube)
		/// {
		/// 	using (Evtetix.Cvb.Spectral.ColorConversion.Interpolator interpolator =
		/// 	       	new Evtetix.Cvb.Spectral.ColorConversion.Interpolator(cube, Evtetix.Cvb.Spectral.ColorConversion.StdObserver.Cie1964_10deg,
		/// 	                                                              Evtetix.Cvb.Spectral.ColorConversion.StdIlluminant.D50,
		/// 	                                                              Evtetix.Cvb.Spectral.ColorConversion.InterpolationMethod.Linear))
		/// 	{
		/// 		return Evtetix.Cvb.Spectral.ColorConversion.ToXYZ(cube, interpolator);
		/// 	}
		/// }
		/// ]]></code>
		/// <code language="VB">
		/// <![CDATA[Private Function convertToXYZ(ByVal cube As Evtetix.Cvb.Spectral.Cube) As Evtetix.Cvb.Spectral.Image
		/// 	Using interpolator As New Evtetix.Cvb.Spectral.ColorConversion.Interpolator(cube, Evtetix.Cvb.Spectral.ColorConversion.StdObserver.Cie1964_10deg, Evtetix.Cvb.Spectral.ColorConversion.StdIlluminant.D50, Evtetix.Cvb.Spectral.ColorConversion.InterpolationMethod.Linear)
		/// 		Return Evtetix.Cvb.Spectral.ColorConversion.ToXYZ(cube, interpolator)
		/// 	End Using
		/// End Function]]></code></example>
		public static Image ToXYZ(this Cube cube, Interpolator interpolator)
		{
			// Works as an extension method on Cube; both arguments are checked before any native
			// call is made.
			if (cube == null)
				throw new ArgumentNullException("cube");
			if (interpolator == null)
				throw new ArgumentNullException("interpolator");

			IntPtr xyz;
			int ret = CVSpectralLib.ConvertCubeToXYZ(cube.Handle, interpolator.Handle, out xyz);
			if (ret < 0)
				throw CvbException.FromCvbResult(ret, "Error converting cube to XYZ");
			return Image.FromHandle(xyz);
		}

		/// <summary>
		/// Goes from cube to Lab in one native call instead of chaining ToXYZ and XyzToLab.
		/// </summary>
		public static Image ToLab(this Cube cube, Interpolator interpolator)
		{
			if (cube == null)
				throw new ArgumentNullException("cube");
			if (interpolator == null)
				throw new ArgumentNullException("interpolator");

			IntPtr lab;
			int ret = CVSpectralLib.ConvertCubeToLab(cube.Handle, interpolator.Handle, out lab);
			if (ret < 0)
				throw CvbException.FromCvbResult(ret, "Error converting cube to Lab");
			return Image.FromHandle(lab);
		}

		public static Image XyzToLab(Image imgXYZ, Interpolator interpolator)
		{
			// The object cast makes this a plain reference test that bypasses any == operator
			// Image may define.
			if ((object)imgXYZ == null)
				throw new ArgumentNullException("imgXYZ");
			if (interpolator == null)
				throw new ArgumentNullException("interpolator");

			IntPtr lab;
			int ret = CVSpectralLib.ConvertXYZToLab(imgXYZ.Handle, interpolator.Handle, out lab);
			if (ret < 0)
				throw CvbException.FromCvbResult(ret, "Error converting xyz to Lab");
			return Image.FromHandle(lab);
		}

		/// <summary>
		/// Expects an image of Lab values, such as the result of ToLab or XyzToLab; the native call
		/// decides whether the input is acceptable.
		/// </summary>
		public static Image LabToRgb8(Image imgLab, Interpolator interpolator)
		{
			if ((object)imgLab == null)
				throw new ArgumentNullException("imgLab");
			if (interpolator == null)
				throw new ArgumentNullException("interpolator");

			IntPtr rgb8;
			int ret = CVSpectralLib.ConvertLabToRGB8(imgLab.Handle, interpolator.Handle, out rgb8);
			if (ret < 0)
				throw CvbException.FromCvbResult(ret, "Error converting Lab to RGB8");
			return Image.FromHandle(rgb8);
		}
	}
}
