using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Evtetix.Cvb.Manto.Properties;

namespace Evtetix.Cvb.Manto
{
    /// <summary>
    /// Container type for grey-level images used to train a Classifier
    /// </summary>
    public class SampleImageList : INativeHandle, IDisposable
    {
        //////////////////////////////////////////////////////////////////
        // Types
        //////////////////////////////////////////////////////////////////

        /// <summary>
        /// Collection type for the sample images of a single class.
        /// Implements IEnumerable&lt;Image&gt;.
        /// </summary>
        public sealed class SampleInformationCollection : IEnumerable<Image>
        {
            //////////////////////////////////////////////////////////////////
            // Data
            //////////////////////////////////////////////////////////////////

            private readonly ClassInformation parent_;

            //////////////////////////////////////////////////////////////////
            // Construct
            //////////////////////////////////////////////////////////////////

            /// <summary/>
            internal SampleInformationCollection(ClassInformation parentClass)
            {
                parent_ = parentClass;
            }

            //////////////////////////////////////////////////////////////////
            // State/Info
            //////////////////////////////////////////////////////////////////

            /// <summary>
            /// Number of sample images in the current class
            /// </summary>
            [Category("Manto")]
            [Description("Number of sample images in the current class.")]
            public int Count
            {
                get
                {
                    if (parent_.parent_.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                    return MantoLib.GetImageListNumSamples(parent_.parent_.Handle, parent_.Name);
                }
            }

            //////////////////////////////////////////////////////////////////
            // Access Methods
            //////////////////////////////////////////////////////////////////

            /// <summary>
            /// Returns an image in this class
            /// </summary>
            /// <returns>A image</returns>
            public Image this[int index]
            {
                get
                {
                    if (parent_.parent_.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                    // Count is a native query, so the valid range reflects the list's current
                    // state.
                    if (index < 0 || index >= Count)
                        throw new ArgumentOutOfRangeException(nameof(index), string.Format(Messages.ValueOutOfRange, 0, index, Count));
                    IntPtr handle = MantoLib.GetImageListItem(parent_.parent_.Handle, parent_.Name, index);
                    Trace.Assert(handle != IntPtr.Zero, Messages.ImplementationError);
                    return Image.FromHandle(handle);
                }
            }

            //////////////////////////////////////////////////////////////////
            // Modification Methods
            //////////////////////////////////////////////////////////////////

            /// <summary>
            /// Add a new sample image to this class
            /// </summary>
            /// <param name="image">Image to be added</param>
            /// <param name="position">Position the image shall be added at</param>
            public void Add(Image image, Point2D position)
            {
                if (parent_.parent_.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                parent_.parent_.AddClassSample(parent_.Name, image, position);
            }

            /// <summary>
            /// Remove an image from this class
            /// </summary>
            /// <param name="index">Index of the image to be removed</param>
            public void Remove(int index)
            {
                if (parent_.parent_.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index), string.Format(Messages.ValueOutOfRange, 0, index, Count));
                bool success = MantoLib.DeleteImageListItem(parent_.parent_.Handle, parent_.Name, index);
                Trace.Assert(success, Messages.ImplementationError);
            }
            
            /// <summary>
            /// Move a sample image to another class in the image list
            /// </summary>
            /// <param name="index">Index of the image to be moved</param>
            /// <param name="name">Name of the target class</param>
            public void MoveToClass(int index, string name)
            {
                if (parent_.parent_.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                if (name == null)
                    throw new ArgumentNullException(nameof(name));
                if (name == string.Empty)
                    throw new ArgumentException(string.Format(Messages.UnsupportedValue, "empty string", "any non-empty string"));
                // The target class must already exist, because moving a sample never creates a
                // class.
                if (!parent_.parent_.Classes.Contains(name))
                    throw new InvalidOperationException(string.Format(Messages.InvalidOperation, "Move sample to another class", "class name '" + name + "' does not exist in this image list."));
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index), string.Format(Messages.ValueOutOfRange, 0, index, Count));
                bool success = MantoLib.ChangeImageListItemClassID(parent_.parent_.Handle, parent_.Name, index, name);
                Trace.Assert(success, Messages.ImplementationError);
            }

            /// <summary>
            /// Remove all images images from this class.
            /// </summary>
            public void Clear()
            {
                // Count is queried again on each pass, and index 0 is removed until the class is
                // empty.
                while (Count > 0)
                    Remove(0);
            }

            IEnumerator<Image> IEnumerable<Image>.GetEnumerator()
            {
                int currentIndex = 0;
                // Count is read again on each step, so changes made while enumerating change which
                // items are visited.
                while (currentIndex < Count)
                    yield return this[currentIndex++];
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return (this as IEnumerable<Image>).GetEnumerator();
            }
        }

        /// <summary>
        /// Information about a single class in the list
        /// </summary>
        public struct ClassInformation
        {
            //////////////////////////////////////////////////////////////////
            // Data
            //////////////////////////////////////////////////////////////////
            
            private readonly SampleInformationCollection samples_;
            private string name_;
            internal readonly SampleImageList parent_;
            
            //////////////////////////////////////////////////////////////////
            // Construct
            //////////////////////////////////////////////////////////////////

            /// <summary/>
            internal ClassInformation(SampleImageList parentList, string classID)
            {
                Trace.Assert(parentList != null, Messages.ImplementationError);
                Trace.Assert(parentList.ContainsClass(classID));
                parent_ = parentList;
                name_ = classID;
                samples_ = null;
                // A struct constructor must assign every field before 'this' can be passed on, so
                // samples_ is set to null first. The collection receives a copy of this struct, so
                // it keeps the class name that was current at this point.
                samples_ = new SampleInformationCollection(this);
            }
            
