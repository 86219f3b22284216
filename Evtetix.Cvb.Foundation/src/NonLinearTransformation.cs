using System.Diagnostics;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Foundation.Utilities;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Evtetix.Cvb.Foundation
{
	public partial class NonLinearTransformation : INativeHandle, System.IDisposable 
	{
		#region Native Handle

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Runtime.InteropServices.SafeCvbObjectHandle _handle;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<double> _coefficientsTransX;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<double> _coefficientsTransY;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<double> _coefficientsInvTransX;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<double> _coefficientsInvTransY;

		/// <summary>
		/// Gets handle of the native unmanaged Foundation object.
		/// </summary>
		[Browsable(false)]
		public IntPtr Handle { get { return _handle.NativeHandle; } }

		/// <summary>
		/// Gets whether the object is already disposed.
		/// </summary>
		[Category("Behavior")]
		[Description("Tests if the native handle has already been disposed.")]
		public bool IsDisposed { get { return _handle.IsInvalid; } }

		/// <summary>
		/// Destructor.
		/// </summary>
		~NonLinearTransformation() 
		{
			// Only the native handle is released on this path.
			Dispose(false);
		}

		/// <summary>
		/// Disposes the object releasing the native resources.
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);
			// The handle is already released, so the finalizer would have nothing left to do.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Provides the actual Dispose operation.
		/// </summary>
		/// <param name="disposing">Pass <c>true</c> here if called from <see cref="Dispose()"/>, <c>false</c> otherwise.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Exceptions from handlers are swallowed so the handle is still released. This also
			// runs from the finalizer, where disposing is false.
			try { if (ObjectDisposing != null) ObjectDisposing(this); }
			catch { }
			// The field can be null if the constructor failed before assigning it.
			if (_handle != null)
				_handle.Dispose();
		}

		/// <summary>
		/// Raised right at the beginning of <see cref="Dispose()"/>.
		/// </summary>
		public event NativeHandleEventDelegate ObjectDisposing;

		#endregion
	}
}
namespace Evtetix.Cvb.Foundation
{
	public partial class NonLinearTransformation
	{
		#region Creation from File

		/// <summary>
		/// Initializes a new instance of the <see cref="NonLinearTransformation"/> class from the specified file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public NonLinearTransformation(string fileName)
			: this(Load(fileName))
		{ }

		/// <summary>
		/// Loads a specified file and returns its handle.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>A non linear transformation handle.</returns>
		private static IntPtr Load(string fileName)
		{
			// Environment variables are expanded before both the load and the existence check. Any
			// exception therefore reports the expanded path.
			fileName = Environment.ExpandEnvironmentVariables(fileName);

			IntPtr handle = IntPtr.Zero;

			// The call's return value is ignored; success is judged only by whether a handle came
			// back.
			Runtime.InteropServices.StringUtilities.UnmanagedStringCall<bool>(
				() => FoundationLib.LoadNLTransformFileW(fileName, out handle),
				() => FoundationLib.LoadNLTransformFile(fileName, out handle)
			);

			if (handle == IntPtr.Zero) {
				// A missing file gives FileNotFoundException, while a file that exists but cannot
				// be read gives FileLoadException.
				if (!System.IO.File.Exists(fileName))
					throw new System.IO.FileNotFoundException(
						string.Format(Messages.FileNotFound, "Nonlinear Transformation", fileName), fileName
					);
				else
					throw new System.IO.FileLoadException(
						string.Format(Messages.LoadFailure, "Nonlinear Transformation", fileName), fileName
					);
			}

			return handle;
		}

		/// <summary>
		/// Internally creates a class instance for the specified handle.
		/// </summary>
		/// <param name="handle">The handle.</param>
		internal NonLinearTransformation(IntPtr handle)
		{
			// The handle is wrapped before any further native call, so if sizing or copying the
			// coefficients throws, the finalizer still releases it through Dispose(false).
			_handle = new Runtime.InteropServices.SafeCvbObjectHandle(handle);

			// All four coefficient arrays share this one count, and the native call below fills
			// each of them.
			int n = FoundationLib.NLTransformNumCoefficients(handle);

			var tx = new double[n];
			var ty = new double[n];
			var ix = new double[n];
			var iy = new double[n];

			FoundationLib.NLTransformCoefficients(handle, tx, ty, ix, iy);

			// The coefficients are copied once here and wrapped read-only. The getters hand out
			// these snapshots and never query the native object again.
			_coefficientsTransX = Array.AsReadOnly(tx);
			_coefficientsTransY = Array.AsReadOnly(ty);
			_coefficientsInvTransX = Array.AsReadOnly(ix);
			_coefficientsInvTransY = Array.AsReadOnly(iy);
		}

