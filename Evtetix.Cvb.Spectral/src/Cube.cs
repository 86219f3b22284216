using System;
using System.Collections.Generic;
using System.Linq;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Spectral
{
    /// <summary>
    /// Represents the base class for any cube.
    /// </summary>
    /// <remarks>
    /// A cube is a memory container. Cubes come in different flavors, e.g. <see cref="ContinuousCube"/>.
    /// </remarks>
    public abstract class Cube : INativeHandle, IDisposable, ICloneable
    {
        #region Creation
        /// <summary>
        /// Creates a cube with user-allocated buffers.
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CVSP_RC CreateContinuousCube(size_t uiNumSamplesIn, size_t uiNumLinesIn, size_t uiNumBandsIn, int szDataTypeIn, int enCubeBufferLayoutIn, long* hspCube)</c>
        /// </remarks>
        public static ContinuousCube Create(int numSamples, int numLines, int numBands, DataType dataType, CubeEncoding bufferLayout)
        {
            // Negative native return codes mean failure here and in every native call below. On
            // success the new ContinuousCube owns the handle.
            IntPtr hspCube;
            int result = CVSpectralLib.CreateContinuousCube(numSamples, numLines, numBands, dataType.NativeDescriptor,
                                                            (int)bufferLayout, out hspCube);

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error creating cube");
            }

            return new ContinuousCube(hspCube);
        }

        /// <summary>
        /// Loads a cube from an ENVI file.
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CVSP_RC LoadEnviFile(const char* szHeaderFileNameUTF8In, const char* szBinaryFileNameUTF8In, long* hspCubeOut)</c>
        /// 
        /// The following native function is called: <c>CVSP_RC LoadEnviFileW(const OIBWCHAR* szHeaderFileNameIn, const OIBWCHAR* szBinaryFileNameIn, long* hspCubeOut)</c>
        /// </remarks>
        public static ContinuousCube FromFile(string enviHeader, string enviBinary)
        {
            if (enviHeader == null)
                throw new ArgumentNullException(nameof(enviHeader));
            if (enviBinary == null)
                throw new ArgumentNullException(nameof(enviBinary));

            // Initialized because the compiler cannot see that the lambdas assign it before it is
            // read.
            IntPtr handle = IntPtr.Zero;
            // Both the wide-character and the UTF-8 entry points are passed, and StringUtilities
            // decides which one runs. Either way the same handle variable receives the result.
            int result = StringUtilities.UnmanagedStringCall(() => CVSpectralLib.LoadEnviFileW(enviHeader, enviBinary, out handle), () => CVSpectralLib.LoadEnviFile(enviHeader, enviBinary, out handle));

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error loading cube");
            }

            return new ContinuousCube(handle);
        }

        /// <summary>
        /// Creates a cube from multiple images.
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CVSP_RC CreateStackedCube(void** ahspImageIn, void* pImageCountIn, int enCubeBufferLayoutIn, long* hspCubeOut)</c>
        /// </remarks>
        public static StackedCube FromImages(IEnumerable<Image> images, CubeEncoding bufferLayout)
        {
            // The images sequence is enumerated twice, once for the handles and once for the
            // count. It has to yield the same elements in the same order both times. A null
            // sequence throws ArgumentNullException from LINQ before any native call.
            IntPtr handle;
            int result = CVSpectralLib.CreateStackedCube(images.Select(i => i.Handle).ToArray(),
                                                         new IntPtr(images.Count()),
                                                         (int)bufferLayout,
                                                         out handle);

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error creating cube from images");
            }

            return new StackedCube(handle);
        }

        /// <summary>
        /// Creates a cube instance from a handle.
        /// </summary>
        /// <remarks>
        /// The type of the resulting cube instance depends on the kind of the native cube.
        /// </remarks>
        public static Cube FromHandle(IntPtr handle)
        {
            // The wrapper type follows the native kind, not the caller's expectation. The returned
            // instance takes over the handle and releases it on Dispose. Kinds not listed here are
            // rejected.
            switch (GetCubeKind(handle))
            {
                case CubeType.ContinuousCube:
                    return new ContinuousCube(handle);
                case CubeType.StackedCube:
                    return new StackedCube(handle);
                case CubeType.LinearNonOwningCube:
                    return new LinearNonOwningCube(handle);
                case CubeType.MappedCube:
                    return new MappedCube(handle);
                default:
                    throw new ArgumentException("handle", "handle is not a valid cube handle");
            }                       
        }

        /// <summary>
        /// Creates a new instance in its initial state.
        /// </summary>
        protected Cube(IntPtr handle)
            : this(handle, UseMemoryPressure.Yes)
        {
        }

        /// <summary>
        /// Initializes a new instance with a custom memory pressure setting.
        /// </summary>
        protected Cube(IntPtr handle, UseMemoryPressure useMemoryPressure)
        {
            // A zero handle is rejected before anything is wrapped, so Handle is never zero on a
            // constructed cube.
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException(nameof(handle), $"{nameof(handle)} can't be {IntPtr.Zero}");
            }

            // The handle is wrapped first because GuessMemoryPressure reads MetaData and DataType,
            // and both go through Handle.
            _handle = new SafeCvbObjectHandle(handle);
            if (useMemoryPressure == UseMemoryPressure.Yes)
            {
                // Memory pressure is only estimated and added on this path. Dispose(bool) removes
                // exactly the recorded amount, so the two stay balanced.
                MemoryPressure = GuessMemoryPressure();
                GC.AddMemoryPressure(MemoryPressure);
            }
        }
        #endregion

        #region Common instance members
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// The native handle.
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle.NativeHandle; }
        }

        /// <summary>
        /// Indicates whether the instance is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _handle.IsInvalid; }
        }

        /// <summary>
        /// Will be raised when this instance is disposing.
        /// </summary>
        /// <remarks>
        /// This event can be used to track lifetime of cube instances.
        /// </remarks>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Remove manually guessed memory pressure
            if (MemoryPressure > 0)
            {
                // This runs on both the Dispose and the finalizer path, because the pressure was
                // added in the constructor either way.
                GC.RemoveMemoryPressure(MemoryPressure);
            }

            if (disposing)
            {
                _handle.Dispose();
            }
        }

        /// <summary>
        /// Destroys the instance.
        /// </summary>
        ~Cube()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            // ReSharper disable EmptyGeneralCatchClause
            try
            {
                // The event is raised before the handle is released, so handlers still see a valid
                // Handle. Handler exceptions are swallowed so disposal always completes.
                ObjectDisposing?.Invoke(this);
            }
            catch
            {
            }
            // ReSharper restore EmptyGeneralCatchClause

            Dispose(true);
            // This keeps the finalizer from calling Dispose(false) later, which would remove the
            // memory pressure a second time.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Memory pressure
        internal long MemoryPressure { get; }

        /// <remarks>
        /// Small cubes do not care a lot. Theoretically it's enough to decide whether or not we consider this
        /// thing owning or non-owning. However we're cranking all this out together with a collection of
        /// images which can reference this cube (as well as MetaData). So we calculate our best bet to relate
        /// the memory taken for this cube to the actual memory *we* have control over.
        /// </remarks>
        private long GuessMemoryPressure()
        {
            // The first factor is widened to a 64-bit type, so the whole product is computed in 64
            // bits. Example: 100 bands × 512 lines × 640 samples × 2 bytes = 65,536,000.
            return ((long?)MetaData.Bands * MetaData.Lines * MetaData.Samples *
                DataType.BytesPerPixel).Value;
        }
        #endregion

        /// <summary>
        /// The kind is queried from the native side on every access and is not cached.
        /// </summary>
        internal CubeType Kind => GetCubeKind(Handle);

        /// <summary>
        /// The <see cref="Evtetix.Cvb.DataType"/> of the cube.
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CVSP_RC CubeGetDatatype(const long hspCubeIn, int* penDataTypeOut)</c>
        /// </remarks>
        public DataType DataType
        {
            get
            {
                // The data type is queried from the native side on every access.
                int result = CVSpectralLib.CubeGetDatatype(Handle, out int descriptor);
                if (result < 0)
                {
                    throw CvbException.FromCvbResult(result, "Error getting data type");
                }

                return DataType.FromUnmanagedDescriptor(descriptor);
            }
        }

        /// <summary>
        /// The buffer view.
        /// </summary>
        /// <remarks>
        /// The buffer view is an internal <see cref="Image"/> associated with the cube. It can be used to
        /// establish a relation between cube and image data. This is done by querying the <see
        /// cref="Image.Planes"/>.
        /// </remarks>
        /// <remarks>
        /// The following native function is called: <c>CVSP_RC CubeGetBufferView(const long hspCubeIn, long* hspImageOut)</c>
        /// </remarks>
        public Image BufferView
        {
            get
            {
                // Each access returns a new Image wrapper for the cube's internal buffer view.
                IntPtr imageHandle;
                int result = CVSpectralLib.CubeGetBufferView(Handle, out imageHandle);
                if (result < 0)
                {
                    throw CvbException.FromCvbResult(result, "Error getting buffer view");
                }

                return Image.FromHandle(imageHandle);
            }
        }

        /// <summary>
        /// Creates an image from cube.
        /// </summary>
        /// <remarks>
        /// Creates a new image with duplicated buffer. Special attention must be paid to planes that are
        /// actually a crop rectangle of the cube.
        /// </remarks>
        /// <remarks>
        /// The following native function is called: <c>CVSP_RC CubeGetSlice(const long hspCubeIn, const long lPlaneIndexIn, const bool boTargetMappedIn, long* hspImageOut)</c>
        /// </remarks>
        public Image Slice(int planeIndex, bool targetMapped)
        {
            // Valid plane indices form the half-open range [0, numPlanes), counted from the buffer
            // view. Example: with 4 planes, indices 0 to 3 are accepted.
            int numPlanes = BufferView.Planes.Count();
            if ((planeIndex < 0) || (planeIndex >= numPlanes))
            {
                throw new ArgumentOutOfRangeException("PlaneIndex out of range [0," + numPlanes + "[");
            }

            IntPtr imageHandle;
            int result = CVSpectralLib.CubeGetSlice(Handle, planeIndex, targetMapped, out imageHandle);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting slice of cube");
            }

            return Image.FromHandle(imageHandle);
        }

        /// <summary>
        /// The <see cref="Evtetix.Cvb.Spectral.MetaData"/> used for wavelength information.
        /// </summary>
        /// <remarks>
        /// This object contains the wavelength information for the phyiscal bands. Additional user data
        /// might be included as well.
        /// </remarks>
        /// <remarks>
        /// The following native functions are called: <c>CubeGetMetaData</c>, <c>CubeSetMetaData</c>
        /// </remarks>
        public MetaData MetaData
        {
            get
            {
                // Each get returns a new MetaData wrapper around the handle returned by the native
                // call.
                IntPtr metaDataHandle;
                int result = CVSpectralLib.CubeGetMetaData(Handle, out metaDataHandle);

                if (result < 0)
                {
                    throw CvbException.FromCvbResult(result, "Error getting metadata");
                }

                return new MetaData(metaDataHandle);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                int result = CVSpectralLib.CubeSetMetaData(Handle, value.Handle);
                if (result < 0)
                {
                    throw CvbException.FromCvbResult(result, "Error setting metadata");
                }
            }
        }

        /// <summary>
        /// Creates a portion of the cube.
        /// </summary>
        /// <remarks>
        /// Creates a new cube with respect to the <paramref name="spectralCuboid">cuboid</paramref>.
        /// If the cube is a <see cref="ContinuousCube"/> the new cube is also a <see cref="ContinuousCube"/>.
        /// If <paramref name="spectralCuboid"/> is a cuboid describing equivalent range to the original cube
        /// :meth:`Crop` returns with a cube that (in some way) references the original data.
        /// </remarks>
        /// <remarks>
        /// The following native function is called: <c>CubeCrop</c>
        /// </remarks>
        public Cube Crop(Cuboid spectralCuboid)
        {
            // A stacked cube is never cropped by reference. Other kinds let the native side
            // reference the original data when the cuboid covers it fully.
            bool allowReference = Kind != CubeType.StackedCube;

            IntPtr croppedHandle;
            int result = CVSpectralLib.CreateCroppedCube(Handle, ref spectralCuboid, allowReference, out croppedHandle);

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error cropping cube");
            }

            // The result type is decided by the kind of the new native cube.
            return FromHandle(croppedHandle);
        }

        /// <summary>
        /// Creates a new cube with a different layout.
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CubeConvert</c>
        /// </remarks>
        public Cube Convert(CubeEncoding targetEncoding)
        {
            IntPtr convertedHandle;
            // The returned wrapper type follows the native kind of the converted cube.
            int result = CVSpectralLib.CreateConvertedCube(Handle, (int)targetEncoding, out convertedHandle);

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error converting cube");
            }

            return FromHandle(convertedHandle);
        }

        /// <summary>
        /// Stores a cube as an ENVI file.
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CVSP_RC WriteEnviFile(const long hspCubeIn, const char* szHeaderFileNameUTF8In, const char* szBinaryFileNameUTF8In)</c>
        /// </remarks>
        public void Save(string enviHeader, string enviBinary)
        {
            if (enviHeader == null)
                throw new ArgumentNullException(nameof(enviHeader));
            if (enviBinary == null)
                throw new ArgumentNullException(nameof(enviBinary));
            int result = StringUtilities.UnmanagedStringCall(() => CVSpectralLib.WriteEnviFileW(Handle, enviHeader, enviBinary), () => CVSpectralLib.WriteEnviFile(Handle, enviHeader, enviBinary));

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error writing cube");
            }
        }
        #region Access data

        /// <summary>
        /// Retrieves the spectral density of a given cube sample.
        /// </summary>
        /// <remarks>
        /// Call this method with one of the supported types :class:`int` for :data:`Int` and
        /// :class:`float` for :data:`Double`. Calling the method with a different type will raise
        /// <see cref="ArgumentException"/>.
        /// </remarks>
        /// <remarks>
        /// The following native function is called: <c>CubeGetSpectrumAsInteger</c>
        /// 
        /// The following native function is called: <c>CubeGetSpectrumAsDouble</c>
        /// </remarks>
        public T[] GetSpectralDensity<T>(int sampleIndex, int lineIndex)
            where T : struct
        {
            // Only int and double are accepted. Any other T throws ArgumentException.
            var type = typeof(T);
            if (type == typeof(int))
            {
                // The cast goes through object because int[] cannot be converted to T[] directly.
                return (T[])(object)GetSpectralDensityInt(sampleIndex, lineIndex);
            }

            if (type == typeof(double))
            {
                return (T[])(object)GetSpectralDensityDouble(sampleIndex, lineIndex);
            }

            throw new ArgumentException("T", "T must be either int or double");
        }

        private int[] GetSpectralDensityInt(int sampleIndex, int lineIndex)
        {
            var size = IntPtr.Zero;
                
            // easy call with NULLPTR to get required buffer in elements in one execution
            int result = CVSpectralLib.CubeGetSpectrumAsInteger(Handle, sampleIndex, lineIndex, IntPtr.Zero, out size);
            
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting spectral density");
            }

            // The buffer is sized from the element count reported by the first call.
            var buffer = new int[size.ToInt64()];
            unsafe
            {
                // The array is pinned only for the duration of the native copy into it.
                fixed (int* ptr = &buffer[0])
                {
                    // this call is fast and doesn't do anything other than copying the single sample
                    // data, no calibration etc., but we do not have a specifically optimize version
                    // of this function we could use
                    result = CVSpectralLib.CubeGetSpectrumAsInteger(
                         Handle, sampleIndex, lineIndex, (IntPtr)ptr, out size);
                }
            }

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting spectral density");
            }

            return buffer;
        }

        private double[] GetSpectralDensityDouble(int sampleIndex, int lineIndex)
        {
            var size = IntPtr.Zero;

            // easy double call with NULLPTR to get required buffer size in one execution
            int result = CVSpectralLib.CubeGetSpectrumAsDouble(Handle, sampleIndex, lineIndex, null, ref size);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting spectral density");
            }

            // size still holds the element count from the first call, and it is passed back with
            // the buffer.
            var buffer = new double[size.ToInt64()];

            // this 2nd call is fast and doesn't do anything other than copying the single sample
            // data, no calibration etc., but we do not have a specifically optimize version
            // of this function we could use
            result = CVSpectralLib.CubeGetSpectrumAsDouble(Handle, sampleIndex, lineIndex, buffer, ref size);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting spectral density");
            }

            return buffer;
        }

        /// <summary>
        /// Try to retrieve cube linear access data.
        /// </summary>
        /// <remarks>
        /// The overriding methods should be "fast" enough to be used in error free situations without
        /// slowing down tight loops. Try not to pass in 0/null just to check if you'd get anything. Always
        /// check you return value before using the "out" value. In situations where exceptions should be
        /// raised you'll get one for sure.
        /// </remarks>
        public bool TryGetLinearAccess(out LinearAccessData linearAccess)
        {
            // Any exception from GetLinearAccess turns into false, and the out value is then
            // default.
            try
            {
                linearAccess = GetLinearAccess();
                return true;
            }
            catch
            {
                linearAccess = default;
                return false;
            }
        }

        /// <summary>
        /// Retrieve the linear access data of a cube.
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CubeGetLinearAccess</c>
        /// </remarks>
        public LinearAccessData GetLinearAccess()
        {
            int result = CVSpectralLib.CubeGetLinearAccess(Handle, out IntPtr basePtr, out IntPtr sampleIncrement,
                                                           out IntPtr lineIncrement, out IntPtr bandIncrement);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting linear access data");
            }
            return new LinearAccessData(basePtr, sampleIncrement, lineIncrement, bandIncrement);
        }
        #endregion

        /// <summary>
        /// Clones the cube (performs a deep copy).
        /// </summary>
        /// <remarks>
        /// The following native function is called: <c>CubeDuplicate</c>
        /// </remarks>
        public ContinuousCube Clone()
        {
            IntPtr duplicatedHandle;
            // The copy is always a ContinuousCube, whatever kind the source cube is.
            int result = CVSpectralLib.CreateDuplicatedContinuousCube(Handle, out duplicatedHandle);

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error cloning cube");
            }

            return new ContinuousCube(duplicatedHandle);
        }

        /// <summary>
        /// The explicit interface implementation returns the same deep copy as the public Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        internal static CubeType GetCubeKind(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException(nameof(handle), $"{nameof(handle)} can't be {IntPtr.Zero}");
            }

            // The raw native value is cast without a range check. FromHandle rejects values it
            // does not list.
            int result = CVSpectralLib.CubeGetType(handle, out int kind);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting cube type");
            }

            return (CubeType)kind;
        }
    }
}