            //////////////////////////////////////////////////////////////////
            // Properties
            //////////////////////////////////////////////////////////////////
            /// <summary>
            /// Returns the Sample images contained in the current class
            /// </summary>
            /// <returns>A collection of images containing the sample images in the current class.</returns>
            [Category("Manto")]
            [Description("Collection of samples in the image List.")]
            public SampleInformationCollection Samples
            {
                get
                {
                    if (parent_.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                    return samples_;
                }
            }

            /// <summary>
            /// Index number of this class in its parent classifier
            /// </summary>
            [Category("Manto")]
            [Description("Index of this class. Note that the class index may change if the set of classes in an image list is modified.")]
            public int Index
            {
                get
                {
                    if (parent_.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                    return parent_.ClassIDToClassIndex(name_);
                }
            }

            /// <summary>
            /// Name of this class. Can be an empty string.
            /// </summary>
            /// <value>Name of this class</value>
            [Category("Manto")]
            [Description("Index of this class. Note that the class index may change if the set of classes in an image list is modified.")]
            public string Name
            {
                get
                {
                    if (parent_.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                    return name_;
                }
                set
                {
                    if (parent_.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                    if (value == null)
                        throw new ArgumentNullException();
                    if (value == string.Empty)
                        throw new ArgumentException(string.Format(Messages.UnsupportedValue, "(null)", "not null"));
                    // Renaming to an existing name is refused here. Merging classes is done
                    // through MergeClasses instead.
                    if (parent_.ContainsClass(value))
                        throw new InvalidOperationException(Messages.ClassMerge);
                    if (!parent_.ChangeImageListClassID(name_, value))
                        throw new Exception(string.Format(Messages.OperationFailed, "Class rename"));
                    name_ = value;
                }
            }

            /// <summary>
            /// Tests whether this class serves as the excluded class in the parent classifier
            /// </summary>
            [Category("Manto")]
            [Description("True if this class currently is being used as the excluded class, false otherwise.")]
            public unsafe bool IsExcludedClass
            {
                get
                {
                    if (parent_.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                    bool excluded = Name == new string((sbyte*)MantoLib.GetImageListExcludedClass(parent_.Handle));
                    // The name-based test and the index-based test must agree. The assertion
                    // checks both views against each other.
                    Trace.Assert(excluded == (Index == parent_.ExcludedClassIndex), Messages.ImplementationError);
                    return excluded;
                }
            }

            //////////////////////////////////////////////////////////////////
            // Methods
            //////////////////////////////////////////////////////////////////

            /// <summary>
            /// Add a single image to this class of the given image list
            /// </summary>
            /// <param name="image">Image the sample image is taken from</param>
            /// <param name="position">Position within the image of the extraction context, to extract the sample image at</param>
            public void AddSample(Image image, Point2D position)
            {
                parent_.AddClassSample(name_, image, position);
            }
        }

        /// <summary>
        /// Collection type for class information
        /// </summary>
        public sealed class ClassInformationCollection : InfoCollection<SampleImageList, ClassInformation>
        {
            //////////////////////////////////////////////////////////////////
            // Construction
            //////////////////////////////////////////////////////////////////
            
            internal ClassInformationCollection(SampleImageList parentList)
                : base(parentList)
            { }

            /// <summary>
            /// Returns the number of classes in the image list.
            /// </summary>
            protected override int GetCount()
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return MantoLib.GetImageListNumClasses(Parent.Handle);
            }

            /// <summary>
            /// Returns information about a single class in the image list.
            /// </summary>
            /// <param name="index">Index of the class being queried</param>
            /// <returns>Class information structure passed as return value</returns>
            protected override ClassInformation GetInfo(int index)
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index), string.Format(Messages.ValueOutOfRange, 0, index, Count));
                string classID = Parent.ClassIndexToClassID(index);
                return new ClassInformation(Parent, classID);
            }

            //////////////////////////////////////////////////////////////////
            // CLASS ACCESS methods
            //////////////////////////////////////////////////////////////////

            /// <summary>
            /// Returns information of the class with the given index in the image list.
            /// </summary>
            /// <param name="index">Index of the class to be returned</param>
            /// <returns>Class information structure passed as return value</returns>
            public ClassInformation this[int index]
            {
                get { return GetInfo(index); }
            }

            /// <summary>
            /// Returns information of the class with the given name in the image list.
            /// </summary>
            /// <param name="name">Name of the class to be returned</param>
            /// <returns>Class information structure passed as return value</returns>
            public ClassInformation this[string name]
            {
                get
                {
                    if (Parent.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));
                    // A negative index means that the name is not present.
                    int index = Parent.ClassIDToClassIndex(name);
                    if (index < 0)
                        throw new KeyNotFoundException(string.Format(Messages.KeyNotFound, name));
                    return GetInfo(index);
                }
            }

            //////////////////////////////////////////////////////////////////
            // CLASS MODIFICATION methods
            //////////////////////////////////////////////////////////////////

            /// <summary>
            /// Created a new class of the given name in the image list.
            /// </summary>
            /// <param name="name">Name of the new class</param>
            public void Create(string name)
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                // The existence check runs before the null check. A null name still reaches
                // ArgumentNullException, because ContainsClass throws it itself.
                if (Parent.Classes.Contains(name))
                    throw new InvalidOperationException(string.Format(Messages.InvalidOperation, "Class creation", "class named '" + name + "' already exists"));
                if (name == null)
                    throw new ArgumentNullException(nameof(name));
                if (name == string.Empty)
                    throw new InvalidOperationException(string.Format(Messages.InvalidOperation, "Class creation", "classes with empty names are not allowed"));
                Size2D size = Parent.FeatureWindowSize;
                // The window is widened by sqrt(2) so a rotated feature window still fits, then by
                // FringeFactor, and truncated to int. For example, a width of 32 gives 32 * 1.4142
                // * 1.3 = 58.8, which becomes 58.
                size.Width = (int)(size.Width * Math.Sqrt(2) * FringeFactor);
                size.Height = (int)(size.Height * Math.Sqrt(2) * FringeFactor);
                // Room for the shift in both directions is added on top. With MaxTranslation.X = 4
                // the width of 58 becomes 66.
                size.Width += 2 * Parent.MaxTranslation.X;
                size.Height += 2 * Parent.MaxTranslation.Y;
                using (Image image = new Image(size.Width, size.Height, Parent.FeatureWindowDimension))
                {
                    // The blank image is sized so that it has an extractable area for this list's
                    // geometry, and its top-left corner is used as the sample position.
                    Rect extractableRect = Parent.MaximumExtractableRectangle(image);
                    // Adding one sample is how the class gets created here, because no call in
                    // this code creates an empty class directly.
                    Parent.AddClassSample(name, image, extractableRect.Location);
                }
                // The placeholder sample is removed again, so Create leaves the new class with no
                // samples.
                Parent.Classes[name].Samples.Clear();
            }