		#endregion

		#region Creation from Points

		/// <summary>
		/// Creates a non linear transform from a calibration pattern search in an plane.
		/// </summary>
		/// <param name="plane">The image plane.</param>
		/// <param name="style">The pattern style to search.</param>
		/// <param name="contrast">The pattern contrast to process.</param>
		/// <param name="gridSpacing">Expected grid spacing in pixels (&gt;= 8).</param>
		/// <param name="minContrast">The absolute minimum contrast (pattern -&gt; background) destinct a pattern from the background.</param>
		/// <param name="maxRatio">The maximum arithmetich ratio between two neighbouring dots in pattern.</param>
		/// <param name="order">The order of the transformation (&gt;= 2).</param>
		/// <param name="quality">The quality of the transformation.</param>
		/// <returns>Non linear transformation.</returns>
		public static NonLinearTransformation FromCalibrationPattern(
				ImagePlane plane,
				CalibrationPatternStyle style, CalibrationPatternContrast contrast, 
				int gridSpacing, int minContrast, double maxRatio, int order, out double quality
			)
		{
			// The parent is checked first because its Bounds supply the area of interest.
			if (plane.Parent.IsDisposed)
				throw new ObjectDisposedException(plane.Parent.GetType().Name);

			// With no AOI given, the whole image is searched.
			return FromCalibrationPattern(plane, new Area2D(plane.Parent.Bounds), style, contrast, gridSpacing, minContrast, maxRatio, order, out quality);
		}

		/// <summary>
		/// Creates a non linear transform from a calibration pattern search in an plane.
		/// </summary>
		/// <param name="plane">The image plane.</param>
		/// <param name="aoi">The rectangular area of interest.</param>
		/// <param name="style">The pattern style to search.</param>
		/// <param name="contrast">The pattern contrast to process.</param>
		/// <param name="gridSpacing">Expected grid spacing in pixels (&gt;= 8).</param>
		/// <param name="minContrast">The absolute minimum contrast (pattern -&gt; background) destinct a pattern from the background.</param>
		/// <param name="maxRatio">The maximum arithmetich ratio between two neighbouring dots in pattern.</param>
		/// <param name="order">The order of the transformation (&gt;= 2).</param>
		/// <param name="quality">The quality of the transformation.</param>
		/// <returns>Non linear transformation.</returns>
		public static NonLinearTransformation FromCalibrationPattern(ImagePlane plane, Area2D aoi,
				CalibrationPatternStyle style, CalibrationPatternContrast contrast, 
				int gridSpacing, int minContrast, double maxRatio, int order, out double quality
			)
		{
			// A null progress delegate means no feedback and no way to abort.
			return FromCalibrationPattern(
				plane, aoi,
				style, contrast, 
				gridSpacing, minContrast, maxRatio, order, 
				null, out quality
			);
		}

		/// <summary>
		/// Creates a non linear transform from a calibration pattern search in an plane.
		/// </summary>
		/// <param name="plane">The image plane.</param>
		/// <param name="style">The pattern style to search.</param>
		/// <param name="contrast">The pattern contrast to process.</param>
		/// <param name="gridSpacing">Expected grid spacing in pixels (&gt;= 8).</param>
		/// <param name="minContrast">The absolute minimum contrast (pattern -&gt; background) destinct a pattern from the background.</param>
		/// <param name="maxRatio">The maximum arithmetich ratio between two neighbouring dots in pattern.</param>
		/// <param name="order">The order of the transformation (&gt;= 2).</param>
		/// <param name="progressDelegate">If specified, status of convergence is evaluated.</param>
		/// <param name="quality">The quality of the transformation.</param>
		/// <returns>Non linear transformation.</returns>
		public static NonLinearTransformation FromCalibrationPattern(
				ImagePlane plane,
				CalibrationPatternStyle style, CalibrationPatternContrast contrast, 
				int gridSpacing, int minContrast, double maxRatio, int order, CreationProgress progressDelegate, out double quality
			)
		{
			// The parent is checked first because its Bounds supply the area of interest.
			if (plane.Parent.IsDisposed)
				throw new ObjectDisposedException(plane.Parent.GetType().Name);

			// With no AOI given, the whole image is searched.
			return FromCalibrationPattern(plane, new Area2D(plane.Parent.Bounds), style, contrast, gridSpacing, minContrast, maxRatio, order, progressDelegate, out quality);
		}

