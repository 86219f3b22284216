/*
 * Exposes a trained ShapeFinder2 classifier that is held by a native handle. On construction, Init
 * reads the training window, the fine and coarse feature points and the symmetry ranges once and
 * caches them. Most properties return these cached values, while RotationStep and ScaleStep query
 * the native library on each read. SearchAll writes the search-all parameters into the native
 * classifier and runs the search on one 8-bit unsigned image plane. It then converts the returned
 * native pixel list into SearchResult values and releases the list. Every property getter and
 * SearchAll throw once the object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using Evtetix.Cvb.ShapeFinder.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.ShapeFinder2
{
	public class Classifier : ShapeFinder.ClassifierObject
	{
		/// <summary>
		/// Filled in Init from the native training window and not refreshed afterwards.
		/// </summary>
		Rect _extent;
		// The applied features.
		private List<Point2D> fineFeatures_;
		private List<Point2D> coarseFeatures_;
		private int coarseScale_;
		// Other information
		private ValueRange<Angle> rotation_;
		private ValueRange<double> scale_;
		private ContrastMode contrastMode_;

		/// <summary>
		/// Used by ClassifierFactory.Learn to wrap a freshly created native handle and load its
		/// cached data at once.
		/// </summary>
		internal Classifier(nint handle)
			: base(handle)
		{
			this.Init();
		}

		/// <summary>
		/// Loads a previously saved ShapeFinder2 classifier from file
		/// </summary>
		/// <param name="fileName">Name of the classifier file to be loaded</param>
		public Classifier(string fileName)
			: base(fileName, "ShapeFinder2 Classifier")
		{
			this.Init();
		}

		/// <summary>
		/// Accepts a handle as a ShapeFinder2 classifier when the native symmetry query succeeds on
		/// it; the symmetry values themselves are discarded.
		/// </summary>
		internal override bool VerifyClassifierVersion(nint handle)
		{
			SymmetryParameters symmetries;
			return ShapeFinderLib.GetSF2Symmetries(handle, out symmetries);
		}

		private void Init()
		{
			// Extent
			int l, t, r, b;
			ShapeFinderLib.GetSF2TrainingWindow(this.Handle, out l, out t, out r, out b);
			this._extent = new Rect(l, t, r, b);

			// Features
			nint fineFeatures, coarseFeatures;
			// Both feature sets come back as native pixel lists, while coarseScale_ is filled
			// directly through the out argument.
			ShapeFinderLib.GetSF2Features(this.Handle, out fineFeatures, out coarseFeatures, out this.coarseScale_);
			this.fineFeatures_ = PixelListToPointArray(fineFeatures, true);
			this.coarseFeatures_ = PixelListToPointArray(coarseFeatures, true);

			// Symmetries
			SymmetryParameters s;
			ShapeFinderLib.GetSF2Symmetries(this.Handle, out s);
			// Native angles are in degrees and become Angle values here; the scale range is copied
			// as plain doubles.
			this.rotation_ = new ValueRange<Angle>(Angle.FromDegrees(s.A0), Angle.FromDegrees(s.A1));

			this.scale_ = new ValueRange<double>(s.R0, s.R1);

			// Contrast
			this.contrastMode_ = (ContrastMode)s.ContrastMode;
		}

		/// <summary>
		/// Converts a native pixel list into integer points using only the first two coordinates of
		/// each entry. A zero handle throws ArgumentNullException, and a negative dimension throws
		/// InvalidOperationException.
		/// </summary>
		private static unsafe List<Point2D> PixelListToPointArray(nint pixelList, bool releaseList)
		{
			if (pixelList == IntPtr.Zero)
				throw new ArgumentNullException("pixelList");

			int pixelCount = ImgLib.PixelListCount(pixelList);
			int pixelDimension = ImgLib.PixelListDimension(pixelList);
			if (pixelDimension < 0)
				throw new InvalidOperationException();

			// Keeps at least two slots so indexes 0 and 1 stay valid even when the list reports a
			// smaller dimension.
			double[] pixelData = new double[Math.Max(pixelDimension, 2)];
			List<Point2D> points = new List<Point2D>(pixelCount);

			for (int i = 0; i < pixelCount; ++i)
			{
				ImgLib.ListPixelEx(pixelList, i, pixelData);
				// Adding 0.5 and casting truncates toward zero, so a non-negative 3.6 becomes 4
				// and 3.4 becomes 3.
				points.Add(new Point2D((int)(pixelData[0] + 0.5), (int)(pixelData[1] + 0.5)));
			}

			return points;
		}

		/// <summary>
		/// Returns null when the native search produced no list. Otherwise it returns one entry per
		/// listed pixel, and an entry whose read fails keeps the default SearchResult with all
		/// fields zero.
		/// </summary>
		private static unsafe SearchResult[] ResultListFromPixelList(PrecisionMode precision, nint pixelList, bool releaseOnExit)
		{
			if (pixelList == IntPtr.Zero)
				return null;

			int pixelCount = ImgLib.PixelListCount(pixelList);

			SearchResult[] result = new SearchResult[pixelCount];
			// The five slots hold x, y, quality, rotation in degrees and scale, which is the order
			// SearchResult's constructor reads.
			double[] pixelData = new double[5];

			// convert result
			for (int i = 0; i < pixelCount; ++i)
			{
				if (ImgLib.ListPixelEx(pixelList, i, pixelData))
					result[i] = new SearchResult(precision, pixelData);
			}

			// Cleanup and exit
			if (releaseOnExit)
				ImgLib.ReleaseObject(ref pixelList);

			return result;
		}

		/// <summary>
		/// Variant that also passes rotation and scale ranges to the native search through
		/// SymmetryParameters; its validation and result conversion match the public overload.
		/// </summary>
		private unsafe SearchResult[] SearchAll(ImagePlane plane, Rect aoi, PrecisionMode precision, double relativeThreshold,
														int minimumThreshold, int coarseLocality, 
														ValueRange<Angle> rotationRange, ValueRange<double> scaleRange)
		{
			// Check if the object is it valid state
			if (this.IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);
			if (plane.Parent == null)
				throw new ArgumentNullException("plane.Parent");

			// Check parameters
			if (plane.Parent.IsDisposed)
				throw new ArgumentNullException(string.Format(Messages.GenericObjectDisposed, plane.Parent.GetType().Name));
			if (plane.DataType.BitsPerPixel != 8 || plane.DataType.IsUnsignedInteger == false)
				throw CvbException.FromCvbResult(ErrorCodes.NotSupported);
			if (relativeThreshold < 0.0 || relativeThreshold > 1.0)
				throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, "relativeThreshold", 1.0));
			if (minimumThreshold <= 0)
				throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "minimumThreshold", "> 0"));
			if (coarseLocality < 0)
				throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "coarseLocality", ">= 0"));

			// Find the shapes
			SearchAllParameters searchAllParameters = new SearchAllParameters(
				coarseLocality, relativeThreshold, minimumThreshold, precision);
			// Set before SF2SearchEx, which receives only the handle and must therefore find these
			// settings stored on it.
			ShapeFinderLib.SetSF2SearchAllPars(this.Handle, searchAllParameters);
			SymmetryParameters symmetryParameters = new SymmetryParameters(rotationRange, scaleRange);
			nint pixelList;
			if (!ShapeFinderLib.SF2SearchEx(this.Handle, plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, symmetryParameters, out pixelList))
				throw CvbException.FromCvbResult(ErrorCodes.Error);

			return ResultListFromPixelList(precision, pixelList, true);
		}

		/// <summary>
		/// Searches the aoi of one 8-bit unsigned plane for occurrences of the trained shape.
		/// relativeThreshold must lie in 0..1, minimumThreshold must be positive and coarseLocality
		/// must be non-negative. A failed native search raises CvbException with ErrorCodes.Error,
		/// and the result can be null when no pixel list comes back.
		/// </summary>
		public unsafe SearchResult[] SearchAll(ImagePlane plane, Rect aoi, PrecisionMode precision,
																			double relativeThreshold, int minimumThreshold, int coarseLocality)
		{
			// Check if the object is it valid state
			if (this.IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);
			if (plane.Parent == null)
				throw new ArgumentNullException("plane.Parent");

			// Check parameters
			if (plane.Parent.IsDisposed)
				throw new ArgumentNullException(string.Format(Messages.GenericObjectDisposed, plane.Parent.GetType().Name));
			if (plane.DataType.BitsPerPixel != 8 || plane.DataType.IsUnsignedInteger == false)
				throw CvbException.FromCvbResult(ErrorCodes.NotSupported);
			if (relativeThreshold < 0.0 || relativeThreshold > 1.0)
				throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, "relativeThreshold", 1.0));
			if (minimumThreshold <= 0)
				throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "minimumThreshold", "> 0"));
			if (coarseLocality < 0)
				throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "coarseLocality", ">= 0"));

			// Find the shapes
			SearchAllParameters searchAllParameters = new SearchAllParameters(coarseLocality, relativeThreshold, minimumThreshold, precision);
			// Must come before SF2Search, which takes no threshold arguments and reads the
			// search-all settings from the classifier handle.
			ShapeFinderLib.SetSF2SearchAllPars(this.Handle, searchAllParameters);
			nint pixelList;
			// The aoi is passed as left, top, right, bottom, and a false return is turned into a
			// generic CvbException.
			if (!ShapeFinderLib.SF2Search(this.Handle, plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, out pixelList))
				throw CvbException.FromCvbResult(ErrorCodes.Error);
			
			// Convert the result
			return ResultListFromPixelList(precision, pixelList, true);
		}

		/// <summary>
		/// Passes the CudaStatus to the native classifier as an integer and returns the native
		/// result; unlike the other members, it does not check for disposal.
		/// </summary>
		public bool UseCuda(CudaStatus status)
		{
			return ShapeFinderLib.SF2UseCuda(this.Handle, (int)status);
		}

		#region Properties

		[Category("ShapeFinder2"), Description("Training window of the classes in the classifier relative to the anchor point.")]
		public Rect Extent
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				return this._extent;
			}
		}

		[Category("ShapeFinder2"), Description("Features the classifier uses on the finely granular level.")]
		public ReadOnlyCollection<Point2D> FineFeatures
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				// AsReadOnly wraps the cached list without copying it, so callers get a read-only
				// view of the same points.
				return this.fineFeatures_.AsReadOnly();
			}
		}
		[Category("ShapeFinder2"), Description("Features the classifier uses on the coarsely granular level.")]
		public ReadOnlyCollection<Point2D> CoarseFeatures
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				return this.coarseFeatures_.AsReadOnly();
			}
		}
		[Category("ShapeFinder2"), Description("Scale factor between the fine and the coarse feature level.")]
		public int CoarseScale
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				// Factor between the fine and coarse feature levels, read once in Init from the
				// native feature query.
				return this.coarseScale_;
			}
		}

		[Category("ShapeFinder2"), Description("Range of rotations for which this classifier has been generated.")]
		public ValueRange<Angle> Rotation
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				return this.rotation_;
			}
		}
		[Category("ShapeFinder2"), Description("Range of scales for which this classifier has been generated.")]
		public ValueRange<double> Scale
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				return this.scale_;
			}
		}
		[Category("ShapeFinder2"), Description("Contrast mode for which this classifier has been created.")]
		public ContrastMode ContrastMode
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				return this.contrastMode_;
			}
		}

		[Category("ShapeFinder2"), Description("Step size at which the rotations in the classifier have been generated.")]
		public double RotationStep
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				// Not cached: each read queries the native classifier, unlike the values loaded in
				// Init.
				return ShapeFinderLib.GetSF2ASteps(this.Handle);
			}
		}

		[Category("ShapeFinder2"), Description("Step size at which the scales in the classifier have been generated.")]
		public double ScaleStep
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));

				// Also queried from the native classifier on each read rather than taken from
				// Init.
				return ShapeFinderLib.GetSF2RSteps(this.Handle);
			}
		}

		#endregion
	}
}
