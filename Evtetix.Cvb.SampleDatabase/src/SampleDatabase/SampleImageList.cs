using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Evtetix.Cvb.Runtime.InteropServices;
namespace Evtetix.Cvb.SampleDatabase
{
	/// <summary>
	/// SampleList specialized to image samples.
	/// </summary>
	/// <remarks>
	/// A <b>SampleImageList</b> stores a set of <b>Image</b> samples, each associated with a label.
	/// <para>
	/// All samples in the list have to have the geometry of the sample geometry of the list.
	/// The list stores only a region of the sample (called the feature window), and can apply
	/// a preprocessing to this extracted region before performing a classification-related operation.
	/// Applying preprocessing to the extracted region is more efficient than extracting and preprocessing
	/// the samples consecutively.
	/// </para>
	/// </remarks>
	/// <inherit>
	/// <inherit name="Evtetix.Cvb.SampleDatabase.SampleList" />
	/// </inherit>
	public abstract class SampleImageList : SampleList
	{
			
		/// <summary>
		/// Construction of the base object.
		/// </summary>
		/// <param name="handle">handle to a native sample list object.</param>
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", Justification="We don't want to remove a type itself")]
		internal SampleImageList(IntPtr handle, string fileName)
			: base(handle, fileName)
		{
			// Construction and BaseInit share Init so derived types that build their state another
			// way still run the same initialization.
			Init();
		}
		
		/// <summary>
		/// Protected access to Init().
		/// </summary>
		protected void BaseInit()
		{
			Init();
		}
		
		/// <summary>
		/// Initialization of the object.
		/// </summary>
		private void Init()
		{
		}		
		
