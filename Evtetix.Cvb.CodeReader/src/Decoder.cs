using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evtetix.Cvb.CodeReader.Config;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.CodeReader
{
    /// <summary>
    /// Owns one native decoder through a SafeCvbObjectHandle. Every property reads or writes the
    /// native decoder directly, with no managed cache. Only configuration objects are cached per
    /// instance.
    /// </summary>
    public class Decoder : INativeHandle, IDisposable
    {
        /// <summary>
        /// The values are the native result property IDs and must match them exactly. Declaration
        /// order carries no meaning: 408 and 409 are listed after 420.
        /// </summary>
        internal enum ResultProperties
        {
            Corners = 400,
            Center = 401,
            SymbolType = 402,
            Length = 403,
            String = 404,
            SymbolModifier = 405,   /* CVCRRPI_SymbolModifier: returns the symbol modifier for the code. */
            Linkage = 406,
            Quality = 407,   /* CVCRRPI_Quality: quality is defined D = 0 cannot verfify / C - A = AIM 1-4 / N = out of grade */
            DeltaTime = 410,   /* CVCRRPI_DeltaTime: time to decode code. */
            TotalTime = 411,   /* CVCRRPI_TotalTime: time to decode codes total. */
            SymbolTypeEx = 412,   /* CVCRRPI_SymbolTypeEx: returns the extended version of type returned. */
            LocateTime = 413,   /* CVCRRPI_LocateTime:  time to perform locate task. */
            DecodeTime = 414,   /* CVCRRPI_DecodeTime:  time to perform decode task. */
            DecodeOutputFormat = 419,   /* CVCRRPI_DecodeOutputFormat: provides back the decoding output format. */
            Status = 420,

            ECCError = 408,   /* CVCRRPI_ECCError: number of static errors */
            ECCErasure = 409,
            SymbolHeightWidth = 433,   /* CVCRRPI_SymbolHeightWidth: symbol height & width of the symbol in dots. */
            SymbolRowsColumns = 434,   /* CVCRRPI_SymbolRowsColumns: Rows and Columns of the symbol region or size of the matrix. */
            NumCodeWords = 421,   /* CVCRRPI_NumCodeWords: number of codewords in the symbol. */
            CodeWordsBeforeECC = 422,   /* CVCRRPI_CodeWordsBeforeECC: number of codewords in the symbol that have to be corrected. */
            CodeWordsAfterECC = 423,   /* CVCRRPI_CodeWordsAfterECC: number of codewords in the symbol that have been corrected. */
            NumCodeWordsBlocks = 424,   /* CVCRRPI_NumCodeWordsBlocks: number of codeword blocks used in the symbol. */
            NumCodeWordsLongBlocks = 425,   /* CVCRRPI_NumCodeWordsLongBlocks: number of long codeword blocks. */
            NumDataCodeWords = 426,    /* CVCRRPI_NumDataCodeWords: number of data codewords used in the last block. */
            NumECCodeWords = 427,    /* CVCRRPI_NumECCodeWords: number of error correction codewords used in the last block. */
            StructAppendPosition = 428,  /* CVCRRPI_StructAppendPosition number of sequenze for the current symbol. */
            StructAppendTotal = 429,  /* CVCRRPI_StructAppendTotal total number of symbols. */
            StructAppendParity = 430,  /* CVCRRPI_StructAppendParity parity comparison result. */
            MiscProperty = 431,  /* CVCRRPI_MiscProperty special use only. */
            SymbPosIDString = 435,  /* CVCRRPI_SymbPosIDString: address ID part of a decoded GOCODE */
            SymbPosIDLength = 436,  /* CVCRRPI_SymbPosIDLength: length of the address ID part of a decoded GOCODE */
            FormattedString = 437,  /* CVCRRPI_FormattedString: formatted data string, special use only. */
            FormattedLength = 438,  /* CVCRRPI_FormattedLength: length of the formatted data string special use only. */
        };

        public bool BasicInkjetDPMEnabled
        {
            // The native side stores the flag as an int. Any nonzero value reads as true, and true
            // is written back as 1.
            get => Convert.ToBoolean(GetIntProperty(CVCRPerformanceProperties.CVCRPP_BasicInkjetDPM));
            set => SetIntProperty(CVCRPerformanceProperties.CVCRPP_BasicInkjetDPM, Convert.ToInt32(value));
        }

        public CustomPerformance CustomPerformance
        {
            // The raw int is cast without validation. A native value with no matching
            // CustomPerformance member comes back as an undefined enum value rather than failing.
            get => (CustomPerformance) GetIntProperty(CVCRPerformanceProperties.CVCRPP_CustomPerformance);
            set => SetIntProperty(CVCRPerformanceProperties.CVCRPP_CustomPerformance, Convert.ToInt32(value));
        }

        public CodeSearchSpeed CodeSearchSpeed
        {
            get => (CodeSearchSpeed) GetIntProperty(CVCRPerformanceProperties.CVCRPP_CodeSearchSpeed);
            set => SetIntProperty(CVCRPerformanceProperties.CVCRPP_CodeSearchSpeed, Convert.ToInt32(value));
        }

        public int DetectorDensity
        {
            get => GetIntProperty(CVCRPerformanceProperties.CVCRPP_DetectorDensity);
            set
            {
                // The range 1 to 4 is enforced only on write, before the native call. The getter
                // returns whatever the decoder holds.
                if (value < 1 || value > 4)
                {
                    throw new ArgumentOutOfRangeException("value", "Detector density must be between 1 and 4 (inclusive).");
                }

                SetIntProperty(CVCRPerformanceProperties.CVCRPP_DetectorDensity, value);
            }
        }

        /// <summary>
        /// Private because only ExecuteFor changes it, and ExecuteFor restores it afterwards. The
        /// native property holds whole milliseconds in an int, and the accepted range is 0 to 60000
        /// ms.
        /// </summary>
        private TimeSpan TimeLimitDecode
        {
            get => TimeSpan.FromMilliseconds(GetIntProperty(CVCRPerformanceProperties.CVCRPP_TimeLimitDecode));
            set
            {
                if (value.TotalMilliseconds < 0)
                    throw new ArgumentOutOfRangeException("value", "Value for TimeLimitDecode must be >= 0 ms");
                if (value.TotalMilliseconds > 60000)
                    throw new ArgumentOutOfRangeException("value", "Value for TimeLimitDecode must be <= 60000 ms");

                // The cast truncates fractional milliseconds. For example,
                // TimeSpan.FromMilliseconds(250.9) is stored as 250, and reads back as 250 ms.
                SetIntProperty(CVCRPerformanceProperties.CVCRPP_TimeLimitDecode, (int) value.TotalMilliseconds);
            }
        }

        public event NativeHandleEventDelegate ObjectDisposing;

        public IntPtr Handle => _handle.NativeHandle;

        public bool IsDisposed => _handle.IsInvalid;
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Runs once per AppDomain. It scans this assembly for concrete types derived from
        /// ConfigBase or ConfigBase&lt;&gt; and stores a factory built from the first non-public
        /// instance constructor of each. That constructor is invoked with the decoder as its only
        /// argument, so a mismatched signature fails inside GetConfig, not here. Types with no
        /// non-public instance constructor are skipped and are never available to GetConfig.
        /// </summary>
        static Decoder()
        {
            IEnumerable<Type> configTypes = Assembly.GetExecutingAssembly().GetTypes().Where(t => !t.IsAbstract && IsConfigBase(t));

            AvailableConfigTypes = new Dictionary<Type, Func<Decoder, ConfigBase>>();
            foreach (var configType in configTypes)
            {
                ConstructorInfo constructor = configType.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault();
                if (constructor != null)
                    AvailableConfigTypes.Add(configType, (decoder) => (ConfigBase)constructor.Invoke(new object[] { decoder }));
            }
        }

        /// <summary>
        /// Only the explicit Dispose path disposes the handle. The finalizer path leaves the
        /// managed handle object untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Dispose();
            }
        }

        ~Decoder()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Handlers run before the handle is released, so they can still use Handle. Any
            // exception they throw is swallowed so that disposal always goes ahead.
            try { ObjectDisposing?.Invoke(this); } catch { }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Creation of the unmanaged object

        /// <summary>
        /// Creates an CodeReader Decoder object.
        /// </summary>
        /// <returns>Returns a new Decoder object.</returns>
        public static Decoder Create()
        {
            // A negative status means no decoder was created. On success the handle is passed to
            // FromHandle, which takes ownership.
            int res = CodeReaderLib.CreateDecoder(out IntPtr decoder);
            if (res < 0)
                SystemInfo.ThrowLastError(true);
            return FromHandle(decoder);
        }

        /// <summary>
        /// The returned Decoder wraps the handle, and disposing the Decoder disposes that wrapper.
        /// Callers must not release the same handle separately.
        /// </summary>
        public static Decoder FromHandle(IntPtr handle)
        {
            return new Decoder(handle);
        }

        private Decoder(IntPtr handle)
        {
            // A zero handle is rejected here, so every constructed Decoder starts with a non-zero
            // handle.
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException("Invalid handle given", "handle");
            }
            _handle = new SafeCvbObjectHandle(handle);
        }
        #endregion

        private static readonly IDictionary<Type, Func<Decoder, ConfigBase>> AvailableConfigTypes;
        /// <summary>
        /// Per-instance cache: repeated GetConfig&lt;T&gt; calls on one decoder return the same
        /// object for the same T.
        /// </summary>
        private readonly IDictionary<Type, ConfigBase> _configurations = new Dictionary<Type, ConfigBase>();

        /// <summary>
        /// Gets or creates a <seealso cref="ConfigBase"/> instance.
        /// </summary>
        /// <typeparam name="T">Type of the configuration, that should be gotten/created.</typeparam>
        /// <returns>Returns the configuration of the given type.</returns>
        public T GetConfig<T>() where T : ConfigBase
        {
            // Lookup is by exact type. Asking for a base configuration type throws even if a
            // derived configuration is available.
            Type ttype = typeof(T);
            ConfigBase config;
            if (_configurations.TryGetValue(ttype, out config))
            {
                return (T)config;
            }
            Func<Decoder, ConfigBase> configConstructor;
            if (AvailableConfigTypes.TryGetValue(ttype, out configConstructor))
            {
                config = configConstructor(this);
                _configurations.Add(ttype, config);
                return (T)config;
            }
            throw new ArgumentException("Given type has no available configuration");
        }

        /// <summary>
        /// Walks the base-type chain up to object. It matches ConfigBase itself or any closed form
        /// of the generic ConfigBase&lt;&gt;, which a plain IsSubclassOf check against one type
        /// would not cover.
        /// </summary>
        private static bool IsConfigBase(Type type)
        {
            var baseType = type;
            while (baseType != null && baseType != typeof(object))
            {
                if (baseType == typeof(ConfigBase) || (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(ConfigBase<>)))
                {
                    return true;
                }
                baseType = baseType.BaseType;
            }
            return false;
        }

        /// <summary>
        /// executes the decoder for the complete given image
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <returns>returns the single/first code found</returns>
        public IEnumerable<Result> ExecuteSingleInstance(ImagePlane imagePlane)
        {
            return ExecuteSingleInstance(imagePlane, imagePlane.Parent.Bounds);
        }

        /// <summary>
        /// executes the decoder for the given region in image
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <param name="aoi">region, where codes are to be searched</param>
        /// <returns>returns the single/first code found</returns>
        public IEnumerable<Result> ExecuteSingleInstance(ImagePlane imagePlane, Rect aoi)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Decoder");
            if (imagePlane.Parent == null)
                throw new ArgumentNullException("Parent");
            if (imagePlane.Parent.IsDisposed)
                throw new ObjectDisposedException("Parent");

            // Uses the WithResult entry point and passes 0 for both the timeout and the symbol
            // count. The other Execute methods use the parallelizable entry point.
            if (CodeReaderLib.DecodeMultiImageWithResultRect(Handle, imagePlane.Parent.Handle, imagePlane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, 0, 0, out IntPtr decoderResult) < 0)
            {
                SystemInfo.ThrowLastError(true);
            }
            return MakeResults(decoderResult);
        }

        /// <summary>
        /// executes the decoder for the complete given image
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <param name="numMaxCodes">maximum number of codes to determine</param>
        /// <returns>returns the first 
        /// NumMaxCodes codes in the order of their position from top-left to bottom-right are contained in the collection.</returns>
        public IEnumerable<Result> Execute(ImagePlane imagePlane, int numMaxCodes = 0)
        {
            // The default numMaxCodes of 0 is passed through to the native call unchanged.
            return Execute(imagePlane, imagePlane.Parent.Bounds, numMaxCodes);
        }


        /// <summary>
        /// executes the decoder for the given region in image
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <param name="aoi">region, where codes are to be searched</param>
        /// <param name="numMaxCodes">maximum number of codes to determine</param>
        /// <returns>returns the first 
        /// NumMaxCodes codes in the order of their position from top-left to bottom-right are contained in the collection.</returns>
        public IEnumerable<Result> Execute(ImagePlane imagePlane, Rect aoi, int numMaxCodes = 0)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Decoder");
            if (imagePlane.Parent == null)
                throw new ArgumentNullException("Parent");
            if (imagePlane.Parent.IsDisposed)
                throw new ObjectDisposedException("Parent");

            // The parallelizable entry point takes no timeout argument. Any time limit comes from
            // the decoder's TimeLimitDecode property, which is why ExecuteFor sets that property
            // around this same call.
            if (CodeReaderLib.DecodeMultiImageParallelizableRect(Handle, imagePlane.Parent.Handle, imagePlane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, numMaxCodes, out IntPtr decoderResult) < 0)
            {
                SystemInfo.ThrowLastError(true);
            }
            return MakeResults(decoderResult);
        }

        /// <summary>
        /// executes the decoder for the given image.
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <param name="numMaxCodes">maximum number of codes to determine</param>
        /// <returns>returns the first 
        /// NumMaxCodes codes in the order of their position from top-left to bottom-right are contained in the collection.</returns>
        public IEnumerable<Result> ExecuteParallelizable(ImagePlane imagePlane, int numMaxCodes = 0)
        {
            return ExecuteParallelizable(imagePlane, imagePlane.Parent.Bounds, numMaxCodes);
        }

        /// <summary>
        /// executes the decoder for the given image and gets decoded symbol data.  Number of decoded symbols is only limited by the argument, numsymbols.
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <param name="aoi">region, where codes are to be searched</param>
        /// <param name="numMaxCodes">maximum number of codes to determine</param>
        /// <returns>returns the first 
        /// NumMaxCodes codes in the order of their position from top-left to bottom-right are contained in the collection.</returns>
        public IEnumerable<Result> ExecuteParallelizable(ImagePlane imagePlane, Rect aoi, int numMaxCodes = 0)
        {
            // Makes the same native call as Execute, so the two overloads return identical results
            // for the same arguments.
            return Execute(imagePlane, aoi, numMaxCodes);
        }

        /// <summary>
        /// executes the decoder for the complete given image for no longer than a given time
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <param name="timeSpan">time span, how long the decoder is allowed to search codes.</param>
        /// <param name="numMaxCodes">maximum number of codes to determine</param>
        /// <returns>returns an collection of Result which contains information about the first 
        /// NumMaxCodes codes in the order of their position from top-left to bottom-right as well as if the search was complete</returns>
        public TimeLimitedResult ExecuteFor(ImagePlane imagePlane, TimeSpan timeSpan, int numMaxCodes = 0)
        {
            return ExecuteFor(imagePlane, imagePlane.Parent.Bounds, timeSpan, numMaxCodes);
        }

        /// <summary>
        /// executes the decoder for the given image gets decoded result within time limit.
        /// </summary>
        /// <param name="imagePlane">image, wher codes are to be searched</param>
        /// <param name="aoi">region, where codes are to be searched</param>
        /// <param name="timeSpan">time span, how long the decoder is allowed to search codes.</param>
        /// <param name="numMaxCodes">maximum number of codes to determine</param>
        /// <returns>returns an collection of Result which contains information about the first 
        /// NumMaxCodes codes in the order of their position from top-left to bottom-right as well as if the search was complete</returns>
        public TimeLimitedResult ExecuteFor(ImagePlane imagePlane,Rect aoi, TimeSpan timeSpan, int numMaxCodes = 0)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Decoder");
            if (imagePlane.Parent == null)
                throw new ArgumentNullException("Parent");
            if (imagePlane.Parent.IsDisposed)
                throw new ObjectDisposedException("Parent");

            // The old limit is read before the new one is written so it can be put back. The
            // finally block restores it even when decoding throws, so the temporary limit never
            // leaks into later calls on this decoder. A timeSpan outside 0 to 60000 ms throws
            // here, before any decoding.
            TimeSpan oldTimeLimitDecode = TimeLimitDecode;
            TimeLimitDecode = timeSpan;
            try
            {
                if (CodeReaderLib.DecodeMultiImageParallelizableRect(Handle, imagePlane.Parent.Handle, imagePlane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, numMaxCodes, out IntPtr decoderResult) < 0)
                {
                    SystemInfo.ThrowLastError(true);
                }
                // Must be queried before MakeResults, because MakeResults releases the result
                // handle.
                if (CodeReaderLib.GetDecoderResultTimeLimitReached(decoderResult, out bool limitReached) < 0) {
                    SystemInfo.ThrowLastError(true);
                }
                return new TimeLimitedResult(MakeResults(decoderResult), limitReached ? TimeLimitStatus.TimeLimitReached : TimeLimitStatus.InTime);
            }
            finally
            {
                TimeLimitDecode = oldTimeLimitDecode;
            }
        }

        /// <summary>
        /// Takes ownership of the result handle and releases it on exit, including when a query
        /// throws. Every value is copied into managed Result structs first, so the results must be
        /// built eagerly; a lazy iterator would read from a released handle.
        /// </summary>
        private static IEnumerable<Result> MakeResults(IntPtr decoderResult)
        {
            using (new SafeCvbObjectHandle(decoderResult))
            {
                if (CodeReaderLib.GetDecoderResultCount(decoderResult, out int numDetectCodes) < 0)
                {
                    SystemInfo.ThrowLastError(true);
                }

                // A count of 0 yields an empty array, never null.
                Result[] results = new Result[numDetectCodes];
                for (int i = 0; i < numDetectCodes; i++)
                {
                    results[i] = Result.FromHandle(decoderResult, i);
                }
                return results.ToArray();
            }
        }

        #region Code Reader Property methods

        /// <summary>
        /// Converting the enum with Convert.ToInt32 throws OverflowException for a member whose
        /// underlying value lies outside the int range.
        /// </summary>
        internal void SetIntProperty<T>(T property, int value) where T : Enum
        {
            if (CodeReaderLib.SetPropertyInt(Handle, Convert.ToInt32(property), value) < 0)
            {
                SystemInfo.ThrowLastError(true);
            }
        }

        /// <summary>
        /// The out value is only meaningful when the status is non-negative. A failure throws
        /// before the value is returned.
        /// </summary>
        internal int GetIntProperty<T>(T property) where T : Enum
        {
            if (CodeReaderLib.GetPropertyInt(Handle, Convert.ToInt32(property), out int value) < 0)
            {
                SystemInfo.ThrowLastError(true);
            }
            return value;
        }

        #endregion
    }
}