		/// <summary>
		/// Creates a non linear transform from a calibration pattern search in an plane.
		/// </summary>
		/// <param name="plane">The image plane.</param>
		/// <param name="aoi">The rectangular area of interest.</param>
		/// <param name="style">The pattern style to search.</param>
		/// <param name="contrast">The pattern contrast to process.</param>
		/// <param name="gridSpacing">Expected grid spacing in pixels (&gt;= 8).</param>
		/// <param name="minContrast">The absolute minimum contrast (pattern -&gt; background) destinct a pattern from the background.</param>
		/// <param name="maxRatio">The maximum arithmetich ratio between two neighbouring dots in pattern.</param>
		/// <param name="order">The order of the transformation (&gt;= 2).</param>
		/// <param name="progressDelegate">If specified, status of convergence is evaluated.</param>
		/// <param name="quality">The quality of the transformation.</param>
		/// <returns>Non linear transformation.</returns>
		public static NonLinearTransformation FromCalibrationPattern(ImagePlane plane, Area2D aoi,
				CalibrationPatternStyle style, CalibrationPatternContrast contrast, 
				int gridSpacing, int minContrast, double maxRatio, int order, CreationProgress progressDelegate, out double quality
			)
		{
			Point2Dd[] originalPixels, transformedPixels;

			// The pattern search yields the matched point pairs that the fit below uses.
			CalibrationPattern.ExtractCalibrationLists(
				plane, aoi, style, contrast, gridSpacing, minContrast, maxRatio, out originalPixels, out transformedPixels
			);

			return FromPositionLists(originalPixels, transformedPixels, order, progressDelegate, out quality);
		}

		/// <summary>
		/// Creates a non linear transform from two lists of points.
		/// </summary>
		/// <param name="originalPixels">The original pixels.</param>
		/// <param name="transformedPixels">The transformed pixels.</param>
		/// <param name="order">The order of the transformation (&gt;= 2).</param>
		/// <param name="quality">The quality of the transformation.</param>
		/// <returns>Non linear transformation.</returns>
		public static NonLinearTransformation FromPositionLists<T>(ICollection<T> originalPixels, ICollection<T> transformedPixels, int order, out double quality) where T : IPosition
		{
			// A null progress delegate means no feedback and no way to abort.
			return FromPositionLists(originalPixels, transformedPixels, order, null, out quality);
		}

		/// <summary>
		/// Creates a non linear transform from two lists of points.
		/// </summary>
		/// <param name="originalPixels">The original pixels.</param>
		/// <param name="transformedPixels">The transformed pixels.</param>
		/// <param name="order">The order of the transformation (&gt;= 2).</param>
		/// <param name="quality">The quality of the transformation.</param>
		/// <param name="progressDelegate">If specified, status of convergence is evaluated.</param>
		/// <returns>Non linear transformation.</returns>
		public static NonLinearTransformation FromPositionLists<T>(ICollection<T> originalPixels, ICollection<T> transformedPixels, int order, CreationProgress progressDelegate, out double quality) where T : IPosition
		{
			// The arguments are checked before anything is allocated, so nothing needs releasing
			// if they are null.
			if (originalPixels == null)
				throw new ArgumentNullException("originalPixels");
			if (transformedPixels == null)
				throw new ArgumentNullException("transformedPixels");

			// Both lists start as zero, so the finally block can release them whichever conversion
			// throws.
			IntPtr originalList = IntPtr.Zero,
				   transformedList = IntPtr.Zero;

			IntPtr hNonLinearTransform;

			try {
				originalList = originalPixels.ToUnmanagedPixelList();
				transformedList = transformedPixels.ToUnmanagedPixelList();

				// The callback is passed even when progressDelegate is null.
				// CreationProgressInvoker then answers true on every step, so creation runs to the
				// end.
				int result = FoundationLib.CreateNLTransform(
					originalList,
					transformedList,
					order,
					
					(pPrivate, stepsTotal, stepsDone) => CreationProgressInvoker(progressDelegate, stepsTotal, stepsDone),
                    IntPtr.Zero,

                    out hNonLinearTransform,
					out quality

				);

				// A negative result is an error code and is turned into an exception here.
				if (result < 0)
					throw CvbException.FromCvbResult(result);
				// A non-negative result with no handle is also treated as failure, under a fixed
				// error code.
				if (hNonLinearTransform == IntPtr.Zero)
					throw CvbException.FromCvbResult(ErrorCodes.Error);
			}
			finally {
				// The point lists are released on success and on failure alike. Only the transform
				// handle outlives this call.
				ImgLib.ReleaseObject(ref originalList);
				ImgLib.ReleaseObject(ref transformedList);
			}

			// This runs only when both checks above passed, so the handle is non-zero and is owned
			// by the new instance from here on.
			return new NonLinearTransformation(hNonLinearTransform);
		}