		/// <summary>
		/// Fringes (= size difference between the images and the feature window) of the sample images.
		/// </summary>
		[Category("Sample Image List")]
		[Description("Fringes (= size difference between the images and the feature window) of the sample images.")]
		public Fringes Fringes
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
				int left, top, right, bottom;
				// Geometry queries go to the object returned by SilGetDataType(Handle), not to
				// Handle itself; the same pattern holds for every getter and the setter below.
				SampleList.ThrowIfNativeCallFailed(SilLib.SilGetFringes( SilLib.SilGetDataType(Handle), out left, out top, out right, out bottom));
				return new Fringes(left, top, right, bottom);
			}
		}
		
		/// <summary>
		/// Size of the feature window inside the sample images.
		/// </summary>
		[Category("Sample Image List")]
		[Description("Size of the feature window inside the sample images.")]
		public Size2D FeatureWindowSize
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
				int locationLeft, locationTop;
				int width, height;
				int originLeft, originTop;
				// One native call returns location, size and origin together; this getter keeps
				// only width and height.
				SampleList.ThrowIfNativeCallFailed(SilLib.SilGetFeatureWindow( 
					SilLib.SilGetDataType(Handle), 
					out locationLeft, out locationTop, 
				    out width, out height, 
					out originLeft, out originTop));
				return new Size2D(width, height);
			}
		}

		/// <summary>
		/// Location of the feature window (position of left top corner inside the image).
		/// </summary>
		[Category("Sample Image List")]
		[Description("Location of the feature window (position of left top corner inside the image).")]
		public Point2D FeatureWindowLocation
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
				int locationLeft, locationTop;
				int width, height;
				int originLeft, originTop;
				// Same native call as FeatureWindowSize; only the location pair is returned.
				SampleList.ThrowIfNativeCallFailed(SilLib.SilGetFeatureWindow( 
					SilLib.SilGetDataType(Handle), 
					out locationLeft, out locationTop, 
				    out width, out height, 
					out originLeft, out originTop));
				return new Point2D(locationLeft, locationTop);
			}
		}

		/// <summary>
		/// Location of the feature window origin in pixel coordinates measured from the left top corner of the feature window.
		/// </summary>
		[Category("Sample Image List")]
		[Description("Location of the feature window origin in pixel coordinates measured from the left top corner of the feature window.")]
		public Point2D FeatureWindowOrigin
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
				int locationLeft, locationTop;
				int width, height;
				int originLeft, originTop;
				// Same native call again; only the origin pair is returned, measured from the
				// feature window's top left corner rather than the image's.
				SampleList.ThrowIfNativeCallFailed(SilLib.SilGetFeatureWindow( 
					SilLib.SilGetDataType(Handle), 
					out locationLeft, out locationTop, 
				    out width, out height, 
					out originLeft, out originTop));
				return new Point2D(originLeft, originTop);
			}
		}

		/// <summary>
		/// Size of the images (in pixels) that can be added to the image list.
		/// </summary>
		[Category("Sample Image List")]
		[Description("Size of the images (in pixels) that can be added to the image list.")]
		public Size2D ImageSize
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
				int width, height, planes, descriptor;
				// One geometry call yields size, planes and descriptor; ImageDimension and
				// ImageDataType repeat it to return their own field.
				SampleList.ThrowIfNativeCallFailed(SilLib.SilGetImageDataGeometry( 
					SilLib.SilGetDataType(Handle), 
					out width, out height, 
					out planes, out descriptor));
				return new Size2D(width, height);
			}
		}

		/// <summary>
		/// Dimension (# of planes) of the images that can be added to the image list.
		/// </summary>
		[Category("Sample Image List")]
		[Description("Dimension (# of planes) of the images that can be added to the image list.")]
		public int ImageDimension
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
				int width, height, planes, descriptor;
				SampleList.ThrowIfNativeCallFailed(SilLib.SilGetImageDataGeometry( 
					SilLib.SilGetDataType(Handle), 
					out width, out height, 
					out planes, out descriptor));
				return planes;
			}
		}

		/// <summary>
		/// Data type of the images that can be added to the image list. (all planes must have same data type)
		/// </summary>
		[Category("Sample Image List")]
		[Description("Data type of the images that can be added to the image list. (all planes must have same data type)")]
		public DataType ImageDataType
		{
			get
			{
				if (this.IsDisposed)
					throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
				int width, height, planes, descriptor;
				SampleList.ThrowIfNativeCallFailed(SilLib.SilGetImageDataGeometry( 
					SilLib.SilGetDataType(Handle), 
					out width, out height, 
					out planes, out descriptor));
				// The native descriptor is an unmanaged value and must be converted before it can
				// be compared with a plane's DataType.
				return DataType.FromUnmanagedDescriptor(descriptor);
			}
		}
		
		/// <summary>
		/// Type of the samples used by this SampleList.
		/// </summary>
		[Category("Sample Image List")]
		[Description("Type of the samples used by this SampleList.")]
		public override Type SampleType
		{
			get
			{
				return typeof(Image);
			}
		}
	
		
		/// <summary>
		/// Set size, location and origin of the feature window.
		/// </summary>
		/// <param name="location">Location of the feature window (position of left top corner inside the image).</param>
		/// <param name="size">Size of the feature window.</param>
		/// <param name="origin">Location of the feature window origin in pixel coordinates measured from the left top corner of the feature window.</param>
		public void SetFeatureWindow(Point2D location, Size2D size, Point2D origin)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
			// Any negative native result is treated as rejected values and raised as
			// ArgumentException; no window values are checked on the managed side before the call.
			if (SilLib.SilSetFeatureWindow(SilLib.SilGetDataType(Handle),location.X, location.Y, size.Width, size.Height, origin.X, origin.Y) < 0)
				throw new ArgumentException(Properties.Messages.IncompatibleValues);
		}
		
		/// <summary>
		/// Check whether an image can be used as new sample.
		/// </summary>
		/// <remarks>
		/// The method determines whether an image is compatible to the image geometry of the sample
		/// images of this list. It checks the number of planes, identical data types in all planes, the data type, the width 
		/// and the height of the image.
		/// </remarks>
		/// <param name="img">image to be checked.</param>
		/// <returns>whether the image has to right format to be used as new sample.</returns>
		public bool IsCompatible(Image img)
		{
			// A null image reports false rather than throwing, so callers that need an exception
			// must check null themselves.
			if(img==null) return false;
			// Each of ImageDimension, ImageDataType and ImageSize queries the native geometry
			// again, so one call to this method makes several native calls.
			if(img.Planes.Count != ImageDimension) return false;
			// Only plane 0's data type is compared next, which is sufficient only because all
			// planes were just confirmed identical.
			if(!img.Planes.DataTypesIdentical) return false;
			if(img.Planes[0].DataType!=ImageDataType) return false;
			// Width and height are minimum checks, not equality: larger images pass because
			// samples are extracted from them at a given location.
			if(img.Width<ImageSize.Width) return false;
			if(img.Height<ImageSize.Height) return false;
			return true;
		}
		
		/// <summary>
		/// Creates a new native image inside the native sample database that contains an extraction from the given image.
		/// </summary>
		/// <param name="srcImage">source image for the native image data</param>
		/// <param name="extractionLocation">extraction location in the source image</param>
		protected internal IntPtr CreateNativeImageData(Image srcImage, Point2D extractionLocation)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleClassificationImageList).Name));
			if(srcImage==null)
				throw new ArgumentNullException("srcImage");
			// Compatibility is checked before the native call so a wrong plane count or data type
			// fails with IncompatibleImage instead of a less specific native error.
			if(!IsCompatible(srcImage))
				throw new ArgumentException(Properties.Messages.IncompatibleImage);
			// The extraction always uses the list's full ImageSize, so extractionLocation plus
			// ImageSize must lie inside srcImage; IsCompatible only guarantees the source is at
			// least that large. Example: a 100x80 source with a 64x64 list size accepts X in 0..36
			// and Y in 0..16.
			IntPtr hImage = SilLib.SilCreateImageData( srcImage.Handle, extractionLocation.X, extractionLocation.Y, ImageSize.Width, ImageSize.Height);
			// A zero handle is the only failure signal here and is reported against
			// extractionLocation, since plane count, data type and minimum size were already
			// checked by IsCompatible.
			if(hImage==IntPtr.Zero)
				throw new ArgumentException(Properties.Messages.IncompatibleValues, "extractionLocation");
			return hImage;
		}
		
		/// <summary>
		///  Returns the image sample at the specified index.
		/// </summary>
		/// <param name="sampleIndex">Index of the sample to retrieve</param>
		/// <returns>Newly created image.</returns>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sampleIndex"/> outside the range of valid samples.</exception>
		public Image GetSampleImage(int sampleIndex)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleClassificationImageList).Name));
			// Valid indices run from 0 to NumSamples - 1; an empty list rejects every index.
			if( sampleIndex <0 || sampleIndex >= NumSamples)
				throw new ArgumentOutOfRangeException(String.Format(Properties.Messages.ValueOutOfRange, 0, "sampleIndex", this.NumSamples));

			IntPtr hImage = IntPtr.Zero;
			// The native result of SilGetImageData is not checked here; hImage stays IntPtr.Zero
			// if the call does not set it.
			SilLib.SilGetImageData( SilLib.SilGetData( Handle, sampleIndex), out hImage);
			// ShareObject.No is passed, so the returned Image is created as a new object per call,
			// as the returns tag states.
			return Image.FromHandle( hImage, ShareObject.No );
		}

		#region SampleImageList.ImageLabelInfo
		
		/// <summary>
		/// Information related to one class the sample image list.
		/// </summary>
		/// <typeparam name="TLabel">Data type of the labels. Note that every cell in the image list has a CriterionType determined value associated with it.</typeparam>
		public readonly struct ImageLabelInfo<TLabel> : ILabelInfo, ISampleListChild
		{
	
			/// <summary>
			/// Constructor (only callable from inside this package). 
			/// </summary>
			internal ImageLabelInfo( SampleList parentList, TLabel label)
			{
				// Assigning default first sets every field before the individual assignments,
				// which a struct constructor requires.
				this = default(ImageLabelInfo<TLabel>);
				this.parent_ = parentList;
				this.label_ = label;
				// The collection is given this struct as its parent label; being a copy of a
				// readonly struct, it holds the same parent list and label values.
				this.samples_ = new ImageCollection(this);
			}
			
			#region ImageLabelInfo Properties
			/// <summary>
			/// Collection of samples.
			/// </summary>
			[Category("Manto2")]
			[Description("Collection of samples in the image List.")]
			public ImageCollection Samples
			{
				get { 
					if( parent_.IsDisposed)
						throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
					return samples_;
				}
			}
						
			/// <summary>
			/// Index of this label. Note that the label index may change if the set of classes in a sample list is modified.
			/// </summary>
			[Category("Manto2")]
			[Description("Index of this label. Note that the label index may change if the set of classes in a sample list is modified.")]
			public int Index
			{
				get	{
					if(parent_.IsDisposed)
						throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
					// The index is looked up from the label on each read, so it follows any
					// reordering of classes in the parent list.
					return parent_.LabelToIndex<TLabel>(label_);
				}
			}
			
			/// <summary>
			/// Label of this class.
			/// </summary>
			[Category("Manto2")]
			[Description("Label of this class.")]
			public TLabel Label
			{
				get	{
					if(parent_.IsDisposed)
						throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(SampleList).Name));
					return label_;
				}
			}
						
			/// <summary>
			/// Type of the labels.
			/// </summary>
			[Category("Manto2")]
			[Description("Type of the labels.")]
			public Type LabelType
			{
				get	{
					return typeof(TLabel);
				}
			}
			#endregion
			
			#region ImageLabelInfo Methods
			/// <summary>
			/// Update label.
			/// </summary>
			/// <param name="label">new label</param>
			internal void Relabel(TLabel label)
			{
				// Relabel goes through the current Index, so it acts on whatever position the
				// label holds at the time of the call.
				parent_.Relabel<TLabel>( Index, label, false);
			}
			#endregion

			#region ILabelInfo Members

			/// <summary>
			/// Sample list this label belongs to.
			/// </summary>
			public SampleList ParentList
			{
				// ParentList does not check disposal, unlike the other members, so it remains
				// readable after the parent is disposed.
				get { return parent_; }
			}

			#endregion
			
			#region SampleListClass Data
			private readonly ImageCollection samples_; // the classification samples of the list
			private readonly TLabel label_;
			internal readonly SampleList parent_;
			#endregion
						
		}
		#endregion
		
		#region SampleImageList.ImageCollection
		/// <summary>
		/// Collection class for Image samples.
		/// </summary>
		public sealed class ImageCollection : SampleCollection<Image>
		{
			internal ImageCollection(ILabelInfo parentClass)
				: base(parentClass)
			{
			}
	
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			protected override Image GetData(IntPtr dataHandle)
			{
				// GetData delegates handle-to-image conversion to GetImage from the base
				// collection.
				return GetImage(dataHandle);
			}
		}
		#endregion
		
	}
}
