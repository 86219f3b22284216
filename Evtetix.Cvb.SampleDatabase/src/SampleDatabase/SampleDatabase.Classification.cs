using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.SampleDatabase.Properties;

namespace Evtetix.Cvb.SampleDatabase {
  /// <summary>
  /// A sample image list for classification, which implements some of the functionality of 
  /// the <see cref="SampleImageList"/> class that is common to all special types of sample image lists.
  /// </summary>
  public class SampleClassificationImageList : SampleImageList {
    #region Constructors and Destructor

    /// <summary>
    /// Constructor for image list.
    /// </summary>
    /// <param name="imageDataType">Contains image data type information.</param>
    public SampleClassificationImageList(SampleListImageDataType imageDataType)
      : base(IntPtr.Zero, String.Empty) {
      // Same creation sequence as the regression list, but with a string label type.
      var createType = SilLib.SilCreateLabelTypeString();
      if (createType == IntPtr.Zero)
        throw new OutOfMemoryException();

      var original = SilLib.SilCreate(createType, imageDataType.handle_.NativeHandle);
      SilLib.ReleaseObject(ref createType);
      if (original == IntPtr.Zero)
        throw new OutOfMemoryException();

      // The handle must be set before Init, because BaseInit and the collection use it.
      this.handle_ = new Runtime.InteropServices.SafeSilHandle(original);
      Init();
    }

    /// <summary>
    /// Constructor for imports from manto.
    /// </summary>
    /// <param name="handle">Native pointer to handle to sample list object</param>
    internal SampleClassificationImageList(IntPtr handle, string fileName)
      : base(handle, fileName) {
      Init();
    }

    /// <summary>
    /// Common initialization of constructors.
    /// </summary>
    private void Init() {
      base.BaseInit();
      this.classes_ = new ImageClassificationInfoCollection(this);
    }

