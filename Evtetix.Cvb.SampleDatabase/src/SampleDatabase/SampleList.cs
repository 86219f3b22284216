using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.IO;

using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.SampleDatabase.Properties;
using Evtetix.Cvb.Collections.Generic;


namespace Evtetix.Cvb.SampleDatabase
{
    /// <summary>
    /// Base class for classification and regression sample lists.
    /// </summary>
    public abstract class SampleList: INativeHandle, IDisposable
    {
        /// <summary>
        /// Defines a delegate for transforming a managed <see cref="Evtetix.Cvb.Image"/> into another managed <see cref="Evtetix.Cvb.Image"/>.
        /// </summary>
        /// <param name="imgIn">The <see cref="Image"/> to transform.</param>
        /// <remarks>This delegate is used by <see cref="SampleClassificationImageList.Transform"/> and 
        /// <see cref="SampleRegressionImageList.Transform"/> to implement custom data conversions, e.g. if you want to implement a custom 
        /// Gaussian blur conversion.</remarks>
        /// <returns><see cref="Image"/>. The processed image or null if no image 
        /// should be returned for this image.</returns>
        public delegate Image DataTransformImageToImage(Image imgIn);

        /// <summary>
        /// Local delegate to ease the marshaling of the corresponding unmanaged delegates
        /// </summary>
        internal delegate int TransformGeneric(IntPtr inputSil, out IntPtr outputSil);

        /// <summary>
        /// Local delegate to ease the marshaling of the corresponding unmanaged delegates
        /// </summary>
        internal delegate TOut ResultCreator<TOut>(IntPtr p);

        /// <summary>
        /// Defines a delegate for converting labels.
        /// </summary>
        /// <param name="label">Label to be processed.</param>
        /// <returns>Label to be stored in the processed sample list. May return null 
        /// if no new sample list should be generated for this label.</returns>
        /// <remarks>This delegate is used by <see cref="SampleClassificationImageList.Transform(Evtetix.Cvb.SampleDatabase.SampleClassificationImageList.LabelTransformStringToString)"/> methods to implement specific label transformation procedures. 
        /// For instance, you can use this delegate to transform a string label "Number 1" into another label "Number One" while keeping the images themselves. 
        /// </remarks>
        internal delegate TLabelOut LabelTransform<TLabelOut, TLabelIn>(TLabelIn label);
        
        /// <summary>
        /// Defines a delegate for converting string labels into string labels.
        /// </summary>
        /// <param name="labelIn">Label to be processed.</param>
        /// <returns>Label to be stored in the processed sample list. May return null 
        /// if no new sample list should be generated for this label.</returns>
        /// <remarks>This delegate is used by <see cref="SampleClassificationImageList.Transform(Evtetix.Cvb.SampleDatabase.SampleClassificationImageList.LabelTransformStringToString)"/> methods to implement specific label transformation procedures. For instance, you can use this delegate to transform a string label "Number 1" into another label "Number One" while keeping the images themselves.
        /// </remarks>
        public delegate string LabelTransformStringToString(string labelIn); 
        
        /// <summary>
        /// Defines a delegate for converting string labels into vector labels.
        /// </summary>
        /// <param name="labelIn">Label to be processed.</param>
        /// <returns>Label to be stored in the processed sample list. May return null 
        /// if no new sample list should be generated for this label.</returns>
        /// <remarks>This delegate is used by <see cref="SampleClassificationImageList.Transform(Evtetix.Cvb.SampleDatabase.SampleClassificationImageList.LabelTransformStringToVector)"/> methods to implement specific label transformation procedures.
        /// </remarks>
        public delegate float[] LabelTransformStringToVector(string labelIn);

        /// <summary>
        /// Defines a delegate for converting vector labels into string labels.
        /// </summary>
        /// <param name="labelIn">Label to be processed.</param>
        /// <returns>Label to be stored in the processed sample list. May return null 
        /// if no new sample list should be generated for this label.</returns>
        /// <remarks>This delegate is used by <see cref="SampleClassificationImageList.Transform(Evtetix.Cvb.SampleDatabase.SampleClassificationImageList.LabelTransformVectorToString)"/> methods to implement specific label transformation procedures.
        /// </remarks>
        public delegate string LabelTransformVectorToString(float[] labelIn);

        /// <summary>
        /// Defines a delegate for converting vector labels into vector labels.
        /// </summary>
        /// <param name="labelIn">Label to be processed.</param>
        /// <returns>Label to be stored in the processed sample list. May return null 
        /// if no new sample list should be generated for this label.</returns>
        /// <remarks>This delegate is used by <see cref="SampleClassificationImageList.Transform(Evtetix.Cvb.SampleDatabase.SampleClassificationImageList.LabelTransformVectorToVector)"/> methods to implement specific label transformation procedures.
        /// </remarks>
        public delegate float[] LabelTransformVectorToVector(float[] labelIn);

        /// <summary>
        /// File name that refers to file from which this SampleList was loaded.
        /// </summary>
        private string fileName_ = string.Empty;

        /// <summary>
        /// Internal native handle.
        /// </summary>
        internal SafeSilHandle handle_;

        /// <summary>
        /// Gets the index of the specified label.
        /// </summary>
        /// <typeparam name="TLabel">Type of the specified label.</typeparam>
        /// <param name="label">Label to look up.</param>
        /// <returns>Index of the label or a negative value if the label is not contained.</returns>
        protected internal abstract int LabelToIndex<TLabel>(TLabel label);

        /// <summary>
        /// Gets the type of the labels used by this SampleList.
        /// </summary>
        /// <value>The label type.</value>
        [Category("Sample List"),
        Description("Type of the labels used by this SampleList.")]
        public abstract Type LabelType
        {
            get;
        }

        /// <summary>
        /// Gets the type of the samples used by this SampleList.
        /// </summary>
        /// <value>The sample type.</value>
        [Category("Sample List"),
        Description("Type of the samples used by this SampleList.")]
        public abstract Type SampleType
        {
            get;
        }

        #region Constructors, Destructor
        /// <summary>
        /// Create a new SampleList managed object instance and assign a native handle.
        /// </summary>
        /// <param name="handle">Native handle.</param>
        /// <param name="fileName">File name that refers to file from which this SampleList was loaded.</param>
        internal SampleList(IntPtr handle, string fileName)
        {
            // From this point the SafeSilHandle owns the native list and releases it on Dispose or
            // finalization. FromFile therefore releases a handle itself only on paths where no
            // wrapper is built.
            handle_ = new SafeSilHandle(handle);
            fileName_ = fileName;

            Init();
        }