            /// <summary>
            /// Tests if a certain class exists in the image list.
            /// </summary>
            /// <param name="name">Name of the class to be tested for</param>
            /// <returns>True if a class of the given name is contained in the image list</returns>
            public bool Contains(string name)
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return Parent.ContainsClass(name);
            }

            /// <summary>
            /// Remove all classes from image list.
            /// </summary>
            public void Clear()
            {
                // Classes are removed from the front until none remain. A removal that fails and
                // returns false would repeat forever.
                while (Count > 0)
                    Remove(0);
            }

            /// <summary>
            /// Deletes an existing class from the Imagelist. This operation inherently lacks atomicity.
            /// </summary>
            /// <param name="Index">Index of the class to be deleted</param>
            /// <returns>True if successful</returns>
            public bool Remove(int Index)
            {
                return Parent.RemoveClass(Index);
            }

            /// <summary>
            /// Deletes an existing class from the Imagelist. This operation inherently lacks atomicity.
            /// </summary>
            /// <param name="ID">ID of the class to be deleted</param>
            /// <returns>True if successful</returns>
            public bool Remove(string ID)
            {
                return Parent.RemoveClass(ID);
            }
        }

        //////////////////////////////////////////////////////////////////
        // Data
        //////////////////////////////////////////////////////////////////
        private SafeMantoImageListHandle handle_;
        private int maxRotation_;
        private Point2D maxTranslations_;
        private ClassInformationCollection classes_;
        private int featureWindowDimension_;
        private Size2D featureWindowSize_;
        private Point2D featureWindowOrigin_;
        private string fileName_ = string.Empty;
        internal const double FringeFactor = 1.3;

        //////////////////////////////////////////////////////////////////
        // Construction methods
        //////////////////////////////////////////////////////////////////

        /// <summary>
        /// Load a sample image list from disk
        /// </summary>
        /// <param name="fileName">File to load image list from</param>
        public SampleImageList(string fileName)
        {
            //////////////////////////////////////////////////////////////
            // Environment variables
            fileName = Environment.ExpandEnvironmentVariables(fileName);

            //////////////////////////////////////////////////////////////
            // Try native load
            IntPtr handle;
            MantoLib.LoadImageList(fileName, out handle);
            // The native load is tried a second time before the reason for the failure is looked
            // up.
            if (handle == IntPtr.Zero)
                MantoLib.LoadImageList(fileName, out handle);  // Try again
            // When both attempts fail, a missing file raises FileNotFoundException and any other
            // cause raises FileLoadException.
            if (handle == IntPtr.Zero)
            {
                // Determine why file cannot be loaded
                try { if (!new FileInfo(fileName).Exists) throw new FileNotFoundException(string.Format(Messages.FileNotFound, "Manto image List", fileName), fileName); }  // File does not exist?
                catch { throw; }                                                                                                // Any other problem
                throw new FileLoadException(string.Format(Messages.LoadFailure, "Manto image List", fileName), fileName);      // File does exist but can't be loaded
            }
            // The file name is recorded only after a load has succeeded.
            fileName_ = fileName;

            //////////////////////////////////////////////////////////////
            // Initialize
            Init(handle);
        }

        /// <summary>
        /// Creates a copy of the image list passed in the parameter list. Clone or Copy constructor
        /// </summary>
        /// <param name="sourceList">Image list to make a copy of</param>
        public SampleImageList(SampleImageList sourceList)
        {
            //////////////////////////////////////////////////////////////
            // Create a compatible image list
            Exception ex = CreateImageList(sourceList.FeatureWindowSize, sourceList.FeatureWindowDimension, sourceList.FeatureWindowOrigin, sourceList.MaxTranslation, (int)Math.Round(sourceList.MaxRotation.Deg), out IntPtr handle);
            if (ex != null)
                throw ex;
            if (handle == IntPtr.Zero)
                throw new OutOfMemoryException();

            //////////////////////////////////////////////////////////////
            // Initialize
            Init(handle);

            //////////////////////////////////////////////////////////////
            // Create all classes first, thereafter copy the samples only:
            // the extractable light nay be smaller than the source class light
            // since only those classes with samples size bigger than the class size are used to
            // determine the extractalble rectangle. The source class has MaxOffsets bigger than
            // the destination list so samples that fit into the source list may not fit into
            // the destination list class.
            foreach (ClassInformation c in sourceList.Classes)
                Classes.Create(c.Name);
            // CopyClass adds the samples of each class at the centre of the destination's
            // extractable rectangle.
            foreach (ClassInformation c in sourceList.Classes)
                CopyClass(sourceList, c.Name, this);

            //////////////////////////////////////////////////////////////
            // Copy over excluded class
            ExcludedClassIndex = sourceList.ExcludedClassIndex;
        }