    /// <summary>
    /// Imports a sample set from a sample database file created by Manto2.
    /// </summary>
    /// <param name="fileName">Name of sample database file to be read.</param>
    /// <exception cref="System.IO.FileNotFoundException">
    /// If the specified file cannot be found.
    /// </exception>
    /// <exception cref="System.OutOfMemoryException">
    /// If re-allocation of native space to store input image fails.
    /// </exception>
    /// <returns>Returns the sample list imported from the specified file.</returns>
    public static SampleClassificationImageList ImportMantoSil(string fileName) {
      // Environment variables are expanded before the path is used, so "%TEMP%\a.sil" resolves to
      // the real directory.
      fileName = Environment.ExpandEnvironmentVariables(fileName);

      var handle = IntPtr.Zero;
      // Tries the wide-character import first and falls back to the narrow one.
      StringUtilities.UnmanagedStringCall(
        () => SilLib.SilImportFromMantoW(fileName, out handle),
        () => SilLib.SilImportFromManto(fileName, out handle)
        );

      // A zero handle means the import failed; the code then tells a missing file apart from a
      // file that exists but could not be read.
      if (handle == IntPtr.Zero) {
        try {
          //the fileinfo object is created here, because its constructor checks the validity of every character
          //in the path - if we create it in a catch-block for the same reason, it would fail again and hide the
          //intended exception.
          if (!new FileInfo(fileName).Exists) {
            throw new FileNotFoundException(string.Format(Messages.FileNotFound, "Manto2 Sample List", fileName),
              fileName);
          }
        }
        catch (Exception) {
          //if there were any problems with the file, rethrow the error
          throw;
        }

        //if there were no exceptions from the fileinfo part, this means there was a present file but read-failure
        throw new FileLoadException(string.Format(Messages.LoadFailure, "Manto2 Sample List", fileName), fileName);
      }

      // The list keeps the expanded file name.
      return new SampleClassificationImageList(handle, fileName);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Collection of all samples and classes in this image list.
    /// </summary>
    [Category("Manto2")]
    [Description("The classes contained in the image list.")]
    public ImageClassificationInfoCollection Classes {
      get {
        if (IsDisposed) {
          throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
        }

        return classes_;
      }
    }
    

    [Category("Sample List")]
    [Description("Type of the labels used by this SampleList.")]
    public override Type LabelType {
      get { return typeof(string); }
    }

    /// <summary>
    /// Exact ordinal string comparison, in which each Classes[i] fetches its label from native
    /// code; -1 means no match.
    /// </summary>
    private int LabelToIndex(string label) {

      for (int i = 0; i < Classes.Count; i++) {
        if (Classes[i].Label == label) {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// A label of any type other than string never matches.
    /// </summary>
    protected internal override int LabelToIndex<TLabel>(TLabel label) {
      if (!(label is string)) {
        return -1;
      }

      return LabelToIndex(label as string);
    }
    #endregion

    #region Public Members

    public SampleClassificationImageList Transform(DataTransformImageToImage dlg) {
      return TransformData(dlg, (handle) => new SampleClassificationImageList(handle, string.Empty));
    }

    public SampleClassificationImageList Transform(LabelTransformStringToString dlg) {
      return TransformLabels<SampleClassificationImageList, string, string>
        (dlg.Invoke, (handle) => new SampleClassificationImageList(handle, string.Empty));
    }

    /// <summary>
    /// Converts string labels to vector labels, which gives a regression list.
    /// </summary>
    public SampleRegressionImageList Transform(LabelTransformStringToVector dlg) {
      return TransformLabels<SampleRegressionImageList, float[], string>
        (dlg.Invoke, (handle) => new SampleRegressionImageList(handle, string.Empty));
    }

    /// <summary>
    /// Gets the class a sample belongs to.
    /// 
    /// @note Note that iterating over all indices in order to find the class a sample belongs
    ///   to can be slow if there are a lot of samples and/or the indices are out of order.
    /// </summary>
    /// 
    /// <param name="sampleIndex">Zero-based sample index.</param>
    /// <returns>ClassInfo object for class sample belongs to.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// If the parameter <b>sampleIndex</b> is greater than or equal
    /// to the number of samples in the sample image list.
    /// </exception>
    public ImageClassificationLabelInfo GetClassFromSample(int sampleIndex) {
      if (sampleIndex < 0 || sampleIndex >= NumSamples) {
        throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0, "sampleIndex", NumSamples));
      }

      // The class is taken from the sample's first label reference.
      var result = Classes[SilLib.SilGetLabelIndex(Handle,
        SilLib.SilGetLabelReference(
          SilLib.SilGetData(Handle, sampleIndex), 0))];
      return result;
    }

    /// <summary>
    /// Tries to identify a sample by its index. If the provided sample index
    /// is out of bounds, clsIndex and splIndex will be set to -1.
    /// 
    /// @note Iterating over all indices in order to find the samples identified by the given
    ///   sample index can be slow if there are a lot of samples and/or the sample indices 
    ///    are out of order.
    /// </summary>
    /// 
    /// <param name="sampleIndex">The sample index to be identified.</param>
    /// <param name="clsIdx">Identified class index.</param>
    /// <param name="splIdx">Identified sample index.</param>
    public void GetIndicesForSampleIndex(int sampleIndex, out int clsIdx, out int splIdx) {
      // Both outputs stay -1 if the sample index does not resolve to any data.
      clsIdx = -1;
      splIdx = -1;

      var data = SilLib.SilGetData(Handle, sampleIndex);
      if (data == IntPtr.Zero)
        return;

      var label = SilLib.SilGetLabelReference(
        SilLib.SilGetData(Handle, sampleIndex), 0);

      // Scans the samples of the found class for the same native data pointer to get the
      // within-class index; if none matches, splIdx stays -1.
      var num = SilLib.SilGetNumDataReferences(label);

      clsIdx = SilLib.SilGetLabelIndex(Handle, label);
      for (var i = 0; i < num; i++) {
        if (SilLib.SilGetDataByLabel(Handle, clsIdx, i) == data) {
          splIdx = i;
          break;
        }
      }
    }
    #endregion

    #region Private Members

    private ImageClassificationInfoCollection classes_;


    #endregion

    #region Nested type: ImageClassificationInfoCollection

    /// <summary>
    /// Access to label info collection. This class implements the generic 
    ///  <see cref="LabelInfoCollection{TLabelInfo,TImageData}"/>.
    /// </summary>
    public class ImageClassificationInfoCollection
      : LabelInfoCollection<ImageClassificationLabelInfo, Image> {
      /// <summary>
      /// Constructor, which sets the parent of all label infos in this collection.
      /// </summary>
      /// <param name="parentList">Parent list.</param>
      internal ImageClassificationInfoCollection(SampleList parentList)
        : base(parentList) {
      }

      protected override ImageClassificationLabelInfo GetInfo(int index) {
        if (Parent.IsDisposed) {
          throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));
        }
        if (index < 0 || index >= Count) {
          throw new ArgumentOutOfRangeException("index",
            string.Format(Messages.ValueOutOfRange, 0, index, Count));
        }

        // Reads the label by wide-character call first, then narrow; the predicate treats
        // non-negative results as success.
        var label = StringUtilities.GetUnmanagedString(new StringUtilities.StringQuery<int, UIntPtr>[] {
            (StringBuilder sb, ref UIntPtr iLen) =>
              SilLib.SilGetStringLabelW(SilLib.SilGetLabel(Parent.Handle, index), sb, ref iLen),
            (StringBuilder sb, ref UIntPtr iLen) =>
              SilLib.SilGetStringLabel(SilLib.SilGetLabel(Parent.Handle, index), sb, ref iLen)
          },
          (x) => x >= 0,
          null
          );
        return new ImageClassificationLabelInfo(Parent, label);
      }

      internal new SampleClassificationImageList Parent {
        get { return base.Parent as SampleClassificationImageList; }
      }

      /// <summary>
      /// Adds a size-conforming image as a new sample of this class.
      /// If this class does not exist, it will be created automatically.
      /// </summary>
      /// <param name="label">
      /// Name of the class to add the sample to. If no such class exists, a
      /// new class will be created automatically.
      /// </param>
      /// 
      /// <param name="srcImage">Image from which to copy data to store in the sample list.
      /// </param>
      /// 
      /// <param name="extractionLocation">Top-left location, in image coordinates, where
      ///   the sample shall be extracted from given image.</param>
      ///
      /// <exception cref="System.ArgumentException">
      /// Thrown if label parameter is no valid class label.
      /// </exception>
      public void Add(string label, Image srcImage,
        Point2D extractionLocation, SampleExtractionMode mode = SampleExtractionMode.TopLeftCorner) {
        // Origin mode makes the location top-left relative by subtracting the feature window
        // origin.
        if (mode == SampleExtractionMode.OriginPosition) {
          extractionLocation -= this.Parent.FeatureWindowOrigin;
        }

        // The image data is created before the label, so a failure when creating the label still
        // releases the image in finally.
        var image = this.Parent.CreateNativeImageData(srcImage, extractionLocation);
        var lbl = StringUtilities.UnmanagedStringCall(
          () => SilLib.SilCreateStringLabelW(label),
          () => SilLib.SilCreateStringLabel(label)
          );

        try {
          // A zero label pointer, for example from a null label, is reported as an invalid label
          // argument.
          if (lbl == IntPtr.Zero)
            throw new ArgumentException(
              string.Format(Messages.InvalidLabel, label ?? "(null)"), "label");

          ThrowIfNativeCallFailed(SilLib.SilAddItem(Parent.Handle, image, lbl));
        }
        finally {
          if (lbl != IntPtr.Zero)
            SilLib.ReleaseObject(ref lbl);

          if (image != IntPtr.Zero)
            SilLib.ReleaseObject(ref image);
        }
      }

      /// <summary>
      /// Exact string comparison; a null label matches only a class whose label is null.
      /// </summary>
      public bool HasLabel(string label) {
        for (int i = 0; i < Count; i++) {
          if (this[i].Label == label) {
            return true;
          }
        }

        return false;
      }


      public void Remove(string label) {
        int idx = Parent.LabelToIndex(label);
        if (idx < 0)
          throw new ArgumentException(string.Format(Messages.ClassNotFound, label), "label");

        Remove(idx);
      }

      /// <summary>
      /// Both classes must exist, and the merge is then done by index.
      /// </summary>
      public void MergeClasses(string fromLabel, string toLabel) {
        if (!this.Parent.ContainsLabel(fromLabel)) {
          throw new KeyNotFoundException(string.Format(Messages.KeyNotFound, fromLabel ?? "(null)"));
        }

        if (!this.Parent.ContainsLabel(toLabel)) {
          throw new KeyNotFoundException(string.Format(Messages.KeyNotFound, toLabel ?? "(null)"));
        }


        MergeClasses(Parent.LabelToIndex(fromLabel), Parent.LabelToIndex(toLabel));
      }

    }
    #endregion

