using System;
using System.Collections.Generic;
using System.ComponentModel;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.SampleDatabase.Properties;

namespace Evtetix.Cvb.SampleDatabase {
  /// <summary>
  /// A sample image list for continuous regression, which implements some of the functionality of 
  /// the <see cref="SampleImageList"/> class that is common to all special types of sample image lists.
  /// </summary>
  public class SampleRegressionImageList : SampleImageList {
    #region Constructors and Destructor

    /// <summary>
    /// Constructor for image list.
    /// </summary>
    /// <param name="imageDataType">Contains image data type information.</param>
    /// <param name="regressionDimension">Dimensionality of the regression labels.</param>
    public SampleRegressionImageList(SampleListImageDataType imageDataType, int regressionDimension)
      : base(IntPtr.Zero, String.Empty) {
      // Accepts only 1 to RegressionDimensionMax, so 0 and 17 are both rejected.
      if (regressionDimension <= 0 || regressionDimension > RegressionDimensionMax)
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange,
          "0", "regressionDimension", RegressionDimensionMax.ToString()));

      // A zero pointer from the native create calls is reported as out of memory.
      var createType = SilLib.SilCreateLabelTypeFloatVector(regressionDimension);
      if (createType == IntPtr.Zero)
        throw new OutOfMemoryException();

      // Once the list has been created the label type is no longer needed, so it is released
      // whether or not creation succeeded.
      var original = SilLib.SilCreate(createType, imageDataType.handle_.NativeHandle);
      SilLib.ReleaseObject(ref createType);
      if (original == IntPtr.Zero)
        throw new OutOfMemoryException();

      // The handle must be set before Init, because Init reads the label type through Handle.
      this.handle_ = new Runtime.InteropServices.SafeSilHandle(original);
      Init();

