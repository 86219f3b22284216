/*
 * Collects training settings, which are validated as each property is set, and turns them into a
 * native ShapeFinder2 classifier through Learn. The public Learn overloads differ in where the
 * don't-care points come from: either the image overlay or a point sequence converted into a
 * native pixel list. Either way, that list is passed to the private Learn and released in a
 * finally block. The private Learn checks the image and geometry, packs rotation, scale and
 * contrast mode into SymmetryParameters, chooses the native creation call by ProfileSize and wraps
 * the resulting handle in a Classifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Evtetix.Cvb.ShapeFinder.Properties;

namespace Evtetix.Cvb.ShapeFinder2
{
	public class ClassifierFactory
	{
		/// <summary>
		/// Bounds enforced by the RotationRange setter; the default covers this same full range.
		/// </summary>
		public static readonly ValueRange<Angle> RotationRangeMax = new ValueRange<Angle>(Angle.FromDegrees(-180), Angle.FromDegrees(+180));
		private static readonly ValueRange<Angle> RotationRangeDefault = new ValueRange<Angle>(Angle.FromDegrees(-180), Angle.FromDegrees(+180));

		/// <summary>
		/// ScaleRange rejects values outside 0.66..1.5, and the default of 1.0..1.0 trains for a
		/// single scale.
		/// </summary>
		public static readonly ValueRange<double> ScaleRangeMax = new ValueRange<double>(0.66, 1.5);
		private static readonly ValueRange<double> ScaleRangeDefault = new ValueRange<double>(1.0, 1.0);

		
		public const int FeatureCountMin = 10;
		private const int FeatureCountDefault = 100;
		public const int ContrastThresholdMin = 1;
		private const int ContrastThresholdDefault = 25;
		/// <summary>
		/// Default limit for the coarse layer scale; MaxCoarseLayerScale also accepts -1, which
		/// Learn replaces with 16.
		/// </summary>
		private const int MaxCoarseLayerDefault = 8;

		private ValueRange<Angle> _rotationRange = RotationRangeDefault;
		private ValueRange<double> _scaleRange = ScaleRangeDefault;
		private int _featureCount = FeatureCountDefault;
		private int _contrastThreshold = ContrastThresholdDefault;
		private int _maxCoarseScale = MaxCoarseLayerDefault;

		private ContrastMode _contrastMode;
		/// <summary>
		/// A value of 1 makes Learn use the plain native creation call, while larger odd values
		/// switch to the profile variant.
		/// </summary>
		private int _profileSize = 1;
		private int _profileDelta = 1;

		[Category("ShapeFinder2"), Description("Range of rotations that the classifier should be able to cover.")]
		public ValueRange<Angle> RotationRange
		{
			get { return this._rotationRange; }
			set
			{
				// Both ends must lie within -180..+180 degrees, so -200..0 throws
				// ArgumentOutOfRangeException.
				if (value.Min < RotationRangeMax.Min || value.Max > RotationRangeMax.Max)
					throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, RotationRangeMax.Min, "Rotation (degrees)", RotationRangeMax.Max));
				this._rotationRange = value;
			}
		}

		[Category("ShapeFinder2"), Description("Range of scales that the classifier should be able to cover.")]
		public ValueRange<double> ScaleRange
		{
			get { return this._scaleRange; }
			set
			{
				if (value.Min < ScaleRangeMax.Min || value.Max > ScaleRangeMax.Max)
					throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, ScaleRangeMax.Min, "Scale", ScaleRangeMax.Max));
				this._scaleRange = value;
			}
		}
		
		[Category("ShapeFinder2"), Description("Minimum number of features the result classifier should have.")]
		public int FeatureCount
		{
			get { return this._featureCount; }
			set
			{
				if (value < FeatureCountMin)
					throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "FeatureCount", ">= " + FeatureCountMin));
				this._featureCount = value;
			}
		}

		[Category("ShapeFinder2"), Description("Minimum contrast a feature must have to enter into the classifier.")]
		public int ContrastThreshold
		{
			get { return this._contrastThreshold; }
			set
			{
				if (value < ContrastThresholdMin)
					throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "ContrastThreshold", ">= " + ContrastThresholdMin));
				this._contrastThreshold = value;
			}
		}

		[Category("ShapeFinder2"), Description("Minimum contrast a feature must have to enter into the classifier.")]
		public int MaxCoarseLayerScale
		{
			get { return this._maxCoarseScale; }
			set
			{
				// -1 is accepted and later replaced by 16 in the private Learn; any other
				// non-negative value, 0 included, is passed to the native call as it is.
				if (value < -1)
					throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "MaxCoarseLayerScale", ">= " + -1));
				this._maxCoarseScale = value;
			}
		}
		[Category("ShapeFinder2"), Description("Contrast mode to be used for feature extraction.")]
		internal ContrastMode ContrastMode
		{
			get { return this._contrastMode; }
			set { this._contrastMode = value; }
		}

		[Category("ShapeFinder2"), Description("Profile size gives the number of profile points to be used for correlation around each feature.")]
		public int ProfileSize
		{
			get { return this._profileSize; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "ProfileSize", ">= " + 1));
				// The size must be odd, so 1, 3 and 5 are accepted, while 2 or 4 throw
				// ArgumentException.
				if (value % 2 == 0)
					throw new ArgumentException(string.Format(Messages.UnsupportedValue, "ProfileSize", "%2 != 0"));
				this._profileSize = value;
			}
		}

		[Category("ShapeFinder2"), Description("Distance (in pixels) between adjacent profile points.")]
		public int ProfileDelta
		{
			get { return this._profileDelta; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "ProfileDelta", ">= " + 1));

				this._profileDelta = value;
			}
		}

		// -----------------------------------------------------------------

		public Classifier Learn(ImagePlane plane, Point2D position, Rect teachWindow, IEnumerable<Point2D> dontCarePoints)
		{
			// Trains with no rotation offset and a scale factor of 1, using the given points as
			// don't-care points.
			return this.Learn(plane, position, Angle.Zero, 1, teachWindow, dontCarePoints);
		}

		public Classifier Learn(ImagePlane plane, Point2D position, Rect teachWindow)
		{
			// Same defaults as above, but the don't-care points come from the plane's overlay when
			// it has one.
			return this.Learn(plane, position, Angle.Zero, 1, teachWindow);
		}

		/// <summary>
		/// When the plane has an overlay bit, the overlay-marked pixels of the whole image serve as
		/// don't-care points; otherwise a zero list handle is passed on.
		/// </summary>
		public Classifier Learn(ImagePlane plane, Point2D position, Angle angleOffset, double scaleFactor, Rect teachWindow)
		{
			nint pixelList = IntPtr.Zero;
			if (plane.Parent != null)
			{
				// Get overlay data
				if (plane.DataType.HasOverlayBit)
				{
					ImgLib.CreatePixelListFromOverlay(plane.Parent.Handle, plane.Plane, 0, 0, plane.Parent.Width - 1, plane.Parent.Height - 1, out pixelList);
					// Shifts the overlay points by the negated anchor, so a pixel at (120, 80)
					// with position (100, 50) becomes (20, 30).
					ImgLib.TransformPixelListMatrix(pixelList, Matrix2D.Identity, -position.X, -position.Y);
				}
			}

			try
			{
				return this.Learn(plane, position, angleOffset, scaleFactor, teachWindow, pixelList);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Runs whether training succeeds or throws, so the overlay list is freed in both
				// cases.
				if (pixelList != IntPtr.Zero)
					ImgLib.ReleaseObject(ref pixelList);
			}
		}

		public Classifier Learn(ImagePlane plane, Point2D position, Angle angleOffset, double scaleFactor, Rect teachWindow, IEnumerable<Point2D> dontCarePoints)
		{
			nint pixelList = Point2DToPixelList(dontCarePoints);

			try
			{
				return this.Learn(plane, position, angleOffset, scaleFactor, teachWindow, pixelList);
			}
			finally
			{
				if (pixelList != IntPtr.Zero)
					ImgLib.ReleaseObject(ref pixelList);
			}
		}

		/// <summary>
		/// Builds a two-coordinate native pixel list from the points. An empty sequence releases
		/// the list before it is returned, and an exception while filling releases it before
		/// rethrowing.
		/// </summary>
		private static nint Point2DToPixelList(IEnumerable<Point2D> dontCarePoints)
		{
			nint pixelList = ImgLib.CreatePixelList(2);
			try
			{
				double[] pixelData = new double[2];
				// Fill the list
				foreach (Point2D point in dontCarePoints)
				{
					pixelData[0] = point.X;
					pixelData[1] = point.Y;
					ImgLib.AddPixel(pixelList, pixelData);
				}
				if (ImgLib.PixelListCount(pixelList) == 0)
				{
					ImgLib.ReleaseObject(ref pixelList);
				}

				return pixelList;
			}
			catch
			{
				ImgLib.ReleaseObject(ref pixelList);
				throw;
			}
		}

		/// <summary>
		/// Requires an 8-bit plane that is not signed, an anchor inside the image and a teach
		/// window that at least overlaps the image bounds.
		/// </summary>
		private Classifier Learn(ImagePlane plane, Point2D position, Angle angleOffset, double scaleFactor, Rect teachWindow, nint dontCarePoints)
		{
			// Check the object
			if (plane.Parent == null)
				throw new ArgumentNullException("plane.Parent");
			if (plane.Parent.IsDisposed)
				throw new ObjectDisposedException(plane.Parent.GetType().Name);

			// Check parameters
			if (plane.DataType.BitsPerPixel != 8 || plane.DataType.IsSignedInteger)
				throw CvbException.FromCvbResult(ErrorCodes.NotSupported);

			if (!plane.Parent.Contains(position))
				throw new ArgumentException(string.Format(Messages.OutsideExtractableRectangle, position, plane.Parent.Bounds));
			if (!teachWindow.IntersectsWith(plane.Parent.Bounds))
				throw new ArgumentException(string.Format(Messages.OutsideExtractableRectangle, teachWindow, plane.Parent.Bounds));

			// Create the symmetries
			SymmetryParameters symmetries = new SymmetryParameters(this.RotationRange, this.ScaleRange);
			// The SymmetryParameters constructor sets contrast mode 0, so the factory's mode has
			// to be copied in afterwards.
			symmetries.ContrastMode = (int)this.ContrastMode;
			int maxCoarseScale = this.MaxCoarseLayerScale;
			if (maxCoarseScale < 0)
			{
				maxCoarseScale = 16;
			}

			// Create the classifier
			nint hClassifier;
			// Because ProfileSize is odd, values above 1 start at 3; these use CreateSF2ExEx,
			// which additionally receives ProfileSize and ProfileDelta.
			if (this.ProfileSize > 1)
			{
				hClassifier = ShapeFinderLib.CreateSF2ExEx(plane.Parent.Handle, plane.Plane, position.X, position.Y, angleOffset.Rad, scaleFactor,
										teachWindow.Left, teachWindow.Top, teachWindow.Right, teachWindow.Bottom,
										this.ContrastThreshold, this.FeatureCount, maxCoarseScale, symmetries, dontCarePoints,
										true, this.ProfileSize, this.ProfileDelta);
			}
			else
			{
				hClassifier = ShapeFinderLib.CreateSF2Ex(plane.Parent.Handle, plane.Plane, position.X, position.Y, angleOffset.Rad, scaleFactor,
										teachWindow.Left, teachWindow.Top, teachWindow.Right, teachWindow.Bottom,
										this.ContrastThreshold, this.FeatureCount, maxCoarseScale, symmetries, dontCarePoints);
			}
			// A zero handle means the native training produced no classifier, and this is reported
			// as a CvbException.
			if (hClassifier == IntPtr.Zero)
			{
				throw CvbException.FromCvbResult(ErrorCodes.Error, Messages.NoClassifierGenerated);
			}

			// The new Classifier wraps the handle and immediately reads its features and
			// symmetries.
			return new Classifier(hClassifier);
		}
	}
}