		/// <summary>
		/// Wrapper around the user provided callback to ensure that either the progressDelegate is null or the user
		/// provided callback is called.
		/// </summary>
		/// <param name="progressDelegate">The user provided callback, may be <c>null</c>.</param>
		/// <param name="stepsTotal">Total number of iterations.</param>
		/// <param name="stepsDone">Current iteration.</param>
		/// <returns><c>true</c> to continue, <c>false</c> to abort.</returns>
		private static bool CreationProgressInvoker(CreationProgress progressDelegate, int stepsTotal, int stepsDone)
		{
			// A null delegate means "continue"; otherwise the delegate's answer decides, and false
			// aborts creation.
			return (progressDelegate == null) || progressDelegate(stepsTotal, stepsDone);
		}

		#endregion
	}
}
namespace Evtetix.Cvb.Foundation
{
	partial class NonLinearTransformation
	{
		#region Access

		/// <summary>
		/// Gets the Order of the equation series.
		/// </summary>
		public int Order 
		{
			get {
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);

				// Unlike the coefficients, the order is read from the native object on every
				// access.
				return FoundationLib.NLTransformOrder(Handle); 
			}
		}

		/// <summary>
		/// Gets the X transform coefficients.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<double> CoefficientsX {
			get {
				// The same collection instance is returned on every call.
				if (IsDisposed)
					throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);

				return _coefficientsTransX;
			}
		}

		/// <summary>
		/// Gets the Y transform coefficients.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<double> CoefficientsY {
			get {
				if (IsDisposed)
					throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);

				return _coefficientsTransY;
			}
		}

		/// <summary>
		/// Gets the inverse X transform coefficients.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<double> CoefficientsXInverse {
			get {
				if (IsDisposed)
					throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);

				return _coefficientsInvTransX;
			}
		}

		/// <summary>
		/// Gets the inverse Y transform coefficients.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<double> CoefficientsYInverse {
			get {
				if (IsDisposed)
					throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);

				return _coefficientsInvTransY;
			}
		}

		#region Saving

		/// <summary>
		/// Saves the Non Linear Transformation to <paramref name="fileName"/>.
		/// </summary>
		/// <param name="fileName">The file name to save to.</param>
		public void Save(string fileName) 
		{
			// This check comes first because the native calls below use Handle.
			if (IsDisposed)
				throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			// The name is passed as given; unlike Load, environment variables are not expanded. A
			// false result becomes an IOException with no further detail.
			if (!Runtime.InteropServices.StringUtilities.UnmanagedStringCall<bool>(
					() => FoundationLib.WriteNLTransformFileW(Handle, fileName), 
					() => FoundationLib.WriteNLTransformFile(Handle, fileName)
				)
			)
				throw new System.IO.IOException(string.Format(Messages.SaveFailure, "Nonlinear Transformation", fileName));			
		}

		#endregion

		#endregion
	}
}
namespace Evtetix.Cvb.Foundation
{
	public partial class NonLinearTransformation
	{
		/// <summary>
		/// Transforms an image.
		/// </summary>
		/// <param name="img">The <see cref="Image"/> object to be transformed.</param>
		/// <param name="targetSize">Size of the target <see cref="Image"/>.</param>
		/// <param name="targetOffset">Relative position of the target <see cref="Image"/>.</param>
		/// <returns>An <see cref="Image"/> object.</returns>
		public Image Transform(Image img, Size2D targetSize, Point2D targetOffset)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);