        /// <summary>
        /// Creates a new empty sample image list.
        /// The class will no classes and not sample images.
        /// Use the Add/Remove and Classes functions to create classifiers and add/remove associated sample images.
        /// </summary>
        /// <param name="featureWindowSize">Size of the feature window images will be extracted with</param>
        /// <param name="featureWindowDimension">Pixel extent of the feature window images will be extracted with</param>
        /// <param name="featureWindowOrigin">Top-left corner of the feature window images will be extracted with</param>
        /// <param name="maxTranslation">Maximum X / Y translations that will be applied to image samples</param>
        /// <param name="maxRotation">Maximum rotation to be applied to image samples</param>
        public SampleImageList(Size2D featureWindowSize, int featureWindowDimension, Point2D featureWindowOrigin, Point2D maxTranslation, Angle maxRotation)
        {
            //////////////////////////////////////////////////////////////
            // Try native load
            Exception ex = CreateImageList(featureWindowSize, featureWindowDimension, featureWindowOrigin, maxTranslation, (int)Math.Round(maxRotation.Deg), out IntPtr handle);
            if (ex != null)
                throw ex;
            if (handle == IntPtr.Zero)
                throw new OutOfMemoryException();

            //////////////////////////////////////////////////////////////
            // Initialize
            Init(handle);
        }

        private void Init(IntPtr handle)
        {
            Trace.Assert(handle != IntPtr.Zero, Messages.ImplementationError);
            handle_ = new SafeMantoImageListHandle(handle);
            // The geometry is read once and cached. The properties below return these cached
            // values and do not query the handle again.
            MantoLib.GetImageListDimensions(handle, out int width, out int height, out int originX, out int originY, out featureWindowDimension_);
            featureWindowSize_ = new Size2D(width, height);
            featureWindowOrigin_ = new Point2D(originX, originY);
            // The origin variables are reused here to receive the maximum X and Y displacement.
            MantoLib.GetImageListDisplacements(handle, out originX, out originY, out maxRotation_);
            maxTranslations_ = new Point2D(originX, originY);
            classes_ = new ClassInformationCollection(this);
        }
        
        //////////////////////////////////////////////////////////////////
        // Destruction
        //////////////////////////////////////////////////////////////////
        /// <summary/>
        ~SampleImageList()
        {
            // The finalizer passes false and only releases the native handle.
            Dispose(false);
        }

        /// <summary>
        /// Actual disposal funcationality
        /// </summary>
        /// <param name="disposing">True if explicitely disposing this object, False when called automatically (i.e. via Finalizer)</param>
        protected virtual void Dispose(bool disposing)
        {
            /////////////////////////////////////////////////////////////////
            // Dispose of unmanaged resource
            handle_?.Dispose();
        }

