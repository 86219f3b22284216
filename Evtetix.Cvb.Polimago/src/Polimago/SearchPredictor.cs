using Evtetix.Cvb.Polimago;
using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// Represents an object search classifier.
    /// </summary>
    public class SearchPredictor : PredictorBase
    {
        const string ThisObjectName = "Polimago Search Classifier";
        internal const int MaxNumResultsDefault = 4096;

        /// <summary>
        /// The explicit offsets mirror a native layout. The int at 0 is followed by five packed
        /// doubles at 4, 12, 20, 28 and 36, ending at 44. Reserved starts at 48, and its 252 bytes
        /// end at 300, where TTrainSearchParams continues. Changing any offset shifts every later
        /// field.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal unsafe struct TInvarianceParams
        {
            [FieldOffset(0)]
            public int InvarianceType;
            [FieldOffset(4)]
            public double XYRadius;
            [FieldOffset(12)]
            public double MinScaleMinL;
            [FieldOffset(20)]
            public double MaxScaleMaxL;
            [FieldOffset(28)]
            public double MinAngle;
            [FieldOffset(36)]
            public double MaxAngle;
            [FieldOffset(48)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 252)]
            internal byte[] Reserved;
        }

        /// <summary>
        /// The invariance block occupies bytes 0 to 299. Reserved is 8 * 32 = 256 bytes starting at
        /// 320, so the whole block spans 576 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal unsafe struct TTrainSearchParams
        {
            [FieldOffset(0)]
            public TInvarianceParams InvarianceParams;
            [FieldOffset(300)]
            public int SampleSize;
            [FieldOffset(304)]
            public int NumClfs;
            [FieldOffset(308)]
            public int Resolution12;
            [FieldOffset(312)]
            public int ResolutionRest;

            [FieldOffset(316)]
            public int NegaSense;

            [FieldOffset(320)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 32)]
            internal byte[] Reserved;
        }

        /// <summary>
        /// Filled in Init together with _trainingParameters, because this class does not derive
        /// from PredictorBaseEx.
        /// </summary>
        internal TTrainSearchParams _searchTrainingParameters;

        int _maxNumResults;
        /// <summary>
        /// Native buffer for GridSearch results. It is shared by every GridSearch call on this
        /// instance and reallocated whenever MaxNumResults changes.
        /// </summary>
        IntPtr _pbuffer = IntPtr.Zero;

        /// <summary>
        /// Create Polimago search classifier from handle.
        /// Handle must in a well-defined state or results are undefined.
        /// </summary>
        internal SearchPredictor(IntPtr handle)
            :
            base(handle)
        {
            Init();
        }

        /// <summary>
        /// Releases native memory associated with the respective search classifier.
        /// </summary>
        public override void Dispose()
        {
            // The native object is released before the result buffer is freed. The buffer pointer
            // is zeroed so a second Dispose does not free it again.
            base.Dispose();
            if (_pbuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_pbuffer);
                _pbuffer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Creates a Polimago search classifier from file.
        /// </summary>
        public SearchPredictor(string fileName)
            :
            base(Load(fileName))
        {
            FileName = fileName;
            Init();
        }

        void Init()
        {
            // Both parameter sets come from one call. No base constructor reads them for a search
            // predictor.
            PolimagoLib.PMGetSearchClfTrainParams(Handle, out _trainingParameters, out _searchTrainingParameters);
            // _maxNumResults is still 0 here, so the setter never takes its early return and
            // always allocates the first buffer.
            MaxNumResults = MaxNumResultsDefault;
            InitResultBuffer();
        }

        void InitResultBuffer()
        {
            if (_pbuffer != IntPtr.Zero)
                Marshal.FreeHGlobal(_pbuffer);

            // Example: with MaxNumResults = 4096, the buffer holds 4096 entries of
            // SizeOf(SearchResultInternal) bytes each. Old content is not kept; earlier results
            // have already been copied into managed SearchResult values.
            var numBytes = Marshal.SizeOf(typeof(SearchResultInternal));
            _pbuffer = Marshal.AllocHGlobal(numBytes * MaxNumResults);
        }

        static IntPtr Load(string fileName)
        {
            fileName = Environment.ExpandEnvironmentVariables(fileName);
            var handle = IntPtr.Zero;
            StringUtilities.UnmanagedStringCall(
                     new Func<bool>(() => PolimagoLib.PMOpenSearchClfW(fileName, out handle)),
                     new Func<bool>(() => PolimagoLib.PMOpenSearchClf(fileName, out handle))
                );

            if (handle == IntPtr.Zero)
            {
                try
                {
                    var f = new FileInfo(fileName);
                    if (!f.Exists)
                    {
                        throw new FileNotFoundException(string.Format(Messages.FileNotFound, ThisObjectName, fileName), fileName);
                    }
                }
                catch (Exception) { throw; }
                throw new FileLoadException(string.Format(Messages.LoadFailure, ThisObjectName, fileName), fileName);
            }
            return handle;
        }

        internal override SaveObjectDelegate[] SaveFunctions
        {
            get
            {
                return new SaveObjectDelegate[]
                {
                    new SaveObjectDelegate(PolimagoLib.PMSaveSearchClfW),
                    new SaveObjectDelegate(PolimagoLib.PMSaveSearchClf)
                };
            }
        }

        internal override string ObjectName { get { return ThisObjectName; } }

        /// <summary>
        /// Gets or sets the maximum number of results a search can return.
        /// </summary>
        public int MaxNumResults
        {
            get { return _maxNumResults; }
            set
            {
                // Setting the same value keeps the existing buffer. Values below 1 are rejected
                // before anything changes.
                if (value == _maxNumResults)
                    return;
                if (value < 1)
                    throw new ArgumentOutOfRangeException();
                _maxNumResults = value;
                InitResultBuffer();
            }
        }

        /// <summary>
        /// Gets the cutout size of the resulting search results in pixels (relative to the extraction radius).
        /// </summary>
        public int SampleSize { get { return _searchTrainingParameters.SampleSize; } }

        /// <summary>
        /// Gets the extraction radius (i.e. the diameter) of the search element in pixels.
        /// </summary>
        public double ExtractionRadius { get { return _searchTrainingParameters.InvarianceParams.XYRadius; } }

        /// <summary>
        /// Gets the rotation range of the search element(s). The range is internally shifted so that the minimum rotation is in the range [0;360].
        /// </summary>
        public ValueRange<Angle> RotationRange
        {
            get
            {
                // Both bounds are stored in radians.
                return new ValueRange<Angle>(Angle.FromRadians(_searchTrainingParameters.InvarianceParams.MinAngle), Angle.FromRadians(_searchTrainingParameters.InvarianceParams.MaxAngle));
            }
        }
        /// <summary>
        /// Gets the scale range of the search element(s).
        /// </summary>
        public ValueRange<double> ScaleRange
        {
            get
            {
                return new ValueRange<double>(_searchTrainingParameters.InvarianceParams.MinScaleMinL, _searchTrainingParameters.InvarianceParams.MaxScaleMaxL);
            }
        }

        /// <summary>
        /// Gets the invariance setting of the image search element.
        /// </summary>
        public InvarianceType Invariances
        {
            get { return (InvarianceType)_searchTrainingParameters.InvarianceParams.InvarianceType; }
        }

        /// <summary>
        /// Gets the number of classifiers used by the search element.
        /// </summary>
        public int NumClassificationSteps { get { return _searchTrainingParameters.NumClfs; } }

        /// <summary>
        /// Gets the feature resolution of the first two search steps. Only 32 and 64 can be returned.
        /// </summary>
        public int FeatureResolutionStep1And2 { get { return _searchTrainingParameters.Resolution12; } }

        /// <summary>
        /// Gets the number of feature resolutions used in all steps but the first two steps.
        /// </summary>
        public int FeatureResolutionRest { get { return _searchTrainingParameters.ResolutionRest; } }

        /// <summary>
        /// Applies a simple multi-search on a given image using the respective search element.
        /// The user has the possibility to specifiy grid step size and threshold. Outliers can be dropped.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <param name="aoi">The area of interest to search at.</param>
        /// <param name="gridStep">The grid step (in X and Y).</param>
        /// <param name="threshold">The threshold value. Only valid matches will be outputted.</param>
        /// <param name="locality">The value of both complex locality and locality multi finder (0 for 'off', nonzero else).</param>
        /// <param name="numCalls">Returns the number of applied search calls (proportional to the computation time).</param>
        public SearchResult[] GridSearch(Image img, Rect aoi, double gridStep, double threshold, double locality, out int numCalls)
        {
            // Only the image is checked, not the aoi.
            VerifyCompatibility(img);

            // MaxNumResults is passed as the capacity of _pbuffer. The return value is the result
            // count, and zero or a negative count yields an empty array.
            var resultCount = PolimagoLib.PMGridSearch(Handle, img.Handle, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, gridStep, threshold, locality, MaxNumResults, _pbuffer, out numCalls);

            if (resultCount < 1)
                return new SearchResult[0];

            // Entries are read at a fixed stride, so entry 2 starts 2 * entrySize bytes after the
            // buffer start. The address is computed as a long so it is not truncated on 64-bit.
            var entrySize = Marshal.SizeOf(typeof(SearchResultInternal));
            var res = new SearchResult[resultCount];
            for (var i = 0; i < resultCount; ++i)
            {
                var entry = (SearchResultInternal)Marshal.PtrToStructure((IntPtr)((long)_pbuffer + i * entrySize), typeof(SearchResultInternal));
                res[i] = new SearchResult(entry, this);
            }
            return res;
        }

        /// <summary>
        /// Applies a simple multi-search on a given image using the respective search element.
        /// The user has the possibility to specifiy grid step size and threshold. Outliers can be dropped.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <param name="aoi">The area of interest to search at.</param>
        /// <param name="gridStep">The grid step (in X and Y).</param>
        /// <param name="threshold">The threshold value. Only valid matches will be outputted.</param>
        /// <param name="locality">The value of both complex locality and locality multi finder (0 for 'off', nonzero else).</param>
        public SearchResult[] GridSearch(Image img, Rect aoi, double gridStep, double threshold, double locality)
        {
            // The call count is discarded.
            int callsWanted;
            return GridSearch(img, aoi, gridStep, threshold, locality, out callsWanted);
        }

        /// <summary>
        /// Applies the search at an exact location in the given image.
        /// </summary>
        /// <param name="img">The image to search at.</param>
        /// <param name="pos">The position to search at.</param>
        /// <param name="searchDepth">The search depth (i.e. number of steps performed to locate the object at the given position).</param>
        public SearchResult Inspect(Image img, Point2D pos, out int searchDepth)
        {
            VerifyCompatibility(img);

            // The start transformation holds the position in Values[0] and Values[1]. Further
            // entries get neutral values depending on the invariance type.
            var sr = new SearchResultInternal
            {
                _g = new SearchResultInternal.Transformation
                {
                    Values = new double[16]
                }
            };
            sr._g.Values[0] = pos.X;
            sr._g.Values[1] = pos.Y;

            switch (Invariances)
            {
                // Two extra values, 1 and 0.
                case InvarianceType.RotationScaleTranslation:
                    sr._g.Values[2] = 1.0;
                    sr._g.Values[3] = 0.0;
                    break;
                // Four extra values, 1, 0, 0, 1, forming an identity matrix.
                case InvarianceType.AffineGroup:
                    sr._g.Values[2] = 1.0;
                    sr._g.Values[3] = 0.0;
                    sr._g.Values[4] = 0.0;
                    sr._g.Values[5] = 1.0;
                    break;
                // All other invariance types start from the position alone.
                default: /* to nothing */ break;
            }

            // A failed search gives SearchResult.None instead of throwing. pos itself is not
            // range-checked.
            if (PolimagoLib.PMInspect(Handle, img.Handle, ref sr, out searchDepth))
                return new SearchResult(sr, this);
            else
                return SearchResult.None;
        }

        /// <summary>
        /// Applies the search at an exact location in the given image.
        /// </summary>
        /// <param name="img">The image to search at.</param>
        /// <param name="pos">The position to search at.</param>
        /// <param name="searchDepth">The search depth (i.e. number of steps performed to locate the object at the given position).</param>
        /// <param name="trace">Returns the search trace (if searchDepth is greater than 0)or null otherwise.</param>
        public SearchResult Inspect(Image img, Point2D pos, out int searchDepth, out SearchResult[] trace)
        {
            VerifyCompatibility(img);

            var sr = new SearchResultInternal
            {
                _g = new SearchResultInternal.Transformation
                {
                    Values = new double[16]
                }
            };
            sr._g.Values[0] = pos.X;
            sr._g.Values[1] = pos.Y;

            switch (Invariances)
            {
                case InvarianceType.RotationScaleTranslation:
                    sr._g.Values[2] = 1.0;
                    sr._g.Values[3] = 0.0;
                    break;
                case InvarianceType.AffineGroup:
                    sr._g.Values[2] = 1.0;
                    sr._g.Values[3] = 0.0;
                    sr._g.Values[4] = 0.0;
                    sr._g.Values[5] = 1.0;
                    break;
                default: /* to nothing */ break;
            }

            trace = null;
            var entrySize = Marshal.SizeOf(typeof(SearchResultInternal));
            // Room for 11 step results; the loop below reads searchDepth of them. The buffer is
            // freed on both return paths.
            var pbuf = Marshal.AllocHGlobal(entrySize * 11);
            // On failure, trace stays null.
            if (!PolimagoLib.PMInspectD(Handle, img.Handle, ref sr, out searchDepth, pbuf))
            {
                Marshal.FreeHGlobal(pbuf);
                return SearchResult.None;
            }

            // A depth of zero leaves trace null. Trace index 0 is the first step.
            if (searchDepth > 0)
            {
                trace = new SearchResult[searchDepth];
                for (var i = 0; i < searchDepth; ++i)
                {
                    var entry = (SearchResultInternal)Marshal.PtrToStructure((IntPtr)((long)pbuf + i * entrySize), typeof(SearchResultInternal));
                    trace[i] = new SearchResult(entry, this);
                }
            }

            Marshal.FreeHGlobal(pbuf);

            return new SearchResult(sr, this);
        }

        /// <summary>
        /// Applies the search on a given image at a given position.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <param name="res">The previous search result. Typically holds a valid X/Y/Scale/Rotation value.</param>
        /// <param name="searchDepth">The search depth (i.e. number of steps performed).</param>
        public bool Inspect(Image img, ref SearchResult res, out int searchDepth)
        {
            VerifyCompatibility(img);

            // The raw result is the starting point and is updated in place. The public values are
            // rebuilt only on success, so on failure they keep their old values.
            var success = PolimagoLib.PMInspect(Handle, img.Handle, ref res._res, out searchDepth);
            if (success)
                res = new SearchResult(res._res, this);
            return success;
        }

        /// <summary>
        /// Applies the search on a given image at a given position.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <param name="res">The previous search result. Typically holds a valid X/Y/Scale/Rotation value.</param>
        /// <param name="searchDepth">The search depth (i.e. number of steps performed).</param>
        /// <param name="trace">Returns the trace, i.e. <typeparamref name="SearchResult"/>s returned by each single step (step 1 of the search is at index 0).</param>
        public bool Inspect(Image img, ref SearchResult res, ref int searchDepth, out SearchResult[] trace)
        {
            VerifyCompatibility(img);

            var entrySize = Marshal.SizeOf(typeof(SearchResultInternal));
            var pbuf = Marshal.AllocHGlobal(entrySize * 11);
            // The incoming searchDepth is not read here; it is passed on as an out argument.
            var success = PolimagoLib.PMInspectD(Handle, img.Handle, ref res._res, out searchDepth, pbuf);
            if (success)
                res = new SearchResult(res._res, this);
            // Unlike the position overload, trace is filled whenever searchDepth is positive, even
            // if the search failed.
            trace = null;
            if (searchDepth > 0)
            {
                trace = new SearchResult[searchDepth];
                for (var i = 0; i < searchDepth; ++i)
                {
                    var entry = (SearchResultInternal)Marshal.PtrToStructure((IntPtr)((long)pbuf + i * entrySize), typeof(SearchResultInternal));
                    trace[i] = new SearchResult(entry, this);
                }
            }
            Marshal.FreeHGlobal(pbuf);

            return success;
        }

        /// <summary>
        /// Applies the search on a given image at a given position.
        /// </summary>
        /// <param name="sourceImage">The image.</param>
        /// <param name="res">The previous search result. Typically holds a valid X/Y/Scale/Rotation value.</param>
        public Image SearchResultToImage(Image sourceImage, SearchResult res)
        {
            var im = IntPtr.Zero;
            // Only the transformation of res is used. A failure or a zero handle yields null, not
            // an exception.
            if (!(PolimagoLib.PMSearchResultToImage(Handle, sourceImage.Handle, res._res._g, out im)) || im == IntPtr.Zero)
                return null;
            return Image.FromHandle(im, ShareObject.Yes);
        }
    }
}