			// Target size and offset are passed straight through; the native call creates the
			// result image.
			return Runtime.InteropServices.Processing.StandardProcessingImg(img,
				(out IntPtr x) => FoundationLib.CreateNLTransformedImage(
					/* input  */ img.Handle,
					/* input  */ this.Handle,
					/* input  */ targetSize.Width,
					/* input  */ targetSize.Height,
					/* input  */ targetOffset.X,
					/* input  */ targetOffset.Y,					
					/* output */ out x
				)
			);
		}

		/// <summary>
		/// Equally transforms the specified <paramref name="points"/>.
		/// </summary>
		/// <param name="points">The collection of points.</param>
		/// <returns>Transformed collection of points.</returns>
		public Point2Dd[] Transform(ICollection<IPosition> points)
		{
			if (points == null)
				throw new ArgumentNullException("points");

			// Each point goes through the single-point overload, so the disposed check is repeated
			// per point. Output keeps the input order and length, and an empty collection gives an
			// empty array.
			return points.Select(pt => Transform(pt)).ToArray();
		}

		/// <summary>
		/// Transforms the specified point.
		/// </summary>
		/// <param name="pt">The point.</param>
		/// <returns>Transformed point.</returns>
		public Point2Dd Transform(IPosition pt)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);

			// The coordinates are copied into locals because the native call overwrites them in
			// place.
			double x = pt.X, y = pt.Y;
			FoundationLib.ApplyNLTransform(Handle, ref x, ref y);

			return new Point2Dd(x, y);
		}

		/// <summary>
		/// Transforms the specified rectangle.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <returns>Transformed rectangle.</returns>
		public RectD Transform(RectD rect)
		{
			// Only the four corners are mapped, and the result is their axis-aligned bounding box.
			// Under a nonlinear mapping the edges between corners may bulge past it. For example,
			// corners mapped to (1,2), (5,1), (0,6) and (4,7) give min/max arguments 0, 1, 5, 7.
			var pt1 = Transform(new Point2Dd(rect.Left, rect.Top));
			var pt2 = Transform(new Point2Dd(rect.Right, rect.Top));
			var pt3 = Transform(new Point2Dd(rect.Left, rect.Bottom));
			var pt4 = Transform(new Point2Dd(rect.Right, rect.Bottom));
			return new RectD(
				Math.Min(pt1.X, Math.Min(pt2.X, Math.Min(pt3.X, pt4.X))),
				Math.Min(pt1.Y, Math.Min(pt2.Y, Math.Min(pt3.Y, pt4.Y))),
				Math.Max(pt1.X, Math.Max(pt2.X, Math.Max(pt3.X, pt4.X))),
				Math.Max(pt1.Y, Math.Max(pt2.Y, Math.Max(pt3.Y, pt4.Y)))
			);
		}

		/// <summary>
		/// Transforms an image with the inverse transformation.
		/// </summary>
		/// <param name="img">The image to be transformed.</param>
		/// <param name="targetSize">Size of the target <see cref="Image"/>.</param>
		/// <param name="targetOffset">Relative position of the target <see cref="Image"/>.</param>
		/// <returns>Transformed image.</returns>
		public Image InverseTransform(Image img, Size2D targetSize, Point2D targetOffset)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);

			// This mirrors Transform(Image, ...) but calls the inverse native function.
			return Runtime.InteropServices.Processing.StandardProcessingImg(img,
				(out IntPtr x) => FoundationLib.CreateInverseNLTransformedImage(
					/* input  */ img.Handle,
					/* input  */ this.Handle,
					/* input  */ targetSize.Width,
					/* input  */ targetSize.Height,
					/* input  */ targetOffset.X,
					/* input  */ targetOffset.Y,					
					/* output */ out x
				)
			);
		}

		/// <summary>
		/// Transforms the points in <paramref name="points"/> with the inverse transformation.
		/// </summary>
		/// <param name="points">The points.</param>
		/// <returns>Transformed points.</returns>
		public Point2Dd[] InverseTransform(ICollection<IPosition> points)
		{
			// Each point goes through the single-point overload; output keeps the input order and
			// length.
			return points.Select(pt => InverseTransform(pt)).ToArray();
		}

		/// <summary>
		/// Transforms the specified point with the inverse transformation.
		/// </summary>
		/// <param name="pt">The point.</param>
		/// <returns>Transformed point.</returns>
		public Point2Dd InverseTransform(IPosition pt)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(typeof(NonLinearTransformation).Name);

			// The coordinates are copied into locals because the native call overwrites them in
			// place.
			double x = pt.X, y = pt.Y;
			FoundationLib.ApplyInverseNLTransform(Handle, ref x, ref y);

			return new Point2Dd(x, y);
		}

		/// <summary>
		/// This delegate is used to give feedback over the convergence of the least mean squared error during creation of a <see cref="NonLinearTransformation"/>. By convention,
		/// the process should be aborted if this callback returned false.
		/// </summary>
		/// <param name="stepsTotal">Total number of iterations.</param>
		/// <param name="stepsDone">Current iteration.</param>
		/// <returns><c>true</c> to continue, <c>false</c> to abort.</returns>
		public delegate bool CreationProgress(int stepsTotal, int stepsDone);
	}
}