        /// <summary>
        /// A list that is never disposed still raises ObjectDisposing and releases its native
        /// handle here. That happens on the finalizer thread.
        /// </summary>
        ~SampleList()
        {
            Dispose(false);
        }
        #endregion
        private void Init()
        {

        }

        /// <summary>
        /// Load a new sample list.
        /// </summary>
        /// <param name="fileName">Path to the sample list file that should be loaded.</param>
        /// <returns>Managed <see cref="SampleList"/> object.</returns>
        public static SampleList FromFile(string fileName)
        {
            // %VAR% tokens are expanded before loading. The expanded path is what the error
            // messages and FileName report.
            fileName = Environment.ExpandEnvironmentVariables(fileName);

            IntPtr handle = IntPtr.Zero;
            StringUtilities.UnmanagedStringCall<int>(() => SilLib.SilLoadW(fileName, out handle),
                                                     () => SilLib.SilLoad(fileName, out handle));

            // A zero handle is the only failure signal used here; the return value of the load
            // call is not examined.
            if (handle == IntPtr.Zero)
            {
                try
                {
                    // A missing file raises FileNotFoundException. A file that exists but cannot
                    // be loaded falls through to FileLoadException. An exception from FileInfo
                    // itself, for example on an invalid path, is rethrown unchanged.
                    if (!new FileInfo(fileName).Exists)
                    {
                        throw new FileNotFoundException(string.Format(Messages.FileNotFound, "Manto2 Sample List", fileName), fileName);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                throw new FileLoadException(string.Format(Messages.LoadFailure, "Manto2 Sample List", fileName), fileName);
            }

            // Both types are read before any wrapper exists. That way an unsupported list can
            // still be released here, since no object owns the handle yet.
            TSilDataType dataType = (TSilDataType)SilLib.SilGetDataTypeEnum(handle);
            TSilLabelType labelType = (TSilLabelType)SilLib.SilGetLabelTypeEnum(handle);

            // Lists with vector data are rejected. The handle is released first because no wrapper
            // will take ownership of it.
            if (dataType == TSilDataType.SDT_FloatData)
            {
                SilLib.ReleaseObject(ref handle);
                throw new System.NotImplementedException(Messages.FloatVectorSilNotImplemented);
            }

            // String labels produce a classification list and float labels a regression list; both
            // wrappers receive the expanded path as FileName.
            switch (labelType)
            {
                case TSilLabelType.SLT_String:
                    return new SampleClassificationImageList(handle, fileName);

                case TSilLabelType.SLT_Float:
                    return new SampleRegressionImageList(handle, fileName);

                // An unknown label type returns null instead of throwing, so callers of FromFile
                // must handle a null result. The handle is released because nothing else owns it.
                default:
                    SilLib.ReleaseObject(ref handle);
                    return null;
            }
        }

        /// <summary>
        /// Dispose native sample list handles and free managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Subscribers are notified before the handle is released, so they can still read
            // Handle. Their exceptions are discarded so that disposal always goes on to release
            // the handle. The same steps run whether disposing is true or false.
            if (ObjectDisposing != null)
            {
                try
                {
                    ObjectDisposing(this);
                }
                catch
                {
                    //eat up exceptions
                }
            }

            // handle_ is null only when construction failed before it was assigned, and the
            // finalizer still runs on such an instance.
            if (handle_ != null)
                handle_.Dispose();
        }

        /// <summary>
        /// Dispose an instance of a native sample list handles.
        /// </summary>
        public void Dispose()
        {
            // The finalizer is suppressed after an explicit dispose. Otherwise Dispose(false)
            // would run later and raise ObjectDisposing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get the native handle.
        /// </summary>
        /// <value>The native handle.</value>
        [Browsable(false)]
        public IntPtr Handle
        {
            get { return handle_.NativeHandle; }
        }

        /// <summary>
        /// Event occurs when this SampleList is being to be disposed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Tests if the native handle has already been disposed.
        /// </summary>
        /// <value>Value true if the internal native handle has already been disposed.</value>
        [Description("Tests if the native handle has already been disposed."), Category("Behavior")]
        public bool IsDisposed
        {
            // There is no separate disposed flag; disposal state is read from the handle's
            // validity.
            get { return handle_.IsInvalid; }
        }

        /// <summary>
        /// Helper method to throw a <see cref="CvbException"/> for a failed cvb native call.
        /// </summary>
        /// <param name="result">Native call result.</param>
        /// <exception cref="CvbException">result represents a failed native function call.</exception>
        internal static void ThrowIfNativeCallFailed(int result)
        {
            // Only negative native results count as errors; zero and positive values pass.
            if (result < 0)
                throw CvbException.FromCvbResult(result);
        }
  
        /// <summary>
        /// Gets or sets the comment of the sample list.
        /// </summary>
        /// <value>The comment of the sample list.</value>
        [Category("Sample List"),
        Description("Comment for the sample list.")]
        public string Comment
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                return StringUtilities.GetUnmanagedString<int, UIntPtr>(new StringUtilities.StringQuery<int, UIntPtr>[]
                                                                        {
                                                                            (StringBuilder s, ref UIntPtr len) => SilLib.SilGetCommentW(Handle, s, ref len),
                                                                            (StringBuilder s, ref UIntPtr len) => SilLib.SilGetComment(Handle, s, ref len)
                                                                        },
                                                                        x => x >= 0,
                                                                        null);
            }
            set
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                // A null comment is sent as an empty string, so the native setter never receives
                // null.
                string sComment = string.Empty;
                if (value != null)
                {
                    sComment = value;
                }

                StringUtilities.UnmanagedStringCall<int>(() => SilLib.SilSetCommentW(Handle, sComment),
                                                         () => SilLib.SilSetComment(Handle, sComment));
            }
        }
  