    #region Label Info Class

    public class ImageClassificationLabelInfo : SampleList.ILabelInfo<string> {
      private readonly SampleImageList.ImageLabelInfo<string> labelInfo_;


      /// <summary>
      /// Default constructor,
      /// </summary>
      /// <param name="label"></param>
      /// <param name="parentList"></param>
      internal ImageClassificationLabelInfo(SampleList parentList, string label) {
        this.labelInfo_ = new ImageLabelInfo<string>(parentList, label);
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
      /// Class label.
      /// </summary>
      /// <remarks>
      /// Note that this Property gets string value allocated on managed side.
      /// So unlike the NET version in 2.8, where get was as fast as a .Net string field get,
      /// the time for get took a couple of us, because in order to create a string on the native
      /// heap you must call an api function -.- blocking the "asynchronity" of .Net.
      /// </remarks>
      [Category("Manto2")]
      [Description("Label of this class.")]
      public string Label {
        get {
          return this.labelInfo_.Label;
        }
      }

      /// <summary>
      /// Indicates whether this class is excluded from being trained in target classifier.
      /// This flag can be set independently from the actual classifier's training state,
      /// and is therefore a truly sample-list-based attribute.
      /// </summary>
      [Category("Manto2")]
      [Description("Get/set the exclusion state of this class.")]
      public bool IsExcluded {
        // The flag is read from the native label at the current Index, which can change when
        // classes are modified.
        get {
          var res = new Boolean();
          SilLib.SilGetExcludedFlag(SilLib.SilGetLabel(
            labelInfo_.parent_.Handle, Index), out res);
          return res;
        }
        set {
          SilLib.SilSetExcludedFlag(SilLib.SilGetLabel(
            labelInfo_.parent_.Handle, Index), value);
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
      /// Returns the label string of this class.
      /// </summary>
      public override string ToString() {
        // A null label is printed as an empty string.
        return this.Label ?? string.Empty;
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
        // Subtracts the origin here and forwards in TopLeftCorner mode, so the offset is applied
        // only once.
        if (mode == SampleExtractionMode.OriginPosition) {
          extractionLocation -= ((SampleClassificationImageList)this.labelInfo_.ParentList).FeatureWindowOrigin;
        }
        ((SampleClassificationImageList)this.labelInfo_.ParentList).Classes.Add(this.Label, srcImage,
          extractionLocation, SampleExtractionMode.TopLeftCorner);
      }

      /// <summary>
      /// Changes the label of this object to a different class. Then it can
      /// be used e.g. to access subsequent info of that class.
      /// </summary>
      /// 
      /// <param name="label">New class label.</param>
      /// <seealso cref="SampleList.ILabelInfo.Add"/>
      public void Relabel(string label) {
        this.labelInfo_.Relabel(label);
      }
    }
    #endregion
  }
}