      // The collection is built after Init so that it sees a fully initialized parent.
      this.values_ = new ImageRegressionInfoCollection(this);
    }

    /// <summary>
    /// Constructor for imports from manto.
    /// </summary>
    /// <param name="handle">Native pointer to handle to sample list object</param>
    /// <param name="fileName">File name of loaded .sil</param>
    internal SampleRegressionImageList(IntPtr handle, string fileName)
      : base(handle, fileName) {
      // Wraps an existing native list, for example one produced by a transform, and reads its
      // dimension back from the native label type.
      Init();

      this.values_ = new ImageRegressionInfoCollection(this);
    }

    /// <summary>
    /// Common initialization of constructors.
    /// </summary>
    private void Init() {
      base.BaseInit();

      UIntPtr dim;
      // The dimension always comes from the native label type, so imported lists report their own
      // dimension.
      ThrowIfNativeCallFailed(SilLib.SilGetFloatVectorLabelDim(SilLib.SilGetLabelType(Handle), out dim));
      RegressionDimension = (int)dim.ToUInt32();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Upper bound for the regression dimension, enforced by the public constructor.
    /// </summary>
    public const int RegressionDimensionMax = 16;
    [Category("Sample List")]
    [Description("Dimension of the regression labels used in this sample image list.")]
    public int RegressionDimension { get; private set; }

    /// <summary>
    /// Collection of all samples and classes in this image list.
    /// </summary>
    [Category("Manto2")]
    [Description("The regression vectors contained in the image list.")]
    public ImageRegressionInfoCollection Values {
      get {
        if (IsDisposed) {
          throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
        }

        return values_;
      }
    }

    [Category("Sample List")]
    [Description("Type of the labels used by this SampleList.")]
    public override Type LabelType {
      get { return typeof(float[]); }
    }
    #endregion

    #region Public Members

    /// <summary>
    /// The factory wraps each native result handle in a new list with an empty file name.
    /// </summary>
    public SampleRegressionImageList Transform(DataTransformImageToImage dlg) {
      return TransformData(dlg, (handle) => new SampleRegressionImageList(handle, string.Empty));
    }

    public SampleRegressionImageList Transform(LabelTransformVectorToVector dlg) {
      return TransformLabels<SampleRegressionImageList, float[], float[]>
        (dlg.Invoke, (handle) => new SampleRegressionImageList(handle, string.Empty));
    }

    /// <summary>
    /// Converts vector labels to string labels, which turns a regression list into a classification
    /// list.
    /// </summary>
    public SampleClassificationImageList Transform(LabelTransformVectorToString dlg) {
      return TransformLabels<SampleClassificationImageList, string, float[]>
        (dlg.Invoke, (handle) => new SampleClassificationImageList(handle, string.Empty));
    }

    /// <summary>
    /// Gets the regression value a sample belongs to.
    /// </summary>
    /// <param name="sampleIndex">Zero-based sample index.</param>
    /// <returns>Label info object for the value the sample belongs to.</returns>
    public ImageRegressionLabelInfo GetValueForSample(int sampleIndex) {
      // The index must be within 0 to NumSamples - 1; the label of the sample's first label
      // reference decides the value returned.
      if (sampleIndex < 0 || sampleIndex >= NumSamples) {
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0, "sampleIndex", NumSamples));
      }

      var result = Values[SilLib.SilGetLabelIndex(Handle,
        SilLib.SilGetLabelReference(
          SilLib.SilGetData(Handle, sampleIndex), 0))];
      return result;
    }
    #endregion

    #region Private Members

    private readonly ImageRegressionInfoCollection values_;

    /// <summary>
    /// Getting regression vector label on native level.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="index"></param>
    internal static float[] GetVectorLabel(SampleList list, int index) {
      // Reads the dimension from the list's label type, so every vector returned has that length.
      UIntPtr dim = UIntPtr.Zero;
      SilLib.SilGetFloatVectorLabelDim(SilLib.SilGetLabelType(list.Handle), out dim);

      var vector = new float[dim.ToUInt32()];
      unsafe {
        // Pinning keeps the array from moving while the native side writes into it; a zero
        // dimension makes vector[0] throw.
        fixed (float* vectorPtr = &vector[0]) {
          // The length is passed by reference, so the native call can report how much it wrote.
          UIntPtr length = dim;
          SilLib.SilGetFloatVectorLabel(SilLib.SilGetLabel(list.Handle, index),
            (IntPtr)vectorPtr, ref length);
        }
      }

      return vector;
    }

    /// <summary>
    /// Unlike HasSameValues, this throws on null input rather than returning false.
    /// </summary>
    internal bool IsIdentical(float[] vecA, float[] vecB) {
      if (vecA.Rank != 1) {
        throw new NotImplementedException();
      }
      if (vecA.Rank != vecB.Rank) {
        return false;
      }

      if (vecA.Length != vecB.Length) {
        return false;
      }

      for (int i = 0; i < vecA.Length; i++) {
        if (vecA[i] != vecB[i]) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// A linear search over all labels, in which each Values[i] reads its label from native code;
    /// -1 means the label was not found.
    /// </summary>
    private int LabelToIndex(float[] label) {
      for (int i = 0; i < Values.Count; i++) {
        if (IsIdentical(Values[i].Label, label)) {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// A label of any other type never matches, so -1 is returned.
    /// </summary>
    protected internal override int LabelToIndex<TLabel>(TLabel label) {
      if (!(label is float[])) {
        return -1;
      }

      return LabelToIndex(label as float[]);
    }
    #endregion

    #region Nested type: ImageRegressionInfoCollection

    /// <summary>
    /// Access to label info collection. This class implements the generic 
    ///  <see cref="LabelInfoCollection{TLabelInfo,TImageData}"/>.
    /// </summary>
    public class ImageRegressionInfoCollection
      : LabelInfoCollection<ImageRegressionLabelInfo, Image> {
      /// <summary>
      /// Constructor, which sets the parent of all label infos in this collection.
      /// </summary>
      /// <param name="parent">Parent list.</param>
      internal ImageRegressionInfoCollection(SampleList parent)
        : base(parent) {
      }
      
      /// <summary>
      /// Each access builds a new info object from native data, so two reads of one index give
      /// distinct objects.
      /// </summary>
      protected override ImageRegressionLabelInfo GetInfo(int index) {
        if (Parent.IsDisposed) {
          throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));
        }
        if (index < 0 || index >= Count) {
          throw new ArgumentOutOfRangeException("index",
            string.Format(Messages.ValueOutOfRange, 0, index, Count));
        }
  
        return new ImageRegressionLabelInfo(this.Parent, GetVectorLabel(this.Parent, index));
      }
  
      internal new SampleRegressionImageList Parent {
        get { return base.Parent as SampleRegressionImageList; }
      }

      /// <summary>
      /// Locates label of a regression type and returns its info.
      /// </summary>
      public ImageRegressionLabelInfo this[float[] label] {
        get {
          if (this.Parent.IsDisposed) {
            throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleRegressionImageList).Name));
          }

          // Lookup is by exact element values, so a float that differs in the last bit is not
          // found.
          int idx = Parent.LabelToIndex(label);
          if (idx < 0)
            throw new KeyNotFoundException(string.Format(Messages.KeyNotFound, label.ToLabelString()));

          return this[idx];
        }
      }

      /// <summary>
      /// Validates the label against the list's dimension before any native object is created.
      /// </summary>
      public unsafe void Add(float[] label, Image srcImage, Point2D extractionLocation, SampleExtractionMode mode = SampleExtractionMode.TopLeftCorner) {
        if (this.Parent.IsDisposed) {
          throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleRegressionImageList).Name));
        }
        if (label == null) {
          throw new ArgumentNullException("label");
        }

        if(label.Rank!=1){
          throw new ArgumentException(Messages.InvalidRank);
        }

        if (label.Length != this.Parent.RegressionDimension) {
          throw new ArgumentException(string.Format(Messages.InvalidDimension,this.Parent.RegressionDimension));
        }

        // Origin mode converts the location to a top-left location by subtracting the feature
        // window origin, for example (50, 40) - (8, 8) = (42, 32).
        if(mode == SampleExtractionMode.OriginPosition) {
          extractionLocation -= this.Parent.FeatureWindowOrigin;
        }

        // The label stays pinned while the native vector label is created from its buffer.
        fixed (float* vecPtr = &label[0]) {
          var image = this.Parent.CreateNativeImageData(srcImage, extractionLocation);
          var vectorLabel =
            SilLib.SilCreateVectorLabel(new IntPtr(vecPtr), (UIntPtr)label.Length);
          try {

            ThrowIfNativeCallFailed(SilLib.SilAddItem(Parent.Handle, image, vectorLabel));
          }
          finally {
            if (vectorLabel != IntPtr.Zero)
              SilLib.ReleaseObject(ref vectorLabel);

            if (image != IntPtr.Zero)
              SilLib.ReleaseObject(ref image);
          }
        }

      }



      /// <summary>
      /// A null value never matches, because HasSameValues returns false when only one side is
      /// null.
      /// </summary>
      public bool HasValue(float[] value) {

        for (int i = 0; i < Count; i++) {
          if (this[i].Label.HasSameValues(value)) {
            return true;
          }
        }

        return false;
      }

      public void Remove(float[] label) {
        int idx = Parent.LabelToIndex(label);
        if (idx < 0)
          throw new ArgumentException(string.Format(Messages.ClassNotFound, label.ToLabelString()), "label");


        Remove(idx);
      }


      /// <summary>
      /// Both labels are checked for presence first, so a missing one raises KeyNotFoundException
      /// before any change is made.
      /// </summary>
      public void MergeClasses(float[] fromLabel, float[] toLabel) {
        if (!this.Parent.ContainsLabel(fromLabel)) {
          throw new KeyNotFoundException(string.Format(Messages.KeyNotFound, fromLabel != null ? fromLabel.ToLabelString() : "(null)"));
        }

        if (!this.Parent.ContainsLabel(toLabel)) {
          throw new KeyNotFoundException(string.Format(Messages.KeyNotFound, toLabel != null ? toLabel.ToLabelString() : "(null)"));
        }

        MergeClasses(Parent.LabelToIndex(fromLabel), Parent.LabelToIndex(toLabel));
      }
     



    }
    #endregion

    #region Label Info Class

    /// <summary>
    /// Regression label info that delegates to a generic image label info and hands out copies of
    /// its vector.
    /// </summary>
    public class ImageRegressionLabelInfo : SampleList.ILabelInfo<float[]> {
      private readonly SampleImageList.ImageLabelInfo<float[]> labelInfo_;
      /// <summary>
      /// Default constructor,
      /// </summary>
      /// <param name="label"></param>
      /// <param name="parentList"></param>
      internal ImageRegressionLabelInfo(SampleList parentList, float[] label) {
        this.labelInfo_ = new ImageLabelInfo<float[]>(parentList, label);
        this.ParentList = parentList;
      }

      /// <summary>
      /// List containing the samples belonging to this class.
      /// </summary>
      [Category("Manto2")]
      [Description("Collection of samples in the image List.")]
      public ImageCollection Samples {
        get { return this.labelInfo_.Samples; }
      }

      /// <summary>
      /// Zero-based class index.
      /// </summary>
      [Category("Manto2")]
      [Description("Index of this label. Note that the label index may change if the set of classes in a sample list is modified.")]
      public int Index {
        get { return this.labelInfo_.Index; }
      }

      /// <summary>
      /// Regression Vector.
      /// </summary>
      [Category("Manto2")]
      [Description("Label of this class.")]
      public float[] Label {
        get {
          // Returns a copy, so callers cannot change the stored label through the returned array.
          float[] clone = new float[this.labelInfo_.Label.Length];
          this.labelInfo_.Label.CopyTo(clone, 0);

          return clone;
        }
      }

      [Category("Manto2")]
      [Description("Type of the labels.")]
      public Type LabelType {
        get { return this.labelInfo_.LabelType; }

      }

      /// <summary>
      /// Returns a reference to the parent class.
      /// </summary>
      [Category("Manto2")]
      [Description("Sample List object from which this information was taken.")]
      public SampleList ParentList { get; private set; }


      /// <summary>
      /// Returns the label value of this class as a string.
      /// </summary>
      public override string ToString() {
        // Formats with two decimals and "; ", for example "(1.50; 2.00)".
        return this.Label.ToLabelString("F2", "; ");
      }

      /// <summary>
      /// Adds a size-conforming image as a new sample of this class.
      /// </summary>
      /// 
      /// <param name="srcImage">Image from which to extract and store one sample.</param>
      /// <param name="extractionLocation">Top-left location, in image coordinates, where
      ///   the sample shall be extracted from given image.</param>
      /// <param name="mode"></param>
      ///
      /// <seealso cref="SampleList.ILabelInfo.Add"/>
      public void Add(Image srcImage, Point2D extractionLocation, SampleExtractionMode mode = SampleExtractionMode.TopLeftCorner) {
        // The origin offset is applied here and the call is then forwarded in TopLeftCorner mode,
        // so the offset is subtracted only once.
        if (mode == SampleExtractionMode.OriginPosition) {
          extractionLocation -= ((SampleRegressionImageList)this.labelInfo_.ParentList).FeatureWindowOrigin;
        }
        ((SampleRegressionImageList)this.labelInfo_.ParentList).Values.Add(this.Label, srcImage,
          extractionLocation, SampleExtractionMode.TopLeftCorner);
      }

      /// <summary>
      /// Changes the label of this object to a different class. Then it can
      /// be used e.g. to access subsequent info of that class.
      /// </summary>
      /// 
      /// <param name="label">New class label.</param>
      /// <seealso cref="SampleList.ILabelInfo.Add"/>
      public void Relabel(float[] label) {
        this.labelInfo_.Relabel(label);
      }

    }
    #endregion

  }
}