        /// <summary>
        /// Gets the file name that refers to file from which this SampleList was loaded or or to which this SampleList was saved recently.
        /// </summary>
        /// <value>The file name that refers to file from which this SampleList was loaded or or to which this SampleList was saved recently.</value>
        [Category("Sample List"),
        Description("Name of the file from which this sample list was loaded or to which this sample list was saved recently.")]
        public string FileName
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                return fileName_;
            }
        }

        /// <summary>
        /// Check if the specified label is contained in this SampleList instance.
        /// </summary>
        /// <typeparam name="TLabel">Type of the specified label.</typeparam>
        /// <param name="label">Label to check.</param>
        /// <returns>True if label is contained in this sample list. False otherwise, or if the specified label has an incompatible type.</returns>
        protected internal bool ContainsLabel<TLabel>(TLabel label) 
        {
            // Any negative index from LabelToIndex means the label is absent, including for label
            // types the list does not support.
            return LabelToIndex(label) >= 0;
        }

        /// <summary>
        /// Gets the date of the sample list's creation.
        /// </summary>
        /// <value>The creation date.</value>
        [Category("Sample List"),
        Description("Date on which the SampleList was created.")]
        public DateTime CreationDate
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                SystemTime stime;
                ThrowIfNativeCallFailed(SilLib.SilGetCreationDate(Handle, out stime));

                // The SYSTEMTIME fields map one-to-one onto DateTime, whose Kind is Unspecified.
                // Fields that form no valid date, for example month 0, make the constructor throw
                // ArgumentOutOfRangeException.
                return new DateTime((int)stime.wYear,
                                    (int)stime.wMonth,
                                    (int)stime.wDay,
                                    (int)stime.wHour,
                                    (int)stime.wMinute,
                                    (int)stime.wSecond,
                                    (int)stime.wMilliseconds);
            }
        }

        /// <summary>
        /// Gets the date of the last modification.
        /// </summary>
        /// <value>The last modification date.</value>
        [Category("Sample List"),
        Description("Date on which the SampleList was last modified.")]
        public DateTime ModificationDate
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                SystemTime stime;
                ThrowIfNativeCallFailed(SilLib.SilGetModificationDate(Handle, out stime));

                // Same conversion as CreationDate, so an invalid native date throws
                // ArgumentOutOfRangeException here as well.
                return new DateTime((int)stime.wYear,
                                    (int)stime.wMonth,
                                    (int)stime.wDay,
                                    (int)stime.wHour,
                                    (int)stime.wMinute,
                                    (int)stime.wSecond,
                                    (int)stime.wMilliseconds);

            }
        }

        /// <summary>
        /// Relabels the class/sample with the specified index.
        /// </summary>
        /// <typeparam name="TLabel">Type of the new label.</typeparam>
        /// <param name="index">Index of the class/sample.</param>
        /// <param name="label">New label for the specified class/sample.</param>
        /// <param name="mergePermitted">Classes are allowed to be merged by relabeling.</param>
        /// <remarks>This method is used by <see cref="SampleList.LabelInfoCollection{TLabelInformation,TData}.MergeClasses"/>.</remarks>
        /// <exception cref="InvalidOperationException">Invalid operation.</exception>
        /// <exception cref="ObjectDisposedException">Invalid operation.</exception>
        /// <exception cref="System.ArgumentNullException">Invalid operation.</exception>
        /// <exception cref="System.NotImplementedException">Invalid operation.</exception>
        /// <exception cref="System.ArgumentException">Invalid operation.</exception>
        internal void Relabel<TLabel>(int index, TLabel label, bool mergePermitted)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

            if (label == null)
                throw new ArgumentNullException();

            // label as string is null for any non-string label, so only an empty string is
            // rejected here and float labels pass through.
            if ((label as string == string.Empty))
                throw new ArgumentException(string.Format(Messages.UnsupportedValue, "(empty)", "not empty"));


            // Relabeling to a label that already exists merges two classes. That is refused unless
            // mergePermitted is set, which MergeClasses always passes as true.
            if (ContainsLabel(label) && !mergePermitted)
                throw new InvalidOperationException(Messages.ClassMerge);

            if (label is string)
            {
                StringUtilities.UnmanagedStringCall<int>
                    (
                        () => { return SilLib.SilChangeStringLabelW(Handle, index, label as string); }, 
                        () => { return SilLib.SilChangeStringLabel(Handle, index, label as string); }
                    );
            }
            else if (label is float[])
            {
                float[] newLabel = label as float[];

                if(newLabel.Rank != 1)
                    throw new ArgumentException(Messages.InvalidRank);


                // The required vector length comes from the list's label type. For example, with a
                // dimension of 3, the label {1f, 2f} throws ArgumentException before any native
                // call.
                UIntPtr dim = UIntPtr.Zero;
                SilLib.SilGetFloatVectorLabelDim(SilLib.SilGetLabelType(Handle), out dim);

                if(newLabel.Length != (int)dim.ToUInt32())
                    throw new ArgumentException(string.Format(Messages.InvalidDimension, dim.ToString()));

                unsafe
                {
                    // The array is pinned so the GC cannot move it during the native call; the
                    // pointer is valid only inside this block. An empty array throws
                    // IndexOutOfRangeException at &newLabel[0].
                    fixed (float* ppNewLabel = &newLabel[0])
                    {
                        SilLib.SilChangeVectorLabel(Handle, index, (IntPtr)ppNewLabel, new UIntPtr((uint)newLabel.Length));
                    }
                }
            } 
            else
            {
                // Only string and float[] labels can be written; any other TLabel ends here.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the number of classes.
        /// </summary>
        /// <value>The number of classes.</value>
        [Category("Sample List"),
        Description("Number of distinguishable classes in the sample list.")]
        public int NumClasses
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                // One native call returns all four statistics, and each statistics property makes
                // its own call and keeps only its field.
                UIntPtr nNumClasses;
                nuint nMinSampleCount, nMaxSampleCount;
                double averageSampleCount;
                ThrowIfNativeCallFailed(SilLib.SilGetStatistics(Handle, out nNumClasses, out nMinSampleCount, out nMaxSampleCount, out averageSampleCount));
                // In a 64-bit process ToUInt32 throws OverflowException above uint.MaxValue. A
                // value between int.MaxValue and uint.MaxValue wraps negative in the unchecked
                // cast; for example, 3,000,000,000 becomes -1,294,967,296.
                return (int)nNumClasses.ToUInt32();
            }
        }

        /// <summary>
        /// Gets the number of samples.
        /// </summary>
        /// <value>The number of samples.</value>
        [Category("Sample List"),
        Description("Total number of samples in the sample list.")]
        public int NumSamples
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                // This counts the samples over all classes, while NumClasses counts the labels.
                return SilLib.SilGetNumDataEntries(Handle);
            }
        }

        /// <summary>
        /// Gets the number of samples in the smallest class.
        /// </summary>
        /// <value>The number of samples in the smallest class.</value>
        [Category("Sample List"),
        Description("Number samples in the smallest class of the sample list.")]
        public int MinSampleCount
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                UIntPtr nMinSampleCount;
                nuint nNumClasses, nMaxSampleCount;
                double averageSampleCount;
                ThrowIfNativeCallFailed(SilLib.SilGetStatistics(Handle, out nNumClasses, out nMinSampleCount, out nMaxSampleCount, out averageSampleCount));
                return (int)nMinSampleCount.ToUInt32();
            }
        }

        /// <summary>
        /// Gets the number of samples in the largest class.
        /// </summary>
        /// <value>The number of samples in the largest class.</value>
        [Category("Sample List"),
        Description("Number samples in the largest class of the sample list.")]
        public int MaxSampleCount
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                UIntPtr nMaxSampleCount;
                nuint nNumClasses, nMinSampleCount;
                double averageSampleCount;
                ThrowIfNativeCallFailed(SilLib.SilGetStatistics(Handle, out nNumClasses, out nMinSampleCount, out nMaxSampleCount, out averageSampleCount));
                return (int)nMaxSampleCount.ToUInt32();
            }
        }

        /// <summary>
        /// Gets the average number of samples per class
        /// </summary>
        /// <value>The average number of samples per class</value>
        [Category("Sample List"),
        Description("Average number samples in per class of the sample list.")]
        public double AverageSampleCount
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                nuint nNumClasses, nMinSampleCount, nMaxSampleCount;
                double averageSampleCount;
                ThrowIfNativeCallFailed(SilLib.SilGetStatistics(Handle, out nNumClasses, out nMinSampleCount, out nMaxSampleCount, out averageSampleCount));
                return averageSampleCount;
            }
        }


        /// <summary>
        /// Converts object representation of SIL label type to its equivalent enumerated integer constant.
        /// </summary>
        /// <param name="t">SIL label type object representation.</param>
        /// <returns>Corresponding enumerated integer constant.</returns>
        internal static TSilLabelType TypeToNativeEnum(Type t)
        {
            // Only string and float[] have native counterparts; every other type maps to
            // SLT_Undefined.
            if (t == typeof(System.String))
            {
                return TSilLabelType.SLT_String;
            }
            else if (t == typeof(float[]))
            {
                return TSilLabelType.SLT_Float;
            }
            else
            {
                return TSilLabelType.SLT_Undefined;
            }
        }

        /// <summary>
        /// Interprets an unmanaged SIL label handle depending on its type using corresponding labeltype access functions 
        /// and creates a new managed C# object from the label copying all its data.
        /// </summary>
        /// <param name="nativeLabel">Native handle to a SIL label object.</param>
        /// <param name="type">Native SIL label type.</param>
        /// <returns>New instance of a managed C# object of the type corresponding to <paramref name="type"/>s object representation.</returns>
        internal static object NativeLabelToObject(IntPtr nativeLabel, TSilLabelType type)
        {
            switch (type)
            {
                case TSilLabelType.SLT_String:
                    return StringUtilities.GetUnmanagedString<int, UIntPtr>(new StringUtilities.StringQuery<int, UIntPtr>[]
                                                                            {
                                                                                (StringBuilder s, ref UIntPtr len) => SilLib.SilGetStringLabelW(nativeLabel, s, ref len),
                                                                                (StringBuilder s, ref UIntPtr len) => SilLib.SilGetStringLabel(nativeLabel, s, ref len)
                                                                            },
                                                                            x => x > 0,
                                                                            null);

                case TSilLabelType.SLT_Float:
                    // Two-call pattern: the first call with a null buffer only reports the element
                    // count in cnt, and the second fills the array.
                    UIntPtr cnt = UIntPtr.Zero;
                    SilLib.SilGetFloatVectorLabel(nativeLabel, IntPtr.Zero, ref cnt);

                    float[] vector = new float[(int)cnt.ToUInt32()];
                    unsafe
                    {
                        // An empty label vector throws IndexOutOfRangeException here, before the
                        // second native call.
                        fixed (float* p = &vector[0])
                        {
                            SilLib.SilGetFloatVectorLabel(nativeLabel, (IntPtr)p, ref cnt);
                        }
                    }
                    // The returned array is a managed copy and no longer depends on the native
                    // label.
                    return vector;
                default:
                    break;
            }

            // An unsupported type yields null; NativeLabelTransformCallback then passes null into
            // the label delegate.
            return null;
        }

        /// <summary>
        /// Transform method does the real work for its wrappers.
        /// </summary>
        /// <typeparam name="TOut">Type of the resulting object.</typeparam>
        /// <param name="dlg">SIL transformation delegate</param>
        /// <param name="res">SIL delegates creating object representation to resulting SIL native handle.</param>
        /// <returns>New instance managed object representation.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="dlg"/> or <paramref name="res"/> is null.</exception>
        internal TOut Transform<TOut>(TransformGeneric dlg, ResultCreator<TOut> res)
        {
            if (dlg == null)
                throw new ArgumentNullException("dlg");
            if (res == null)
                throw new ArgumentNullException("res");

            IntPtr silOut;
            // The native return value of dlg is not inspected. Only a zero output handle counts as
            // failure, and it yields default(TOut), which is null for the list types.
            dlg(this.Handle, out silOut);
            if(silOut == IntPtr.Zero)
                return default(TOut);

            // From here the new native handle belongs to whatever res builds. If res does not wrap
            // it, nothing in this method releases it.
            return res(silOut);
        }

        /// <summary>
        /// Transforms the sample data of this list into a new sample list.
        /// </summary>
        /// <typeparam name="TOut">Type of the resulting <see cref="SampleList"/>.</typeparam>
        /// <param name="dlg">Delegate for transforming images.</param>
        /// <param name="res">Delegate for creating the resulting <see cref="SampleList"/>.</param>
        /// <returns><see cref="SampleList"/> of type <typeparamref name="TOut"/>.</returns>
        internal TOut TransformData<TOut>(DataTransformImageToImage dlg, ResultCreator<TOut> res)
        {
            // The lambda is turned into a native callback for the length of SilTransformDataList
            // only; the interop marshaler keeps the delegate alive for that call. The image
            // delegate reaches the callback through the closure, not through pPrivate, which is
            // always IntPtr.Zero here.
            return Transform<TOut>(
                        (IntPtr silIn, out IntPtr silOut) => SilLib.SilTransformDataList(silIn, (pfTransformSilData)((IntPtr pPrivate, IntPtr nativeIn, out IntPtr nativeOut) => NativeDataTransformCallback(dlg, pPrivate, nativeIn, out nativeOut)), IntPtr.Zero, out silOut),
                        res
                    );
        }

        /// <summary>
        /// Transforms the labels of this list into a new sample list.
        /// </summary>
        /// <typeparam name="TOut">Type of the resulting <see cref="SampleList"/>.</typeparam>
        /// <typeparam name="TLabelOut">Type of new labels.</typeparam>
        /// <typeparam name="TLabelIn">Type of old labels.</typeparam>
        /// <param name="dlg">Delegate for transforming labels.</param>
        /// <param name="res">Delegate for creating the resulting <see cref="SampleList"/>.</param>
        /// <returns><see cref="SampleList"/> of type <typeparamref name="TOut"/>.</returns>
        internal TOut TransformLabels<TOut, TLabelOut, TLabelIn>(LabelTransform<TLabelOut, TLabelIn> dlg, ResultCreator<TOut> res) where TLabelIn : class
        {
            // Same pattern as TransformData. The label delegate is captured by the closure, so
            // pPrivate is passed as IntPtr.Zero and never read.
            return Transform<TOut>(
                    (IntPtr silIn, out IntPtr silOut) => SilLib.SilTransformLabelList(silIn, (pfTransformSilLabel)((IntPtr pPrivate, IntPtr nativeIn, out IntPtr nativeOut) => NativeLabelTransformCallback<TLabelOut, TLabelIn>(dlg, pPrivate, nativeIn, out nativeOut)), IntPtr.Zero, out silOut),
                    res
                );
        }

        /// <summary>
        /// Method transforms unmanaged label objects to managed label objects and calls the corresponding transformation 
        /// delegate. 
        /// </summary>
        /// <typeparam name="TLabelOut">Output label type.</typeparam>
        /// <typeparam name="TLabelIn">Input label type.</typeparam>
        /// <param name="dlg">The delegate that handles managed label and processing.</param>
        /// <param name="pPrivate">User defined data.</param>
        /// <param name="labelIn">Unmanaged SIL object representation of input label.</param>
        /// <param name="labelOut">Reference to store unmananged SIL object representation of output label.</param>
        /// <returns>True if the operation succeeded, otherwise false</returns>
        private bool NativeLabelTransformCallback<TLabelOut, TLabelIn>(LabelTransform<TLabelOut, TLabelIn> dlg, IntPtr pPrivate, IntPtr labelIn, out IntPtr labelOut) where TLabelIn : class
        {
            // The input label is decoded by the static type TLabelIn, not by the list's stored
            // label type. A TLabelIn other than string or float[] maps to SLT_Undefined, so dlg
            // receives null.
            TSilLabelType enumType = TypeToNativeEnum(typeof(TLabelIn));
            TLabelOut managedLabelOut = dlg(NativeLabelToObject(labelIn, enumType) as TLabelIn);

            labelOut = IntPtr.Zero;
            // A null result from dlg is reported to the native side as failure with a zero handle.
            // The delegate contract uses this to drop the label from the new list.
            if (managedLabelOut == null)
                return false;


            if (managedLabelOut is string)
            {
                labelOut = StringUtilities.UnmanagedStringCall<IntPtr>(() => SilLib.SilCreateStringLabelW(managedLabelOut as string),
                                                                       () => SilLib.SilCreateStringLabel(managedLabelOut as string));
            }
            else if (managedLabelOut is float[])
            {
                float[] vector = managedLabelOut as float[];
                if (vector.Rank != 1)
                    return false;

                unsafe
                {
                    // Pinning keeps the array from moving while the native side copies it. An
                    // empty vector throws IndexOutOfRangeException at &vector[0] before any native
                    // call.
                    fixed (float* p = &vector[0])
                    {
                        labelOut = SilLib.SilCreateVectorLabel((IntPtr)p, new UIntPtr((uint)vector.Length));
                    }
                }
            }

            // Success means a native label was actually created. An output type other than string
            // or float[] leaves labelOut at zero, so the result is false.
            return labelOut != IntPtr.Zero;
        }

        /// <summary>
        /// Method transforms unmanaged sil image objects to managed C# <see cref="Image"/>s and calls the corresponding 
        /// transformation delegate.
        /// </summary>
        /// <param name="dlg">The delegate that handles images and processing.</param>
        /// <param name="pPrivate">User defined data.</param>
        /// <param name="dataIn">Unmanaged SIL object representation of input image.</param>
        /// <param name="dataOut">Reference to store unmananged SIL object representation of output image.</param>
        /// <returns>True if the operation succeeded, otherwise false.</returns>
        private bool NativeDataTransformCallback(DataTransformImageToImage dlg, IntPtr pPrivate, IntPtr dataIn, out IntPtr dataOut)
        {
            IntPtr nativeHandle = IntPtr.Zero;
            SilLib.SilGetImageData(dataIn, out nativeHandle);
            // The wrapper exists only for this callback and is disposed when the using block ends.
            // dlg must therefore not keep a reference to img.
            using (Image img = Image.FromHandle(nativeHandle, default(ShareObject)))
            {
                dataOut = IntPtr.Zero;
                Image output = dlg(img);
                if (null == output)
                    return false;

                // The new sample covers the whole output image from (0, 0); for example, a 64x48
                // result becomes a 64x48 sample at the origin.
                dataOut = SilLib.SilCreateImageData(output.Handle, 0, 0, output.Size.Width, output.Size.Height);
                // The returned image is disposed right after its native data is created. The
                // delegate hands over ownership and must not use the returned image afterwards.
                output.Dispose();
                return dataOut != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Saves the <see cref="SampleList"/> into the specified file.
        /// </summary>
        /// <param name="fileName">Filename of the resulting <see cref="SampleList"/></param>
        public void Save(string fileName)
        {
            // A null path is rejected even on a disposed list, because this check comes first.
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, this.GetType().Name));

            // A negative native result raises IOException. Unlike FromFile, the path is not
            // expanded, so %VAR% tokens are passed as written.
            if (StringUtilities.UnmanagedStringCall<int>((() => { return SilLib.SilStoreW(Handle, fileName); }),
                               (() => { return SilLib.SilStore(Handle, fileName); })) < 0)
            {
                throw new System.IO.IOException(string.Format(Messages.SaveFailure, "Manto2 sample list", fileName));
            }
            // FileName changes only after a successful store, so a failed save keeps the previous
            // name.
            fileName_ = fileName;
        }

        /// <summary>
        /// Removes a label.
        /// </summary>
        /// <param name="index">Index of the label to remove.</param>
        /// <exception cref="ObjectDisposedException">Object handle has been disposed</exception>
        /// <exception cref="IndexOutOfRangeException">index less than 0 or larger/equal than/to count of labels.</exception>
        protected internal void RemoveLabel(int index)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));
            // Valid indices run from 0 to the native label count minus one. For example, with 4
            // labels, index 4 throws IndexOutOfRangeException rather than
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= SilLib.SilGetNumLabelEntries(handle_.NativeHandle))
                throw new IndexOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0, index, SilLib.SilGetNumLabelEntries(handle_.NativeHandle)));

            SilLib.SilDeleteLabel(handle_.NativeHandle, index);
        }

        #region LabelInfoCollection

        /// <summary>
        /// Object that belongs to a <see cref="SampleList"/>.
        /// </summary>
        public interface ISampleListChild
        {
#pragma warning disable 0108
            /// <summary>
            /// Gets the parent SampleList.
            /// </summary>
            /// <value>
            /// The parent SampleList.
            /// </value>
            SampleList ParentList
            {
                get;
            }
#pragma warning restore 0108
        }

        /// <summary>
        /// Information about a label of a <see cref="SampleList"/>.
        /// </summary>
        public interface ILabelInfo : ISampleListChild
        {
            /// <summary>
            /// Gets the index.
            /// </summary>
            /// <value>
            /// The index.
            /// </value>
            int Index
            {
                get;
            }

            /// <summary>
            /// Gets the type of the label.
            /// </summary>
            /// <value>
            /// The type of the label.
            /// </value>
            Type LabelType
            {
                get;
            }
        }

        /// <summary>
        /// Information about a label of a given type.
        /// </summary>
        /// <typeparam name="TLabel">Type of the label.</typeparam>
        public interface ILabelInfo<TLabel> : ILabelInfo, ISampleListChild
		{
			/// <summary>
			/// Sets a new label.
			/// </summary>
			/// <param name="newLabel">The new label.</param>
			/// <remarks>Changing a class label can cause a class merge or separation.</remarks>
			void Relabel(TLabel newLabel);
		}


        /// <summary>
        /// Collection of label information objects.
        /// </summary>
        /// <typeparam name="TLabelInfo">Type of the label information.</typeparam>
        /// <typeparam name="TData">Type of the sample data.</typeparam>
        internal interface ILabelInfoCollection<TLabelInfo, TData> : IEnumerable<TLabelInfo>
        {
            /// <summary>
            /// Removes all labels.
            /// </summary>
            void Clear();

            /// <summary>
            /// Removes the label with the specified index.
            /// </summary>
            /// <param name="index">Index of the label to remove.</param>
            void Remove(int index);

            /// <summary>
            /// Gets the specified class information.
            /// </summary>
            /// <param name="index">Index of the class information to get.</param>
            /// <exception cref="System.ObjectDisposedException">
            /// Object handle has been disposed -or-
            /// Unexpected error in Cvb.V1
            /// </exception>
            /// <exception cref="System.ArgumentOutOfRangeException">
            /// index &lt; 0 or &gt;= <see cref="SampleList.NumClasses"/>
            /// </exception>
            TLabelInfo this[int index] { get; }

        }

        /// <summary>
        /// The base class of a collection of class informations. Class information objects offer access to the individual 
        /// classes of a <see cref="SampleList"/>.
        /// </summary>
        /// <typeparam name="TLabelInformation">Type of the individual class information.</typeparam>
        /// <typeparam name="TData">Type of the sample data.</typeparam>
        /// <remarks>
        /// Use the methods of this collection to enumerate or remove classes from the parent <see cref="SampleList"/>.
		/// Please see the documentation of class <see cref="LabelInfoCollection{TLabelInformation,TData}"/> for 
        /// more details on class information objects.
        /// </remarks>
        public abstract class LabelInfoCollection<TLabelInformation, TData>: InfoCollection<SampleList, TLabelInformation>, ILabelInfoCollection<TLabelInformation, TData>, ISampleListChild where TLabelInformation : ILabelInfo
        {
            #region Construction

            /// <summary>
            /// Initializes a new instance of the <see cref="SampleList.LabelInfoCollection{TLabelInformation,TData}"/> class.
            /// </summary>
            /// <param name="parentList">
            /// <see cref="SampleList"/> that contains this <see cref="SampleList.LabelInfoCollection{TLabelInformation,TData}"/>.
            /// </param>
            /// <exception cref="System.ArgumentException">
            /// 	<paramref name="parentList"/> has been disposed of.
            /// </exception>
            internal LabelInfoCollection(SampleList parentList) : base(parentList)
            {
            }
            #endregion


            /// <summary>
            /// Reads the number of collected items.
            /// </summary>
            /// <returns>The number of labels.</returns>
            protected override int GetCount()
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));

                // The count is never cached. Each read asks the native list, so removals show up
                // at once.
                return SilLib.SilGetNumLabelEntries(Parent.Handle);

            }

            /// <summary>
            /// Gets the specified class information.
            /// </summary>
            /// <param name="index">Index of the class information to get.</param>
            /// <exception cref="System.ObjectDisposedException">
            /// Object handle has been disposed -or-
            /// Unexpected error in Cvb.V1
            /// </exception>
            /// <exception cref="System.ArgumentOutOfRangeException">
            /// index &lt; 0 or &gt;= <see cref="SampleList.NumClasses"/>
            /// </exception>
            public new TLabelInformation this[int index]
            {
                get { return GetInfo(index); } 
            }

            #region Public methods
            /// <summary>
            /// Removes all classes and clears the list of class info objects.
            /// </summary>
            /// <exception cref="System.ObjectDisposedException">
            /// Object handle has been disposed -or-
            /// Unexpected error in Cvb.V1
            /// </exception>
            public void Clear()
            {
                // Count is read from the native list again after every removal, so the loop stops
                // exactly when the list reports no labels.
                while (this.Count > 0)
                {
                    Remove(0);
                }
            }

            /// <summary>
            /// Removes a class.
            /// </summary>
            /// <param name="Index">Index of the class to remove.</param>
            /// <exception cref="ObjectDisposedException">Object handle has been disposed</exception>
            /// <exception cref="IndexOutOfRangeException">index less than 0 or larger/equal than/to count of classes.</exception>
            public void Remove(int Index)
            {
                Parent.RemoveLabel(Index);
            }

            /// <summary>
            /// Merges two classes.
            /// </summary>
            /// <param name="fromIndex">Index of the class that is going to be merged with another one.</param>
            /// <param name="toIndex">Index of the class that is going to accept the samples of another class.</param>
            /// <exception cref="System.ObjectDisposedException">
            /// Object handle has been disposed -or-
            /// Unexpected error in Cvb.V1
            /// </exception>
            /// <exception cref="System.NotImplementedException">
            /// Implementation error
            /// </exception>
            /// <exception cref="System.ArgumentOutOfRangeException">
            /// <paramref name="fromIndex"/> is negative -or-
            /// <paramref name="fromIndex"/> is larger than/equals <see cref="SampleList.NumClasses"/> -or-
            /// <paramref name="toIndex"/> is negative -or-
            /// <paramref name="toIndex"/> is larger than/equals <see cref="SampleList.NumClasses"/>
            /// </exception>
            /// <remarks>
            /// <para>
            /// If you pass equal values as <paramref name="fromIndex"/> and <paramref name="toIndex"/> the 
            /// call returns without doing anything.
            /// </para>
            /// </remarks>
            public void MergeClasses(int fromIndex, int toIndex)
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleList).Name));

                // Both indices are checked against the native label count before anything changes,
                // so a bad toIndex leaves the list untouched.
                if (fromIndex < 0 || fromIndex >= this.Count)
                    throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0, "fromIndex", this.Count));
                if (toIndex < 0 || toIndex >= this.Count)
                    throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0, "toIndex", this.Count));

                // Merging a class into itself is a no-op and skips the type dispatch entirely.
                if (fromIndex == toIndex)
                    return; // We need not to merge a class with itself.

                // Only image samples with string or float[] labels can be merged; every other
                // combination throws NotImplementedException.
                if (this.Parent.SampleType == typeof(Image))
                {
                    if (this.Parent.LabelType == typeof(String))
                    {
                        SampleClassificationImageList sampleList = this.Parent as SampleClassificationImageList;
                        // A merge is carried out as a relabel: class fromIndex takes the label of
                        // class toIndex, and mergePermitted bypasses the ClassMerge check in
                        // Relabel.
                        sampleList.Relabel(fromIndex, sampleList.Classes[toIndex].Label, mergePermitted: true);

                    }
                    else if (this.Parent.LabelType == typeof(float[]))
                    {
                        SampleRegressionImageList sampleList = this.Parent as SampleRegressionImageList;
                        sampleList.Relabel(fromIndex, sampleList.Values[toIndex].Label, mergePermitted: true);

                    }
                    else
                    {
                        throw new NotImplementedException(Messages.ImplementationError);
                    }
                }
                else
                {
                    throw new NotImplementedException(Messages.ImplementationError);
                }

            }

            /// <summary>
            /// Gets the parent <see cref="SampleList"/> of this class information collection.
            /// </summary>
            /// <value>The parent <see cref="SampleList"/>.</value>
            public SampleList ParentList
            {
                get { return Parent; }
            }

            #endregion

        }

        /// <summary>
        /// Base class for collections of classification or regression samples. This collection offers methods for enumerating samples.
        /// </summary>
        /// <typeparam name="TData">Type of the samples in this collection.</typeparam>
        /// <remarks>
        /// A sample collection is a ordered collection which allows you to access a certain <b>sample</b> given its <b>index</b>. There is always an implicit relationship to a <see cref="LabelInfoCollection{TLabelInformation,TData}"/>. Please see the documentation of class <see cref="LabelInfoCollection{TLabelInformation,TData}"/> for more details on samples and labels.
        /// </remarks>
        public abstract class SampleCollection<TData> : IEnumerable<TData>
        {
            /// <summary>
            /// The label information this collection belongs to.
            /// </summary>
            private readonly ILabelInfo parent_;

            /// <summary>
            /// Creates the managed representation of a SIL label.
            /// </summary>
            /// <param name="dataHandle">
            /// <see cref="IntPtr"/> that includes the native handle.
            /// </param>
            /// <returns>
            /// New object representation of a SIL label. The type depends on implementation and 
            /// template parameters.
            /// </returns>
            protected abstract TData GetData(IntPtr dataHandle);

            /// <summary>
            /// Create a new SampleCollection managed object instance and assign a SIL label.
            /// </summary>
            /// <param name="parentClass"><see cref="ILabelInfo"/> this collection belongs to.</param>
            internal SampleCollection(ILabelInfo parentClass)
            {
                // The collection keeps only its label info; list and index are resolved through it
                // each time they are needed.
                this.parent_ = parentClass;
            }

            /// <summary>
            /// Gets the item count.
            /// </summary>
            /// <value>The item count.</value>
            [Category("Manto2"),
            Description("Number of sample images in the label collection.")]
            public int Count
            {
                get
                {
                    if (this.parent_.ParentList.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));

                    // Nothing native is stored in the collection. The label handle is looked up
                    // from the parent list and index on every access.
                    IntPtr label = SilLib.SilGetLabel(parent_.ParentList.Handle, parent_.Index);
                    return SilLib.SilGetNumDataReferences(label);
                }
            }


            /// <summary>
            /// Gets the specified sample image.
            /// </summary>
            /// <param name="index">Index of the sample.</param>
            /// <exception cref="System.ObjectDisposedException">
            /// Object handle has been disposed -or-
            /// Unexpected error in Cvb.V1
            /// </exception>
            /// <exception cref="System.ArgumentOutOfRangeException">
            /// index &lt; 0 or &gt;= <see cref="Count"/>
            /// </exception>
            public TData this[int index]
            {
                get
                {
                    if (parent_.ParentList.IsDisposed)
                        throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));

                    // Every indexer access queries Count from the native side, so the bound always
                    // reflects the current label.
                    if (index < 0 || index >= this.Count)
                        throw new ArgumentOutOfRangeException("index", string.Format(Messages.ValueOutOfRange, 0, index, this.Count));

                    IntPtr ptr = SilLib.SilGetDataByLabel(this.parent_.ParentList.Handle, this.parent_.Index, index);
                    return GetData(ptr);
                }
            }

            #region Protected help methods for derived classes
            /// <summary>
            /// Creates the managed, shared representation of an unmanaged image object.
            /// </summary>
            /// <param name="dataHandle">Handle to a unmanaged SIL label.</param>
            /// <returns>New <see cref="Image"/> object representing the SIL image.</returns>
            protected Image GetImage(IntPtr dataHandle)
            {
                IntPtr handle;
                SilLib.SilGetImageData(dataHandle, out handle);
                // A sample without image data yields null rather than an exception.
                if (handle == IntPtr.Zero)
                    return null;

                return Image.FromHandle(handle, default(ShareObject));
            }
            
            /// <summary>
            /// Creates the managed copy of an unmanaged float array object.
            /// </summary>
            /// <param name="dataHandle">Handle to a unmanaged SIL label.</param>
            /// <returns>New object representing the SIL label.</returns>
            protected float[] GetFloatVector(IntPtr dataHandle)
            {
                UIntPtr cnt = UIntPtr.Zero;
                // The vector length is read from the list-wide data type, so every sample is read
                // with the same length. A length of zero throws IndexOutOfRangeException at
                // &vector[0].
                SilLib.SilGetFloatVectorDataDim(parent_.ParentList.Handle, out cnt);

                float[] vector = new float[(int)cnt.ToUInt32()];
                unsafe
                {
                    fixed (float* p = &vector[0])
                    {
                        // The count is passed by reference and may be changed by the call. A copy
                        // is used so the array length stays at the list-wide dimension.
                        UIntPtr nCnt = cnt;
                        SilLib.SilGetFloatVectorData(dataHandle, (IntPtr)p, ref nCnt);
                    }
                }
                return vector;
            }
            #endregion

            /// <summary>
            /// Removes the sample with the specified <paramref name="index"/>.
            /// </summary>
            /// <param name="index">Index of the sample to remove.</param>
            /// <returns>The removed sample as an instance of class <typeparamref name="TData"/></returns>
            /// <exception cref="System.ObjectDisposedException">
            /// Object handle has been disposed -or-
            /// Unexpected error in Cvb.V1
            /// </exception>
            /// <exception cref="System.ArgumentOutOfRangeException">
            /// <paramref name="index"/> &lt; 0 or &gt;= <see cref="Count"/>
            /// </exception>
            public TData Remove(int index)
            {
                if (parent_.ParentList.IsDisposed)
                    throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, typeof(SampleImageList).Name));

                if (index < 0 || index >= this.Count)
                    throw new ArgumentOutOfRangeException("index", string.Format(Messages.ValueOutOfRange, 0, index, Count));

                // The sample is read before deletion because its index no longer refers to it
                // afterwards. If the native delete fails, the exception is thrown and the read
                // sample is not returned.
                TData result = this[index];
                SampleList.ThrowIfNativeCallFailed(SilLib.SilDeleteDataByLabel(parent_.ParentList.Handle, parent_.Index, index));
                return result;
            }

            #region IEnumerable<TData> Members

            IEnumerator<TData> IEnumerable<TData>.GetEnumerator()
            {
                int currentIndex = 0;

                // Count is read again on every step, so removing samples during enumeration
                // shortens the loop instead of throwing. There is no version check on the
                // collection.
                while (currentIndex < this.Count)
                {
                    yield return this[currentIndex];
                    currentIndex++;
                }
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<TData>)this).GetEnumerator();
            }

            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Class that defines a SIL data type.
    /// </summary>
    public abstract class SampleListDataType
    {
        /// <summary>
        /// Internal native handle.
        /// </summary>
        internal SafeSilDataTypeHandle handle_;

        #region Constructors, Destructor

        /// <summary>
        /// Create a new SampleListDataType managed object instance.
        /// </summary>
        protected SampleListDataType()
        {
        }
        #endregion
    }

    /// <summary>
    /// This class defines the data type for image samples.
    /// </summary>
    public sealed class SampleListImageDataType: SampleListDataType
    {
        #region Constructors
        /// <summary>
        /// Create a new SampleListImageDataType managed object instance and assign a native handle.
        /// </summary>
        /// <param name="imageSize">Size of the images of this datatype.</param>
        /// <param name="imageDimension">Number of data items contained in a single pixel.</param>
        /// <param name="imageDataType">Data type of a single pixel.</param>
        /// <param name="featureWindowLoc">
        /// Location of the feature window (position of left top corner inside the image).
        /// </param>
        /// <param name="featureWindowSize">
        /// Size of the feature window inside the image.
        /// </param>
        /// <param name="featureWindowOrigin">
        /// Position of the feature window origin in pixel coordinates measured from the left top corner 
        /// of the feature window.
        /// </param>
        public SampleListImageDataType(Size2D imageSize, int imageDimension, DataType imageDataType, 
                                       Point2D featureWindowLoc, Size2D featureWindowSize,
                                       Point2D featureWindowOrigin)
        {
            // The native side builds the descriptor from all ten values at once. No range checks
            // are made on the managed side.
            handle_ = new SafeSilDataTypeHandle(SilLib.SilCreateDataTypeImage(imageSize.Width, 
                                                imageSize.Height, imageDimension, imageDataType.NativeDescriptor, 
                                                featureWindowLoc.X, featureWindowLoc.Y, featureWindowSize.Width, 
                                                featureWindowSize.Height, featureWindowOrigin.X, featureWindowOrigin.Y));

            // A zero handle means the native side rejected the combination of values. The
            // properties are set only after this check, so a thrown constructor leaves none of
            // them assigned.
            if (handle_.NativeHandle == IntPtr.Zero)
                throw new ArgumentException(Messages.IncompatibleValues);

            ImageSize = imageSize;
            ImageDimension = imageDimension;
            ImageDataType = imageDataType;
            FeatureWindowSize = featureWindowSize;
            FeatureWindowLocation = featureWindowLoc;
            FeatureWindowOrigin = featureWindowOrigin;
        }

        /// <summary>
        /// Creates a new SampleListImagedataType object and assigns a native handle.
        /// </summary>
        /// <param name="imageSize">Image size.</param>
        /// <param name="imageDimension">Number of image channels.</param>
        /// <param name="imageDataType">Image data type.</param>
        /// <param name="featureWindowOrigin">
        /// Position of the feature window origin in pixel coordinates measured from the left top corner 
        /// of the feature window.
        /// </param>
        public SampleListImageDataType(Size2D imageSize, int imageDimension, DataType imageDataType,
                                       Point2D featureWindowOrigin)
            : this(imageSize, imageDimension, imageDataType, new Point2D(0, 0), imageSize, featureWindowOrigin)
        {
        }
        #endregion

        /// <summary>
        /// Gets image size.
        /// </summary>
        /// <value>Image size.</value>
        [Category("Sample Image List"), 
        Description("Size of the images to be added to the image list.")]
        public Size2D ImageSize { get; private set; }

        /// <summary>
        /// Gets image dimension.
        /// </summary>
        /// <value>Image dimension.</value>
        [Category("Sample Image List"),
            Description("Dimension of the images to be added to the image list.")]
        public int ImageDimension { get; private set; }

        /// <summary>
        /// Gets image data type.
        /// </summary>
        /// <value>Image data type.</value>
        [Category("Sample Image List"),
            Description("Data type of the images to be added to the image list.")]
        public DataType ImageDataType { get; private set; }

        /// <summary>
        /// Gets the size of the feature window.
        /// </summary>
        /// <value>Size of the feature window.</value>
        [Category("Sample Image List"),
            Description("Size of the feature window inside the image.")]
        public Size2D FeatureWindowSize { get; private set; }

        /// <summary>
        /// Gets the location of the feature window.
        /// </summary>
        /// <value>Location of the feature window.</value>
        [Category("Sample Image List"),
            Description("Location of the feature window (position of left top corner inside the image).")]
        public Point2D FeatureWindowLocation { get; private set; }

        /// <summary>
        /// Gets the feature window original.
        /// </summary>
        /// <value>
        /// Position of the feature window origin in pixel coordinates measured from the left top corner of the feature window.
        /// </value>
        [Category("Sample Image List"),
            Description("Location of the feature window origin in pixel coordinates measured from the left top corner of the feature window.")]
        public Point2D FeatureWindowOrigin { get; private set; }
    }
}