        /// <summary>
        /// Event signalled when object is about to become disposed
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Releases allocated resourses
        /// </summary>
        public void Dispose()
        {
            // Exceptions thrown by handlers are swallowed so that the handle is still released and
            // finalization is still suppressed.
            if (ObjectDisposing != null)
                try { ObjectDisposing(this); }
                catch { /* ignore any exception thrown by a handler */ }
            /////////////////////////////////////////////////////////////////
            // Dispose of resources, perform same actions for IDisposable as for destructor
            Dispose(true);
            // The handle has already been released, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        //////////////////////////////////////////////////////////////////
        // INativeHandle members
        //////////////////////////////////////////////////////////////////
        /// <summary>
        /// Get underlying MANTO image list handle
        /// </summary>
        [Browsable(false)]
        public IntPtr Handle
        {
            get
            {
                return handle_.NativeHandle;
            }
        }

        /// <summary>
        /// Test whether image list has been disposed
        /// </summary>
        [Category("Behavior")]
        [Description("Tests if the native handle has already been disposed.")]
        public bool IsDisposed
        {
            get
            {
                return handle_.IsInvalid;
            }
        }

        //////////////////////////////////////////////////////////////////
        // General properties
        //////////////////////////////////////////////////////////////////
        /// <summary>
        /// Filename of image list (i.e., last file saved to or initially loaded from)
        /// </summary>
        /// <value>
        /// Name of file to which this image list was saved or from which it was loaded.
        /// An empty string is returned if no specific file is associated with this image list.
        /// </value>
        [Category("Manto")]
        [Description("Name of the file from which this image list was loaded or to which this image list was saved.")]
        public string FileName
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return fileName_;
            }
        }

        /// <summary>
        /// Get the MANTO library version
        /// </summary>
        public static Version MantoVersion
        {
            get
            {
                MantoLib.GetSILVersion(IntPtr.Zero, out int revision, out int version);
                // The packed integer holds one decimal digit per version part. For example, 4321
                // gives 4.3.2.1.
                return new Version(version / 1000, (version % 1000) / 100, (version % 100) / 10, version % 10);
            }
        }

        /// <summary>
        /// Get the schema version used to store Manto image lists
        /// </summary>
        [Category("Manto")]
        [Description("Schema version of the Sample Image List.")]
        public Version Version
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                MantoLib.GetSILVersion(Handle, out int version, out int revision);
                // This uses the same digit decoding as MantoVersion, so 1203 gives 1.2.0.3.
                return new Version(version / 1000, (version % 1000) / 100, (version % 100) / 10, version % 10);
            }
        }

        /// <summary>
        /// Get the image containing the mask to be applied during learning.
        /// The mask is a grey-level image. It's size must be identical to the feature window size.
        /// There is no way to remove the mask completely, the mask can switched OFF by
        /// loading an all 255 image.
        /// </summary>
        [Category("Manto")]
        [Description("Mask image to be applied during learning a classifier. The mask image must have the same size as the feature window!")]
        public Image MaskImage
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                IntPtr maskHandle = MantoLib.GetImageListMask(Handle);
                if (maskHandle == IntPtr.Zero)
                    return null;
                return Image.FromHandle(maskHandle);
            }

            set
            {
                if (value == null)
                {
                    // Assigning null passes a zero handle to the native mask setter.
                    MantoLib.SetImageListMask(Handle, IntPtr.Zero);
                    return;
                }
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                if (value.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Image).Name));
                // The mask must match the feature window exactly. A size mismatch throws before
                // the native call is made.
                if (value.Size != FeatureWindowSize)
                    throw new InvalidOperationException(string.Format(Messages.InvalidOperation, "Set Mask", "mask size differs from feature window size"));

                bool success = MantoLib.SetImageListMask(Handle, value.Handle);
                Trace.Assert(success, Messages.ImplementationError);
            }
        }

        /// <summary>
        /// Maximum allowed rotation for rotation-tolerance operation
        /// </summary>
        [Category("Manto")]
        [Description("Maximum rotation possible for automatic sample generation (in degrees).")]
        public Angle MaxRotation
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return new Angle(true) { Deg = maxRotation_ };
            }
        }

        /// <summary>
        /// Maximum allowed x- and y-Offset for Shift-tolerance operation
        /// </summary>
        [Category("Manto")]
        [Description("Maximum translation in X and Y direction for automatic sample generation.")]
        public Point2D MaxTranslation
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return maxTranslations_;
            }
        }

        /// <summary>
        /// Returns the Imagelist's class container
        /// </summary>
        /// <returns>A collection of image lists containing the classes</returns>
        [Category("Manto")]
        [Description("The classes contained in the image list.")]
        public ClassInformationCollection Classes
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return classes_;
            }
        }

        /// <summary>
        /// Dimension of feature window
        /// </summary>
        /// <returns>Ditendion of the Feature window in Pixel</returns>
        [Category("Manto")]
        [Description("Dimension of the image list's feature window.")]
        public int FeatureWindowDimension
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return featureWindowDimension_;
            }
        }

        /// <summary>
        /// Size of the subimage which will be extracted from an image by the extraction process
        /// </summary>
        [Category("Manto")]
        [Description("Size of the image list's feature window.")]
        public Size2D FeatureWindowSize
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return featureWindowSize_;
            }
        }

        /// <summary>
        /// Position of the subimage the extraction process yields relativ to the given position
        /// </summary>
        [Category("Manto")]
        [Description("Origin of the image list's feature window.")]
        public Point2D FeatureWindowOrigin
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                return featureWindowOrigin_;
            }
        }

        /// <summary>
        /// Set/Get the index number of the excluded class.
        /// There is alway one and only one single dedicated excluded class for each classifier.
        /// </summary>
        [Category("Manto")]
        [Description("Index of the excluded class.")]
        public unsafe int ExcludedClassIndex
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
                // The native call returns a narrow C string, which is converted through sbyte*. An
                // empty name means that no excluded class is set.
                string ecls = new string((sbyte*)MantoLib.GetImageListExcludedClass(Handle));
                if (ecls == null || ecls == string.Empty)
                    return -1;
                // The cached name is mapped back to the current index, because indices can shift
                // when classes change.
                return ClassIDToClassIndex(ecls);
            }
            set
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Classifier).Name));
                // -1 is allowed and clears the excluded class. Any other value must be a valid
                // class index.
                if (value < -1 || value >= Classes.Count)
                    throw new ArgumentOutOfRangeException(nameof(value), string.Format(Messages.ValueOutOfRange, -1, value, Classes.Count));
                // An empty string is passed to the native side to mean that no class is excluded.
                MantoLib.SetImageListExcludedClass(Handle, (value == -1) ? string.Empty : ClassIndexToClassID(value));
            }
        }

        //////////////////////////////////////////////////////////////////
        // Extraction window position calculation methods
        //////////////////////////////////////////////////////////////////
        /// <summary>
        /// Determines the image area that experiences feature extraction
        /// during a learning operation on the current image list.
        /// </summary>
        /// <returns>The area of an image exciting feature extraction during learning.</returns>
        public Rect GetTotalExtractionWindow()
        {
            return GetTotalExtractionWindow(FeatureWindowSize, FeatureWindowOrigin, MaxTranslation, MaxRotation);
        }

        /// <summary>
        /// Calculates the total extraction window of the given parameter set
        /// </summary>
        /// <param name="featureWindowSize">Size of the feature window to extract</param>
        /// <param name="featureWindowOrigin">Origin of the feature window relative to the current position</param>
        /// <param name="maxTranslation">Allowed translations for Manto automatic offset generation</param>
        /// <param name="maxRotation">Allowed rotations for Manto automatic offset generation</param>
        /// <returns>The area of an image exciting feature extraction during learning.</returns>
        public static Rect GetTotalExtractionWindow(Size2D featureWindowSize, Point2D featureWindowOrigin, Point2D maxTranslation, Angle maxRotation)
        {
            /////////////////////////////////////////////////////////////////
            // Basic window
            maxRotation.IsTrimmed = false;
            // Negative angles are brought into the non-negative range by adding full turns. For
            // example, -30 becomes 330.
            while (maxRotation.Deg < 0)
                maxRotation.Deg += 360;
            // The window is expressed relative to the extraction position. With an origin of
            // (10,10) and a size of 32x32, the four values are -10, -10, 21 and 21.
            Rect totalExtractionWindow = new Rect(
                    -featureWindowOrigin.X,
                    -featureWindowOrigin.Y,
                    featureWindowSize.Width  - featureWindowOrigin.X - 1,
                    featureWindowSize.Height - featureWindowOrigin.Y - 1
            );

            /////////////////////////////////////////////////////////////////
            // Add rounding safely window
            RectD rotated = ArcRect(new Point2Dd(totalExtractionWindow.Left,  totalExtractionWindow.Top),    maxRotation);
            RectD helper  = ArcRect(new Point2Dd(totalExtractionWindow.Left,  totalExtractionWindow.Bottom), maxRotation);
            rotated = RectD.Union(rotated, helper);
            helper  = ArcRect(new Point2Dd(totalExtractionWindow.Right, totalExtractionWindow.Top),    maxRotation);
            rotated = RectD.Union(rotated, helper);
            helper  = ArcRect(new Point2Dd(totalExtractionWindow.Right, totalExtractionWindow.Bottom), maxRotation);
            rotated = RectD.Union(rotated, helper);
            // The bounds are rounded outward to whole pixels and then grown by the translation on
            // each side.
            totalExtractionWindow.Left   = (int)Math.Floor(rotated.Left) - maxTranslation.X;
            totalExtractionWindow.Top    = (int)Math.Floor(rotated.Top) - maxTranslation.Y;
            // Subtracting the negated translation adds it, so Right and Bottom grow outward in the
            // same way that Left and Top shrink.
            totalExtractionWindow.Right  = (int)Math.Ceiling(rotated.Right) - -maxTranslation.X;
            totalExtractionWindow.Bottom = (int)Math.Ceiling(rotated.Bottom) - -maxTranslation.Y;

            return totalExtractionWindow;
        }

        private static RectD ArcRect(Point2Dd vector, Angle dalpha)
        {
            // The rectangle starts as the point itself, and a zero-length vector is returned
            // unchanged.
            RectD arcRect = new RectD(vector.X, vector.Y, vector.X, vector.Y);

            // no vector? No Problem, just return it ...
            if(vector.Length > 0)
            {
                // rotate the vector to both ends of the arc ...
                Angle oAlpha = AngleMath.Atan2(vector.Y, vector.X);
                // Rotating the vector by -dalpha and +dalpha gives the two end points of the arc.
                Point2Dd min = (new Matrix2D(-1 * dalpha)) * vector;
                Point2Dd max = (new Matrix2D( 1 * dalpha)) * vector;

                // start and end points are max in any case ...
                if(min.X < arcRect.Left)  arcRect.Left  = min.X;
                if(max.X < arcRect.Left)  arcRect.Left  = max.X;
                if(min.X > arcRect.Right) arcRect.Right = min.X;
                if(max.X > arcRect.Right) arcRect.Right = max.X;
                if(min.Y < arcRect.Top)   arcRect.Top   = min.Y;
                if(max.Y < arcRect.Top)   arcRect.Top   = max.Y;
                if(min.Y > arcRect.Bottom)arcRect.Bottom= min.Y;
                if(max.Y > arcRect.Bottom)arcRect.Bottom= max.Y;

                // The arc spans from oAlpha - dalpha to oAlpha + dalpha. An axis direction that
                // falls inside this range is an extreme point of the arc, where the circle reaches
                // its full radius.
                Angle startA = oAlpha - dalpha;
                Angle stopA  = oAlpha + dalpha;
                // Each axis angle is tested at -360, 0 and +360 degrees, so an arc whose range
                // wraps past 0 or 360 still finds its crossings.
                for(int i =-1; i < 2; i++)
                {
                    // A crossing at 0 degrees pushes Right out to the radius. The tests below
                    // handle 90 degrees for Bottom, 180 for Left and 270 for Top.
                    if(startA.Deg <=   0  + i*360 && (   0  + i*360) <= stopA.Deg)
                        arcRect.Right  = vector.Length;
                    if(startA.Deg <=  90  + i*360 && ( 90   + i*360) <= stopA.Deg)
                        arcRect.Bottom = vector.Length;
                    if(startA.Deg <= 180  + i*360 && (180   + i*360) <= stopA.Deg)
                        arcRect.Left   =-vector.Length;
                    if(startA.Deg <= 270  + i*360 && (270   + i*360) <= stopA.Deg)
                        arcRect.Top    =-vector.Length;
                }
            }

            return arcRect;
        }

        /// <summary>
        /// Calculates the maximum extractable rectangle for the given image.
        /// May return invalid values (empty rectangle) if the properties of 
        /// the given image don't match the image the Imagelist is build upon.
        /// </summary>
        /// <param name="image">The image to be matched</param>
        /// <returns>The absolute maximum rectangle to be extracted during a feature extraction training</returns>
        public Rect MaximumExtractableRectangle(Image image)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (image.IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Image).Name));
            // When the native call fails, the result is Rect.Empty.
            if (!MantoLib.GetImageListMaxSampleRect(Handle, image.Handle, out int minx, out int miny, out int maxx, out int maxy))
                return Rect.Empty;
            // The corners go in as they are. For example, corners (5,5) and (40,30) give a width of
            // 36 and a height of 26.
            return new Rect(minx, miny, maxx, maxy);
        }

        //////////////////////////////////////////////////////////////////
        // I/O methods
        //////////////////////////////////////////////////////////////////

        /// <summary>
        /// Stores this sample image list to a file on disk
        /// </summary>
        /// <param name="fileName">Name of the file to save the classifier to.
        /// Any FileName() information prior to a succesful Save() operation will not alter FileName()'s value.</param>
        public void Save(string fileName)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));
            if (!MantoLib.StoreImageList(fileName, Handle))
                throw new IOException(string.Format(Messages.SaveFailure, "Manto image List", fileName));
            // The file name changes only after a successful store, so a failed save keeps the
            // previous name.
            fileName_ = fileName;
        }

        //////////////////////////////////////////////////////////////////
        // Manipulation
        //////////////////////////////////////////////////////////////////

        /// <summary>
        /// Change the name of the given class in the image list.
        /// </summary>
        /// <param name="oldName">Current name of the class to change</param>
        /// <param name="newName">New name of the class to be applied</param>
        /// <returns>True if the operation succeeds</returns>
        internal bool ChangeImageListClassID(string oldName, string newName)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (oldName == null)
                throw new ArgumentNullException(nameof(oldName));
            if (newName == null)
                throw new ArgumentNullException(nameof(newName));
            if (oldName == string.Empty)
                throw new ArgumentException(string.Format(Messages.InvalidOperation, "Class rename", "none of the name parameters may be empty"), nameof(oldName));
            if (newName == string.Empty)
                throw new ArgumentException(string.Format(Messages.InvalidOperation, "Class rename", "none of the name parameters may be empty"), nameof(newName));
            // Renaming a class that does not exist returns false instead of throwing.
            if (!ContainsClass(oldName))
                return false;
            return MantoLib.ChangeImageListClassID(Handle, oldName, newName);
        }

        /// <summary>
        /// Tests if a class of the given class name is existent in the classifier
        /// </summary>
        /// <param name="name">Name of the class to test for</param>
        /// <returns>True if the class name given exists, false otherwise</returns>
        internal bool ContainsClass(string name)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // An empty name never matches a class.
            if (name == string.Empty)
                return false;
            int cindex = ClassIDToClassIndex(name);
            // A negative index from the lookup means that the class is absent. The upper bound
            // also rejects an index at or beyond Count.
            return cindex >= 0 && cindex < Classes.Count;
        }

        /// <summary>
        /// Converts a given index into the corresponding class ID
        /// </summary>
        /// <param name="index">Index of the class to translate to class ID</param>
        /// <returns>The class ID</returns>
        internal unsafe string ClassIndexToClassID(int index)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (index < 0 || index >= Classes.Count)
                throw new ArgumentOutOfRangeException(nameof(index), string.Format(Messages.ValueOutOfRange, 0, index, Classes.Count));
            // The native class ID comes back as a narrow C string.
            return new string((sbyte*)MantoLib.ImageListClassIndexToClassID(Handle, index));
        }

        /// <summary>
        /// Converts a given class ID to a class index
        /// </summary>
        /// <param name="name">The ID of the class to convert</param>
        /// <returns>The class index corresponding to the given class ID, -1 if the ID is not contained in the classifier</returns>
        internal int ClassIDToClassIndex(string name)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            // Null and empty names map to -1, which means that no class matches.
            if (name == null || name == string.Empty)
                return -1;
            return MantoLib.ImageListClassIDToClassIndex(Handle, name);
        }
        
        /// <summary>
        /// Removes a class from the image list
        /// </summary>
        /// <param name="Index">Index of the class to remove</param>
        /// <returns>True if operation succeeds</returns>
        internal bool RemoveClass(int Index)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (Index < 0 || Index >= Classes.Count)
                return false;
            // Removal by index goes through the class name, so the removal by name performs the
            // final check and deletion.
            return RemoveClass(ClassIndexToClassID(Index));
        }

        /// <summary>
        /// Removes a class from the image list
        /// </summary>
        /// <param name="name">Name of the class to remove</param>
        /// <returns>True if operation succeeds</returns>
        internal bool RemoveClass(string name)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (!ContainsClass(name))
                return false;
            return MantoLib.DeleteImageListClass(Handle, name);
        }

        /// <summary>
        /// Merges two given classes into a third class to the image list.
        /// </summary>
        /// <param name="nameA">Name of the first class to merge. Can't be empty string.</param>
        /// <param name="nameB">Name of the second class to merge. Can't be empty string.</param>
        /// <param name="nameMerged">Name of the merge result class. Can't be empty string.</param>
        public void MergeClasses(string nameA, string nameB, string nameMerged)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (nameA == null)
                throw new ArgumentNullException(nameof(nameA));
            if (nameB == null)
                throw new ArgumentNullException(nameof(nameB));
            if (nameMerged == null)
                throw new ArgumentNullException(nameof(nameMerged));
            if (nameA == string.Empty)
                throw new ArgumentException(string.Format(Messages.InvalidOperation, "Class merge", "empty name parameters are not allowed"), nameof(nameA));
            if (nameB == string.Empty)
                throw new ArgumentException(string.Format(Messages.InvalidOperation, "Class merge", "empty name parameters are not allowed"), nameof(nameB));
            if (nameMerged == string.Empty)
                throw new ArgumentException(string.Format(Messages.InvalidOperation, "Class merge", "empty name parameters are not allowed"), nameof(nameMerged));
            // When all three names are equal there is nothing to do.
            if (nameA == nameB && nameB == nameMerged)
                return;
            // Merging a class with itself into a new name is just a rename.
            if (nameA == nameB && nameA != nameMerged)
            {
                ChangeImageListClassID(nameA, nameMerged);
                return;
            }
            // When the target is already class A, the samples of class B are folded into it by
            // renaming B.
            if (nameA == nameMerged && nameA != nameB)
            {
                ChangeImageListClassID(nameB, nameMerged);
                return;
            }
            // When the target is already class B, class A is renamed into it.
            if (nameB == nameMerged && nameA != nameB)
            {
                ChangeImageListClassID(nameA, nameMerged);
                return;
            }
            // With three distinct names, the target must not exist yet. A is then renamed to the
            // target, and B is renamed into that same name.
            if (ContainsClass(nameMerged))
                throw new InvalidOperationException(string.Format(Messages.InvalidOperation, "Class merge", "target name '" + nameMerged + "' already exists"));
            ChangeImageListClassID(nameA, nameMerged);
            ChangeImageListClassID(nameB, nameMerged);
        }

        /// <summary>
        /// Add a sample to the given class by copying the sample from another image.
        /// </summary>
        /// <param name="name">Name of the class to add the sample to</param>
        /// <param name="image">Image to extract the sample image from</param>
        /// <param name="position">Position within the image at which the sample image is located</param>
        public void AddClassSample(string name, Image image, Point2D position)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (image.IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(Image).Name));
            if (name == string.Empty)
                throw new InvalidOperationException(string.Format(Messages.InvalidOperation, "Add Sample", "sample name must not be empty"));
            if (!MaximumExtractableRectangle(image).Contains(position))
                throw new ArgumentOutOfRangeException(
                    nameof(position), 
                    string.Format(Messages.OutsideExtractableRectangle, position, MaximumExtractableRectangle(image))
                );
            // A false result from the native add is reported as OutOfMemoryException.
            if (!MantoLib.AddImageListItem(Handle, image.Handle, position.X, position.Y, name))
                throw new OutOfMemoryException();
        }

        /// <summary>
        /// Merges the current image list with the list given in the function parameter
        /// </summary>
        /// <param name="mergeList">The image list to be merged into this image list</param>
        public void Merge(SampleImageList mergeList)
        {
            if (mergeList == null)
                throw new ArgumentNullException(nameof(mergeList));
            if (IsDisposed || mergeList.IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            // The native merge reports incompatible lists by returning false.
            if (!MantoLib.MergeImageLists(Handle, mergeList.Handle))
                throw new InvalidOperationException(Messages.IncompatibleImageLists);
        }

        /// <summary>
        /// Copies a selected class to another list
        /// </summary>
        /// <param name="srcList">The source image list</param>
        /// <param name="classToCopy">Name of the class to copy from source</param>
        /// <param name="dstList">The destination image list</param>
        /// <remarks>
        /// The image lists must have compatible/equal definitions of feature window geometry and fringe. And the source
        /// class sample images must fit into the destination list features. If the class is already defined in the destination
        /// list and the dimensions and fringe of the class image the existing class samples are ADDED TO.
        /// </remarks>
        private static int CopyClass(SampleImageList srcList, string classToCopy, SampleImageList dstList)
        {
            /////////////////////////////////////////////////////////////////
            // sanity check
            if (srcList.IsDisposed || dstList.IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            if (srcList == null)
                throw new ArgumentNullException(nameof(srcList));
            if (dstList == null)
                throw new ArgumentNullException(nameof(dstList));
            if (!srcList.Classes.Contains(classToCopy))
                throw new InvalidOperationException(string.Format(Messages.InvalidOperation, "CopyClass", "class '" + classToCopy + "' does not exist in the source list"));
            // A class without samples is only created in the destination list, and 0 samples are
            // reported as copied.
            if (srcList.Classes[classToCopy].Samples.Count == 0)
            {
                if (!dstList.Classes.Contains(classToCopy))
                    dstList.Classes.Create(classToCopy);
                return 0;
            }
            // The first sample is used as the reference for all samples, so every sample of the
            // class is assumed to share its size.
            Rect mer = dstList.MaximumExtractableRectangle(srcList.Classes[classToCopy].Samples[0]);
            if (mer == Rect.Empty || mer.Width < 0 || mer.Height < 0)
                throw new ArgumentOutOfRangeException(string.Format(Messages.InvalidOperation, "CopyClass", "the image lists involved are incompatible"));

            /////////////////////////////////////////////////////////////////
            // translates sample image center into Rect coordinates and converts to Point2D value
            Point2D center = new Point2D((mer.Right + mer.Left) / 2, (mer.Bottom + mer.Top) / 2);

            /////////////////////////////////////////////////////////////////
            // add samples from source list into the destination list
            int count = 0;
            // The count is incremented only after each add succeeds, so an exception leaves
            // earlier samples in place, and the copy is not atomic.
            foreach (Image sample in srcList.Classes[classToCopy].Samples)
            {
                dstList.AddClassSample(classToCopy, sample, center);
                count++;
            }
            return count;
        }

        //////////////////////////////////////////////////////////////////
        // Helper Functions
        //////////////////////////////////////////////////////////////////

        /// <summary>
        /// Creates a new sample image list of the given specification
        /// </summary>
        /// <param name="featureWindowSize">Size of the feature window the sample images are extracted from in the image. Should be a square setting.</param>
        /// <param name="featureWindowDimension">Number of resulting objects in classifiable image</param>
        /// <param name="featureWindowOrigin">A point within the feature window the image is related to.</param>
        /// <param name="maxTranslation">As Manto automatically generates Samples for the image list by means of data matrix transformations, specify max translations here.</param>
        /// <param name="maxRotation">As Manto automatically generates Samples for the image list by means of data matrix transformations, specify max rotation here.</param>
        /// <param name="handle">The identifier for the newly created image list</param>
        private static Exception CreateImageList(Size2D featureWindowSize, int featureWindowDimension, Point2D featureWindowOrigin, Point2D maxTranslation, int maxRotation, out IntPtr handle)
        {
            /////////////////////////////////////////////////////////////////
            // Reset handle
            handle = IntPtr.Zero;

            /////////////////////////////////////////////////////////////////
            // Test passed image parameters
            if (featureWindowSize.Width < 0 || featureWindowSize.Height < 0)
                return new ArgumentException(string.Format(Messages.UnsupportedValue, nameof(featureWindowSize), "width and height must be > 0"));
            if (featureWindowDimension < 0)
                return new ArgumentException(string.Format(Messages.UnsupportedValue, nameof(featureWindowDimension), "> 0"));
            // The origin may lie on the window's far edge, because the comparison allows a value
            // equal to the width or height.
            if (featureWindowOrigin.X < 0 || featureWindowOrigin.X > featureWindowSize.Width || featureWindowOrigin.Y < 0 || featureWindowOrigin.Y > featureWindowSize.Height)
                return new ArgumentException(string.Format(Messages.UnsupportedValue, nameof(featureWindowOrigin), "must be inside feature window"));
            if (maxTranslation.X < 0 || maxTranslation.Y < 0)
                return new ArgumentException(string.Format(Messages.UnsupportedValue, nameof(maxTranslation), "no negative coordinates"));
            // Each translation may be at most the feature window's width or height.
            if (maxTranslation.X > featureWindowSize.Width || maxTranslation.Y > featureWindowSize.Height)
                return new ArgumentException(string.Format(Messages.UnsupportedValue, nameof(featureWindowOrigin), "must not exceed feature window size"));
            if (maxRotation < 0)
                return new ArgumentException(string.Format(Messages.UnsupportedValue, nameof(featureWindowDimension), ">= 0"));

            /////////////////////////////////////////////////////////////////
            // Create image list
            MantoLib.CreateImageList(featureWindowSize.Width, featureWindowSize.Height, featureWindowOrigin.X, featureWindowOrigin.Y, featureWindowDimension, maxRotation, maxTranslation.X, maxTranslation.Y, out handle);

            // Return success
            return null;
        }
    }
}
