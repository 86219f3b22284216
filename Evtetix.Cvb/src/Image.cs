using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Represents the sensory information and the geometric compound of an image.
    /// </summary>
    [DebuggerDisplay("[{Width}x{Height} - {Planes.Count} Plane(s)]")]
    public class Image : INativeHandle, IDisposable, ICloneable
    {
        /// <summary>
        /// This class is a PixelContentChange block.
        /// </summary>
        private class PixelContentChangeBlock : IDisposable
        {
            /// <summary>
            /// The parent image object.
            /// </summary>
            private readonly Image parent_;

            /// <summary>
            /// Initializes a new instance of the <see cref="PixelContentChangeBlock"/> class.
            /// </summary>
            /// <param name="parent">The parent.</param>
            public PixelContentChangeBlock(Image parent)
            {
                // The block counts as open from construction on, so every instance must be
                // disposed exactly once to close the matching level on the parent.
                parent_ = parent;

                parent.BeginPixelContentChange();
            }

            /// <summary>
            /// Finalizes an instance of the <see cref="PixelContentChangeBlock"/> class.
            /// </summary>
            ~PixelContentChangeBlock()
            {
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing,
            /// or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // This ends the level opened in the constructor. The parent raises
                // PixelContentChanged only when its outermost level closes.
                parent_.EndPixelContentChange();

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Result code for insufficient memory.
        /// </summary>
        private const int InsufficientMemoryResult = -2147483643;

        /// <summary>
        /// Result code for an empty image list.
        /// </summary>
        private const int AreaNullResult = -2147483626;

        /// <summary>
        /// Result code for mismatching image sizes.
        /// </summary>
        private const int ImageSizeMismatchResult = -2147483622;

        /// <summary>
        /// Result code for an invalid data type.
        /// </summary>
        private const int InvalidDataTypeResult = -2147483620;

        /// <summary>
        /// Data type descriptor flag for signed integral pixels.
        /// </summary>
        private const int SignedTypeFlag = 256;

        /// <summary>
        /// Data type descriptor flag for floating point pixels.
        /// </summary>
        private const int FloatTypeFlag = 512;

        /// <summary>
        /// The update block lock anchor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object updateBlockLockAnchor_ = new object();
        /// <summary>
        /// The update block count.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int updateBlockCount_;
        /// <summary>
        /// The update rectangle.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Rect updateRect_ = new Rect(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);

        /// <summary>
        /// The file name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string fileName_ = string.Empty;

        /// <summary>
        /// The memory pressure
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long memoryPressure_;

        /// <summary>
        /// The native handle.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SafeCvbObjectHandle handle_;

        /// <summary>
        /// The image planes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ImagePlaneCollection planes_;

        /// <summary>
        /// The image data lock
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly ReaderWriterLockSlim imageDataLock_;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="width">The image width in pixel.</param>
        /// <param name="height">The image height in pixel.</param>
        public Image(int width, int height)
            : this(width, height, 1)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="size">The image size.</param>
        public Image(Size2D size)
            : this(size.Width, size.Height)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="width">The image width in pixel.</param>
        /// <param name="height">The image height in pixel.</param>
        /// <param name="numPlanes">The number of image planes.</param>
        public Image(int width, int height, int numPlanes)
            : this(width, height, numPlanes, PixelDataType.UInt, 8)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="size">The image size.</param>
        /// <param name="numPlanes">The number of image planes.</param>
        public Image(Size2D size, int numPlanes)
            : this(size.Width, size.Height, numPlanes)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="width">The image width in pixel.</param>
        /// <param name="height">The image height in pixel.</param>
        /// <param name="numPlanes">The number of image planes.</param>
        /// <param name="dataType">Type of the data of the image planes.</param>
        /// <param name="bitDepth">The bit depth of the image planes.</param>
        public Image(int width, int height, int numPlanes, PixelDataType dataType, int bitDepth)
            : this(CreateHandle(width, height, numPlanes, dataType, bitDepth))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="size">The image size.</param>
        /// <param name="numPlanes">The number of image planes.</param>
        /// <param name="dataType">Type of the data of the image planes.</param>
        /// <param name="bitDepth">The bit depth of the image planes.</param>
        public Image(Size2D size, int numPlanes, PixelDataType dataType, int bitDepth)
            : this(size.Width, size.Height, numPlanes, dataType, bitDepth)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="width">The image width in pixel.</param>
        /// <param name="height">The image height in pixel.</param>
        /// <param name="numPlanes">The number of image planes.</param>
        /// <param name="dataType">Type of the data of te pixel planes.</param>
        public Image(int width, int height, int numPlanes, DataType dataType)
            : this(CreateHandle(width, height, numPlanes, dataType))
        {  }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="size">The image size.</param>
        /// <param name="numPlanes">The number of image planes.</param>
        /// <param name="dataType">Type of the data of te pixel planes.</param>
        public Image(Size2D size, int numPlanes, DataType dataType)
            : this(size.Width, size.Height, numPlanes, dataType)
        {  }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="handle">The handle of the unmanaged image instance, whose reference the image takes over.</param>
        protected Image(IntPtr handle)
            : this(handle, ShareObject.Yes, UseMemoryPressure.Yes)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="handle">The handle of the unmanaged image instance.</param>
        /// <param name="doShare">Specifies whether to share the object.</param>
        protected Image(IntPtr handle, ShareObject doShare, UseMemoryPressure useMemoryPressure)
        {
            // With ShareObject.No an extra native reference is taken here, through the same call
            // IncreaseRefCount uses, so the caller keeps its own reference. With Yes the wrapper
            // adopts the caller's reference as is.
            if (doShare == ShareObject.No)
                ImgLib.ShareObject(handle);

            // Keep this order. IsDisposed reads handle_, and Width, Height and Planes check
            // IsDisposed, so handle_ and planes_ must exist before the memory-pressure estimate
            // below runs.
            handle_ = new SafeCvbObjectHandle(handle);
            planes_ = new ImagePlaneCollection(this);
            imageDataLock_ = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

            // Only the estimated amount is added and stored, so DisposeHandle can remove exactly
            // what was added.
            if (useMemoryPressure == UseMemoryPressure.Yes)
            {
                memoryPressure_ = GuessMemoryPressure();
                GC.AddMemoryPressure(memoryPressure_);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="handle">The handle of the unmanaged image instance.</param>
        /// <param name="doShare">Specifies whether to share the object.</param>
        /// <param name="memoryPressure">The memory pressure of this object.</param>
        protected Image(IntPtr handle, ShareObject doShare, long memoryPressure)
        {
            // Zero or negative means no pressure is registered. DisposeHandle removes only
            // positive amounts, so additions and removals stay paired.
            if (memoryPressure > 0)
            {
                memoryPressure_ = memoryPressure;
                GC.AddMemoryPressure(memoryPressure);
            }

            if (doShare == ShareObject.No)
                ImgLib.ShareObject(handle);

            handle_ = new SafeCvbObjectHandle(handle);
            planes_ = new ImagePlaneCollection(this);
        }

        private static IntPtr CreateHandle(int width, int height, int numPlanes, PixelDataType dataType, int bitDepth)
        {
            // The type and bit depth are validated and folded into one descriptor before any
            // native image is created.
            return CreateHandle(width, height, numPlanes, CreateDataType(dataType, bitDepth));
        }

        private static IntPtr CreateHandle(int width, int height, int numPlanes, DataType dataType)
        {
            IntPtr nativeImageInstance;

            // Any failure of the native create is reported with the insufficient-memory result
            // code, whatever the native reason.
            if (!ImgLib.CreateGenericImageDT(numPlanes, width, height, dataType.NativeDescriptor, out nativeImageInstance))
                throw CvbException.FromCvbResult(InsufficientMemoryResult);

            return nativeImageInstance;
        }

        internal void ChangeHandle(IntPtr newHandle, UseMemoryPressure useMemoryPressure)
        {
            // Both old values are captured first, because the fields are overwritten before the
            // old handle is released.
            var oldHandle = handle_;
            var oldMemoryPressure = memoryPressure_;

            // The new handle is adopted without taking an extra native reference.
            handle_ = new SafeCvbObjectHandle(newHandle);

            // The estimate reads the size of the new handle, so it has to come after the swap.
            if (useMemoryPressure == UseMemoryPressure.Yes)
            {
                memoryPressure_ = GuessMemoryPressure();
                GC.AddMemoryPressure(memoryPressure_);
            }

            // Subscribers see the new handle, and the reported rectangle is the new bounds. Their
            // exceptions are swallowed, and the finally releases the old handle and its pressure
            // either way.
            try
            {
                OnPixelContentChanged();
            }
            catch { }
            finally
            {
                DisposeHandle(oldHandle, oldMemoryPressure);
            }

            // The delegate is copied to a local so that an unsubscribe on another thread cannot
            // null it between the check and the call.
            var eventHandler = HandleChanged;
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// This adds one native reference. Each call must be matched by DecreaseRefCount.
        /// </summary>
        internal void IncreaseRefCount()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            ImgLib.ShareObject(Handle);
        }

        /// <summary>
        /// The extra pressure joins memoryPressure_, so it is removed together with the rest when
        /// the handle is disposed.
        /// </summary>
        internal void IncreaseRefCount(long memoryPressureToAdd)
        {
            IncreaseRefCount();

            if (memoryPressureToAdd > 0)
            {
                memoryPressure_ += memoryPressureToAdd;
                GC.AddMemoryPressure(memoryPressureToAdd);
            }
        }

        internal void DecreaseRefCount()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            // A local copy is passed by ref so that whatever the call writes back never reaches
            // handle_.
            var handle = Handle;
            ImgLib.ReleaseObject(ref handle);
        }

        /// <summary>
        /// Creates an Image object from the specified native instance pointer.
        /// </summary>
        /// <param name="nativeHandle">The native handle.</param>
        /// <returns>The created <see cref="Image"/> object or null if the handle value is <see cref="IntPtr.Zero"/>.</returns>
        public static Image FromHandle(IntPtr nativeHandle)
        {
            // With ShareObject.No the new wrapper takes its own native reference, and the caller
            // still has to release its own.
            return FromHandle(nativeHandle, ShareObject.No);
        }

        /// <summary>
        /// Creates an Image object from the specified native instance pointer.
        /// </summary>
        /// <param name="nativeHandle">The native handle.</param>
        /// <param name="doShare">Specifies whether to share the object.</param>
        /// <returns>The created <see cref="Image"/> object or null if the handle value is <see cref="IntPtr.Zero"/>.</returns>
        public static Image FromHandle(IntPtr nativeHandle, ShareObject doShare)
        {
            // Memory pressure is estimated as width × height × bytes per pixel, summed over all
            // planes.
            return FromHandle(nativeHandle, doShare, UseMemoryPressure.Yes);
        }

        /// <summary>
        /// Creates an Image object from the specified native instance pointer.
        /// </summary>
        /// <param name="nativeHandle">The native handle.</param>
        /// <param name="doShare">Specifies whether to share the object.</param>
        /// <param name="useMemoryPressure">Determines whether to use memory pressure or not.</param>
        /// <returns>The created <see cref="Image"/> object or null if the handle value is <see cref="IntPtr.Zero"/>.</returns>
        public static Image FromHandle(IntPtr nativeHandle, ShareObject doShare, UseMemoryPressure useMemoryPressure)
        {
            // A zero handle yields null instead of an exception, so callers must check the result.
            return nativeHandle == IntPtr.Zero ? null : new Image(nativeHandle, doShare, useMemoryPressure);
        }

        /// <summary>
        /// Creates an Image object from the specified native instance pointer.
        /// </summary>
        /// <param name="nativeHandle">The native handle.</param>
        /// <param name="doShare">Specifies whether to share the object.</param>
        /// <param name="memoryPressure">The memory pressure.</param>
        /// <returns>The created <see cref="Image"/> object or null if the handle value is <see cref="IntPtr.Zero"/>.</returns>
        public static Image FromHandle(IntPtr nativeHandle, ShareObject doShare, long memoryPressure)
        {
            return nativeHandle == IntPtr.Zero ? null : new Image(nativeHandle, doShare, memoryPressure);
        }

        /// <summary>
        /// Creates an <see cref="Image"/> object from the specified binary serialized data.
        /// </summary>
        /// <param name="arr">The serialized image data.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static Image FromObjectBuffer(byte[] arr)
        {
            if (arr == null)
                throw new ArgumentNullException("arr");

            unsafe
            {
                // The array is pinned so the garbage collector cannot move it while native code
                // reads from the pointer.
                fixed (byte* ptr = arr)
                {
                    var nativeHandle = IntPtr.Zero;
                    ImgLib.MemoryToImage(new IntPtr(ptr), new IntPtr(arr.Length), out nativeHandle);

                    // The outcome is judged by the returned handle alone. A zero handle means the
                    // data could not be deserialized.
                    if (nativeHandle != IntPtr.Zero)
                        return FromHandle(nativeHandle, ShareObject.Yes);

                    throw new InvalidOperationException(Messages.DeserializationFailed);
                }
            }
        }

        /// <summary>
        /// Creates an <see cref="FileImage"/> object from the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The created <see cref="FileImage"/>.</returns>
        public static FileImage FromFile(string fileName)
        {
            return new FileImage(fileName);
        }

        /// <summary>
        /// Creates an image as an aggregation of the specified planes.
        /// </summary>
        /// <param name="mapping">The mapping option.</param>
        /// <param name="planes">The planes that constitute the new image.</param>
        /// <returns>The instance of the created aggregated image object.</returns>
        public static Image FromPlanes(MappingOption mapping, params ImagePlane[] planes)
        {
            // A null planes array fails here in the query, before FromImages can check its
            // argument. Each plane is mapped into a temporary image that the finally below
            // disposes.
            var mappedPlanes = (from p in planes select p.Map()).ToArray();

            try
            {
                var temp = FromImages(mapping, mappedPlanes);

                // A linked result is rewrapped so that it carries the caller's planes instead of
                // the temporary mapped ones.
                if (temp is MappedImage)
                {
                    try
                    {
                        return new MappedImage(temp.Handle, ShareObject.No, planes);
                    }
                    finally
                    {
                        temp.Dispose();
                    }
                }

                return temp;
            }
            finally
            {
                foreach (var p in mappedPlanes)
                    p.Dispose();
            }
        }

        /// <summary>
        /// Creates an image as an aggregation of the specified other images.
        /// </summary>
        /// <param name="mapping">The mapping option.</param>
        /// <param name="images">The images which constitute the new image.</param>
        /// <returns>The instance of the created aggregated image object.</returns>
        /// <exception cref="System.ArgumentNullException">images</exception>
        /// <exception cref="CvbException"></exception>
        public static Image FromImages(MappingOption mapping, params Image[] images)
        {
            if (images == null)
                throw new ArgumentNullException("images");

            // An empty list is reported with the empty-list result code, not with an argument
            // exception.
            if (images.Length == 0)
                throw CvbException.FromCvbResult(AreaNullResult);

            var imageInstances = new IntPtr[images.Length];
            var planes = new List<ImagePlane>(images.Length);

            for (var i = 0; i < images.Length; i++)
            {
                if (images[i] == null)
                    throw new ArgumentNullException(string.Format("images[{0}]", i));

                if (images[i].IsDisposed)
                    throw new ObjectDisposedException(images[i].GetType().Name);

                // Every image must match the size of the first. Index 0 compares with itself and
                // always passes.
                if (images[i].Size != images[0].Size)
                    throw CvbException.FromCvbResult(ImageSizeMismatchResult);

                imageInstances[i] = images[i].Handle;
                // Planes are gathered in argument order, so a linked result lists them in the same
                // order as its native planes.
                planes.AddRange(images[i].Planes);
            }

            var nativeHandle = IntPtr.Zero;

            // The flag is true only for LinkPixels, which links to the source pixels instead of
            // copying them.
            ImgLib.CreateConcatenatedImage(imageInstances, new IntPtr(imageInstances.Length),
                                            mapping == MappingOption.LinkPixels, out nativeHandle);

            if (nativeHandle == IntPtr.Zero)
                SystemInfo.ThrowLastError(true);

            // Only CopyPixels and LinkPixels are accepted.
            switch (mapping)
            {
                case MappingOption.CopyPixels:
                    return FromHandle(nativeHandle, ShareObject.Yes);
                case MappingOption.LinkPixels:
                    return new MappedImage(nativeHandle, ShareObject.Yes, planes.ToArray());
                default:
                    throw new ArgumentOutOfRangeException("mapping");
            }
        }

        /// <summary>
        /// Creates an image object using the specified format.
        /// </summary>
        /// <param name="size">The image size.</param>
        /// <param name="pixelFormat">The pixel format of the image.</param>
        public static Image FromPixelFormat(Size2D size, PfncFormat pixelFormat)
        {
            return FromPixelFormat(size.Width, size.Height, pixelFormat);
        }

        /// <summary>
        /// Creates an image object using the specified format.
        /// </summary>
        /// <param name="width">The image width in pixel.</param>
        /// <param name="height">The image height in pixel.</param>
        /// <param name="pixelFormat">The pixel format of the image.</param>
        public static Image FromPixelFormat(int width, int height, PfncFormat pixelFormat)
        {
            // Width and height must both be at least 1.
            if (width < 1)
                throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "width", "> 0"));

            if (height < 1)
                throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, "height", "> 0"));

            IntPtr nativeImageInstance;

            // The outcome is judged by the returned handle. A zero handle raises the last native
            // error.
            CVPixFmtCnv.CreateImageFromPFNCValue((int)pixelFormat, width, height, out nativeImageInstance);

            if (nativeImageInstance == IntPtr.Zero)
                SystemInfo.ThrowLastError(true);

            return FromHandle(nativeImageInstance, ShareObject.Yes);
        }
        #region Properties

        /// <summary>
        /// Gets whether this object has already been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                // After Detach the handle counts as closed too, so a detached image also reports
                // itself as disposed.
                return handle_.IsClosed;
            }
        }

        /// <summary>
        /// Gets the image planes.
        /// </summary>
        public ImagePlaneCollection Planes
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                return planes_;
            }
        }

        /// <summary>
        /// Gets the image size.
        /// </summary>
        public Size2D Size
        {
            get { return new Size2D(Width, Height); }
        }

        /// <summary>
        /// Gets the image width.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Width
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                // Each read makes a native call. Size therefore queries the library twice.
                return ImgLib.ImageWidth(Handle);
            }
        }

        /// <summary>
        /// Gets the image height.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Height
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                return ImgLib.ImageHeight(Handle);
            }
        }

        /// <summary>
        /// Gets whether an overlay mask is present.
        /// </summary>
        public bool HasOverlayMask
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                return ImgLib.HasOverlay(Handle);
            }
        }

        /// <summary>
        /// Gets the image handle.
        /// </summary>
        public IntPtr Handle
        {
            // This property does not check disposal and returns the wrapped value as it is.
            get { return handle_.NativeHandle; }
        }

        /// <summary>
        /// Gets the image color model.
        /// </summary>
        public ColorModel ColorModel
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                // Any failure of the native query is reported as ColorModel.Unknown instead of an
                // exception.
                try
                {
                    return (ColorModel)ImgLib.ImageColorModel(Handle);
                }
                catch (Exception)
                {
                    return ColorModel.Unknown;
                }
            }
        }
        #endregion

        #region Object Overrides

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="System.Object"/>.</param>
        /// <returns>True if <paramref name="obj"/> and this instance are the same type and represent the same value; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Equality rests on hash codes alone, so two wrappers of the same native handle
            // compare equal.
            return GetHashCode() == obj.GetHashCode();
        }

        /// <summary>
        /// Returns a hash code for the current object.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the native handle. ChangeHandle therefore changes it, and an
            // image used as a dictionary key must not have its handle swapped.
            return IntPtrUtilities.ToHashCode(Handle);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the bounds of the image.
        /// </summary>
        /// <value>The image bounds rectangle.</value>
        public Rect Bounds
        {
            get
            { return new Rect(Point2D.Empty, Size); }
        }

        /// <summary>
        /// Gets the pixel at the specified position for all image planes.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The pixel values of each plane.</returns>
        public double[] GetPixel(Point2D position)
        {
            return GetPixel(position.X, position.Y);
        }

        /// <summary>
        /// Gets the pixel at the specified position for all image planes.
        /// </summary>
        /// <param name="x">The X position.</param>
        /// <param name="y">The Y position.</param>
        /// <returns>The pixel values of each plane.</returns>
        public double[] GetPixel(int x, int y)
        {
            // Values come back in plane order, one per plane.
            var planes = Planes;
            var values = new double[planes.Count];

            for (var i = 0; i < values.Length; i++)
                values[i] = planes[i].GetPixel(x, y);

            return values;
        }

        /// <summary>
        /// Determines whether the specified pixel is contained in the image bounds.
        /// </summary>
        /// <param name="pt">The pt.</param>
        /// <returns>True if the pixel is contained, false otherwise.</returns>
        public bool Contains(Point2D pt)
        {
            return Bounds.Contains(pt);
        }

        /// <summary>
        /// Initializes the image areas with the specified value.
        /// </summary>
        /// <param name="area">The area to initialize.</param>
        /// <param name="value">The value initialize the area with.</param>
        public void Initialize(Area2D area, double value)
        {
            foreach (var p in Planes)
                p.Initialize(area, value);
        }

        /// <summary>
        /// Initializes the image areas with the specified value.
        /// </summary>
        /// <param name="area">The area to initialize.</param>
        /// <param name="value">The value initialize the area with.</param>
        public void Initialize(Rect area, double value)
        {
            Initialize(new Area2D(area), value);
        }

        /// <summary>
        /// Initializes the image areas with the specified values.
        /// The values are applied to a image plane in order, so the first plane is initialized with the first value, the
        /// second plane with the second value, and so on.
        /// If the number of values is smaller than the number of planes, the last specified value is applied to all remaining planes; if
        /// the array contains more elements than there are planes, the excess array elements will be ignored.
        /// </summary>
        /// <param name="area">The area to initialize.</param>
        /// <param name="values">The values initialize the area with. If the number of values is smaller than the number of planes, the last specified value is applied to all remaining planes</param>
        public void Initialize(Rect area, params double[] values)
        {
            Initialize(new Area2D(area), values);
        }

        /// <summary>
        /// Initializes the image areas with the specified values.
        /// The values are applied to a image plane in order, so the first plane is initialized with the first value, the
        /// second plane with the second value, and so on.
        /// If the number of values is smaller than the number of planes, the last specified value is applied to all remaining planes; if
        /// the array contains more elements than there are planes, the excess array elements will be ignored.
        /// </summary>
        /// <param name="area">The area to initialize.</param>
        /// <param name="values">The values initialize the area with. If the number of values is smaller than the number of planes, the last specified value is applied to all remaining planes</param>
        /// <exception cref="System.ArgumentNullException">values</exception>
        public void Initialize(Area2D area, params double[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            // An empty array initializes nothing. A short array repeats its last value, so three
            // planes with values {10, 20} receive 10, 20 and 20. Surplus values are ignored.
            var count = values.Length == 0 ? 0 : Planes.Count;
            for (var i = 0; i < count; i++)
                Planes[i].Initialize(area, values[Math.Min(i, values.Length - 1)]);
        }

        /// <summary>
        /// Initializes the image with the specified value. 
        /// </summary>
        /// <param name="value">The value initialize the area with.</param>
        public void Initialize(double value)
        {
            foreach (var p in Planes)
                p.Initialize(value);
        }

        /// <summary>
        /// Initializes the image with the specified values.
        /// The values are applied to a image plane in order, so the first plane is initialized with the first value, the
        /// second plane with the second value, and so on.
        /// If the number of values is smaller than the number of planes, the last specified value is applied to all remaining planes; if
        /// the array contains more elements than there are planes, the excess array elements will be ignored.
        /// </summary>
        /// <param name="values">The values initialize the area with. If the number of values is smaller than the number of planes, the last specified value is applied to all remaining planes</param>
        /// <exception cref="System.ArgumentNullException">values</exception>
        public void Initialize(params double[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            // The same value rule applies as for the area overload: empty means no change, and the
            // last value repeats for the remaining planes.
            var count = values.Length == 0 ? 0 : Planes.Count;
            for (var i = 0; i < count; i++)
                Planes[i].Initialize(values[Math.Min(i, values.Length - 1)]);
        }


        /// <summary>
        /// Creates a duplicate of this image.
        /// </summary>
        /// <returns>
        /// A new <see cref="Image"/> that is a deep copy of the current instance.
        /// </returns>
        public virtual Image Clone()
        {
            // This defers to the virtual Copy, so derived types decide what a clone is.
            return Copy();
        }

        /// <summary>
        /// Copies this image.
        /// </summary>
        /// <returns>A new <see cref="Image"/> that is a deep copy of the current instance.</returns>
        /// <exception cref="System.InsufficientMemoryException">Not enough system memory is available for the requested operation.</exception>
        public virtual Image Copy()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            IntPtr nativeDupImageInstance;
            if (!ImgLib.CreateDuplicateImageEx(Handle, out nativeDupImageInstance))
            {
                // When the library has recorded no error, the failure is reported as running out
                // of memory.
                throw SystemInfo.GetLastError() ?? new InsufficientMemoryException();
            }

            // The duplicate gets its own native reference and its own memory-pressure estimate.
            return new Image(nativeDupImageInstance);
        }

        /// <summary>
        /// Copies a specified source image rectangle to the specified target position of a target image.
        /// </summary>
        /// <param name="targetImage">The target image.</param>
        /// <param name="sourceRect">The source rectangle.</param>
        /// <param name="targetPosition">The target position.</param>
        public void CopyTo(Image targetImage, Rect sourceRect, Point2D targetPosition)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            // Only this image is checked for disposal. A null targetImage fails when its Handle is
            // read.
            if (!ImgLib.CopyImageRectPlanes(Handle, targetImage.Handle, sourceRect.Left,
                                            sourceRect.Top, sourceRect.Right, sourceRect.Bottom,
                                            targetPosition.X, targetPosition.Y))
            {
                SystemInfo.ThrowLastError(true);
            }
        }

        /// <summary>
        /// Copies this image to the targetImage.
        /// </summary>
        /// <param name="targetImage"></param>
        public void CopyTo(Image targetImage)
        {
            // The whole image is copied to the origin of the target.
            CopyTo(targetImage, Bounds, Point2D.Empty);
        }

        /// <summary>
        /// Creates a new mapped image using the specified source rectangle. The target image size is same as the source
        /// rectangle size.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns>The mapped image.</returns>
        public MappedImage Map(Rect rect)
        {
            // Using the rectangle's own size maps it at a scale of 1:1.
            return Map(rect, rect.Size);
        }

        /// <summary>
        /// Creates a new mapped image using the specified source rectangle and target size. The mapped image shows
        /// the specified image part scaled to the specified target size.
        /// </summary>
        /// <param name="sourceRect">The source rectangle.</param>
        /// <param name="targetSize">The target size.</param>
        /// <returns>The mapped image.</returns>
        /// <exception cref="System.ObjectDisposedException"></exception>
        public MappedImage Map(Rect sourceRect, Size2D targetSize)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            IntPtr nativeMappedImageInstance;

            if (!ImgLib.CreateImageMap(Handle, sourceRect.Left, sourceRect.Top,
                                       sourceRect.Right, sourceRect.Bottom,
                                       targetSize.Width, targetSize.Height,
                                       out nativeMappedImageInstance))
            {
                SystemInfo.ThrowLastError(true);
            }

            // The mapped image keeps this image's planes as its source planes.
            return new MappedImage(nativeMappedImageInstance, ShareObject.Yes, Planes.ToArray());
        }

        /// <summary>
        /// Maps to the specified target size.
        /// </summary>
        /// <param name="targetSize">Size of the target.</param>
        /// <returns>The mapped image.</returns>
        public MappedImage Map(Size2D targetSize)
        {
            return Map(Bounds, targetSize);
        }

        /// <summary>
        /// Map the image using the given rotation map.
        /// </summary>
        /// <param name="rotation">The rotation map.</param>
        /// <returns>
        /// The mapped image.
        /// </returns>
        public MappedImage Map(RotationMap rotation)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            IntPtr nativeMappedImageInstance;

            if (!ImgLib.CreateRotatedImageMap(Handle, (int)rotation, out nativeMappedImageInstance))
            {
                SystemInfo.ThrowLastError(true);
            }

            return new MappedImage(nativeMappedImageInstance, ShareObject.Yes, Planes.ToArray());
        }

        /// <summary>
        /// Creates a new sub image.
        /// </summary>
        /// <param name="sourceRect">The source rectangle.</param>
        /// <returns>The created image instance.</returns>
        /// <exception cref="CvbException"/>
        public Image SubImage(Rect sourceRect)
        {
            // All planes must share one data type, because the result is created with the type of
            // plane 0 for every plane.
            if (!Planes.DataTypesIdentical)
                throw CvbException.FromCvbResult(InvalidDataTypeResult, Messages.DataTypePlaneMismatch);

            Image result = null;

            try
            {
                // The result takes the size of the rectangle, which may reach beyond this image.
                // Parts outside are prefilled with the type's undefined value.
                result = new Image(sourceRect.Width, sourceRect.Height, Planes.Count, Planes[0].DataType);

                // A negative Left means columns before this image. A strip at the left edge, -Left
                // wide, is prefilled.
                if (sourceRect.Left < 0)
                { result.Initialize(new Rect(0, 0, -sourceRect.Left, result.Height), Planes[0].DataType.UndefinedVal); }

                if (sourceRect.Top < 0)
                { result.Initialize(new Rect(0, 0, result.Width, -sourceRect.Top), Planes[0].DataType.UndefinedVal); }

                // A rectangle reaching past the last column gets a strip at the right edge
                // prefilled. For an image 100 wide and Right = 104, the overflow term is 104 - 100
                // + 1 = 5.
                if (sourceRect.Right >= Width)
                {
                    result.Initialize(new Rect(result.Width - (sourceRect.Right - Width + 1) - 1, 0, result.Width, result.Height),
                        Planes[0].DataType.UndefinedVal);
                }

                if (sourceRect.Bottom >= Height)
                {
                    result.Initialize(new Rect(0, result.Height - (sourceRect.Bottom - Height + 1) - 1, result.Width, result.Height),
                        Planes[0].DataType.UndefinedVal);
                }

                // The copy runs after the prefill, so it overwrites every pixel that lies inside
                // this image.
                CopyTo(result, sourceRect, Point2D.Empty);
                // The result inherits this image's coordinate system.
                result.CoordinateSystem = CoordinateSystem;

                return result;
            }
            catch
            {
                // On any failure the partially built result is disposed so that its native image
                // is not left behind. The bare throw keeps the original stack trace.
                if (result != null)
                    result.Dispose();

                throw;
            }
        }

        /// <summary>
        /// Creates a new sub image.
        /// </summary>
        /// <param name="sourceArea">The source area.</param>
        /// <returns>The created image instance.</returns>
        public Image SubImage(Area2D sourceArea)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            IntPtr nativeSubImage;
            // The outcome is judged by the returned handle. A zero handle raises the last native
            // error.
            ImgLib.CreateAreaSubImage(Handle, sourceArea, out nativeSubImage);

            if (nativeSubImage == IntPtr.Zero)
                SystemInfo.ThrowLastError(true);

            return FromHandle(nativeSubImage, ShareObject.Yes);
        }

        /// <summary>
        /// Saves the image to the specified file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public void Save(string fileName)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            // A null or empty file name raises an IOException, not an argument exception.
            if (fileName == null || fileName == string.Empty)
                throw new IOException(string.Format(Messages.InsufficientData, "saving a file"));

            var success = false;

            // Writes are serialized on DeviceFactory.LockAnchor, so they also wait for any other
            // code that holds that anchor.
            lock (DeviceFactory.LockAnchor) // avoid simultaneous calls from different places
            {
                // The helper is given both the wide-character and the narrow-string variant of the
                // write call.
                success = StringUtilities.UnmanagedStringCall(
                    () => ImgLib.WriteImageFileW(Handle, fileName),
                    () => ImgLib.WriteImageFile(Handle, fileName));
            }

            if (success == false)
                throw new IOException(string.Format(Messages.SaveFailure, GetType().Name, fileName));
        }

        /// <summary>
        /// Saves the image to the specified file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="quality">The compression quality.</param>
        public void Save(string fileName, double quality)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            if (fileName == null || fileName == string.Empty)
                throw new IOException(string.Format(Messages.InsufficientData, "saving a file"));

            var success = false;

            lock (DeviceFactory.LockAnchor) // avoid simultaneous calls from different places
            {
                // The quality value is passed on without any range check.
                success = StringUtilities.UnmanagedStringCall(
                    () => ImgLib.WriteLossyImageFileW(Handle, quality, fileName),
                    () => ImgLib.WriteLossyImageFile(Handle, quality, fileName));
            }

            if (success == false)
                throw new IOException(string.Format(Messages.SaveFailure, GetType().Name, fileName));
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Occurs when the pixel content of the image changed.
        /// </summary>
        public event EventHandler<RectEventArgs> PixelContentChanged;

        /// <summary>
        /// Raises the <see cref="PixelContentChanged"/> event for this instance providing the complete image as modified rectangle.
        /// </summary>
        protected void OnPixelContentChanged()
        {
            OnPixelContentChanged(Bounds);
        }

        /// <summary>
        /// Raises the <see cref="PixelContentChanged"/> event for this instance providing the specified modified rectangle.
        /// </summary>
        /// <param name="rect">The rect.</param>
        protected virtual void OnPixelContentChanged(Rect rect)
        {
            // While a change block is open, rectangles are merged and the event is deferred to
            // EndPixelContentChange. Otherwise the event fires at once, outside the lock.
            lock (updateBlockLockAnchor_)
            {
                if (updateBlockCount_ > 0)
                {
                    updateRect_ = Rect.Union(updateRect_, rect);
                    return;
                }
            }

            var eventHandler = PixelContentChanged;
            if (eventHandler != null)
                eventHandler(this, new RectEventArgs(rect));
        }

        /// <summary>
        /// Raises the <see cref="PixelContentChanged"/> event for this instance providing the complete image as modified rectangle.
        /// </summary>
        public void RaisePixelContentChanged()
        {
            OnPixelContentChanged();
        }

        /// <summary>
        /// Raises the <see cref="PixelContentChanged"/> event for this instance providing the specified modified rectangle.
        /// </summary>
        /// <param name="rect">The rect.</param>
        public void RaisePixelContentChanged(Rect rect)
        {
            OnPixelContentChanged(rect);
        }

        /// <summary>
        /// Begins the pixel content change block.
        /// </summary>
        public void BeginPixelContentChange()
        {
            // Blocks nest. Each Begin must be matched by exactly one End.
            lock (updateBlockLockAnchor_)
                ++updateBlockCount_;
        }

        /// <summary>
        /// Ends the pixel content change block.
        /// </summary>
        public void EndPixelContentChange()
        {
            Rect updateRect;

            lock (updateBlockLockAnchor_)
            {
                // Only the End that closes the outermost block goes on to raise the event.
                if (--updateBlockCount_ != 0)
                    return;

                // The merged rectangle is taken and reset inside the lock, so a block opened right
                // afterwards starts from the empty state.
                updateRect = updateRect_;
                // The inverted extremes (left and top at the maximum, right and bottom at the
                // minimum) stand for no change yet. If nothing was reported during the block,
                // handlers receive this rectangle.
                updateRect_ = new Rect(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
            }

            var eventHandler = PixelContentChanged;
            if (eventHandler != null)
                eventHandler(this, new RectEventArgs(updateRect));
        }

        /// <summary>
        /// Starts a pixel content change block.
        /// </summary>
        public IDisposable StartPixelContentChangeBlock()
        {
            // Use this with a using statement. Disposal calls EndPixelContentChange, even when the
            // block exits through an exception.
            return new PixelContentChangeBlock(this);
        }

        /// <summary>
        /// Occurs when the handle of this image changed (after invoking	SCCB_Set or SCCB_SetEx).
        /// </summary>
        public event EventHandler HandleChanged;

        #endregion

        #region Image Coordinates

        /// <summary>
        /// Converts the specified position from image resolution to pixel resolution.
        /// </summary>
        /// <param name="p">The position.</param>
        /// <returns>The converted position.</returns>
        public Point2Dd ImageToPixelCoordinates(Point2Dd p)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            double px, py;
            ImgLib.ImageToPixel(Handle, p.X, p.Y, out px, out py);

            return new Point2Dd(px, py);
        }

        /// <summary>
        /// Converts the specified area from image resolution to pixel resolution.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The converted area.</returns>
        public Area2D ImageToPixelCoordinates(Area2D area)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            Area2D result;
            ImgLib.ImageAreaToPixel(Handle, area, out result);

            return result;
        }

        /// <summary>
        /// Converts the specified position from pixel resolution to image resolution.
        /// </summary>
        /// <param name="p">The position.</param>
        /// <returns>The converted position.</returns>
        public Point2Dd PixelToImageCoordinates(Point2Dd p)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            double x, y;
            ImgLib.PixelToImage(Handle, p.X, p.Y, out x, out y);

            return new Point2Dd(x, y);
        }

        /// <summary>
        /// Converts the specified area from pixel resolution to image resolution.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The converted area.</returns>
        public Area2D PixelToImageCoordinates(Area2D area)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            Area2D result;
            ImgLib.PixelAreaToImage(Handle, area, out result);

            return result;
        }

        /// <summary>
        /// Gets or sets the coordinate system.
        /// </summary>
        /// <value>
        /// The image coordinate system transformation geometry.
        /// </value>
        public AffineMatrix2D CoordinateSystem
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                AffineMatrix2D result;
                ImgLib.GetImageCoordinates(handle_.NativeHandle, out result);

                return result;
            }
            set
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                ImgLib.SetImageCoordinates(handle_.NativeHandle, value);
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        ~Image()
        {
            // The finalizer still releases the native handle and removes the memory pressure when
            // Dispose was never called.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="Image"/> object.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is ignored, so the finalizer and Dispose release the same things.
            DisposeHandle(handle_, memoryPressure_);
        }

        private static void DisposeHandle(SafeCvbObjectHandle handle, long memoryPressure)
        {
            if (memoryPressure > 0)
                GC.RemoveMemoryPressure(memoryPressure);

            // A closed handle is skipped. This covers repeat calls and detached handles.
            if (handle != null && handle.IsClosed == false)
                handle.Dispose();
        }

        /// <summary>
        /// Occurs when the underlying unmanaged object is about to be disposed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Releases all resources used by this <see cref="Image"/> object.
        /// </summary>
        /// <remarks>
        /// Calling this method is an error if there are other objects using the unmanaged resource.
        /// </remarks>
        public void Dispose()
        {
            // Subscribers are notified while the handle is still valid. Their exceptions are
            // swallowed so that disposal always proceeds.
            if (ObjectDisposing != null)
                try { ObjectDisposing(this); }
                catch { }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="Image"/> object.
        /// </summary>
        /// <remarks>
        /// Calling this method is an error if there are other objects using the unmanaged resource.
        /// </remarks>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Detaches the native handle and destroys this object. The object can no longer be used.
        /// </summary>
        /// <remarks>
        /// <para>The owner and management of the native handle is transfered to another object or to
        /// the calling module.</para>
        /// </remarks>
        protected void Detach()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            // Marking the handle invalid makes the wrapper release nothing. Ownership of the
            // native reference passes to whoever now holds the raw handle.
            if (handle_ != null)
                handle_.SetHandleAsInvalid();
        }
        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        /// <summary>
        /// The descriptor is the bit depth with the type flags ORed on top. For example, Int 16
        /// gives 16 | 256 = 272, Float 32 gives 32 | 256 | 512 = 800 (floats carry the signed flag
        /// too), and UInt 8 stays 8.
        /// </summary>
        internal static DataType CreateDataType(PixelDataType dataType, int bitDepth)
        {
            var typeDescriptor = bitDepth;

            switch (dataType)
            {
                case PixelDataType.Int:
                    typeDescriptor |= SignedTypeFlag;
                    break;
                case PixelDataType.UInt:
                    break;
                case PixelDataType.Float:
                    // Floating-point pixels accept only 32 or 64 bits.
                    switch (bitDepth)
                    {
                        case 32:
                        case 64:
                            typeDescriptor |= SignedTypeFlag | FloatTypeFlag;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, bitDepth, "32 or 64 bits"));
                    }
                    break;
                default:
                    throw new ArgumentException(string.Format(Messages.UnsupportedValue,
                                                             (int)dataType,
                                                             string.Format("{0}, {1}, {2}", PixelDataType.UInt, PixelDataType.Int,
                                                                           PixelDataType.Float)));
            }

            // Integral types accept 8 to 64 bits. This check runs after the flags are set, but no
            // DataType is built unless it passes.
            switch (dataType)
            {
                case PixelDataType.UInt:
                case PixelDataType.Int:
                    if (bitDepth < 8 || bitDepth > 64)
                        throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, bitDepth, "8 to 64 bits"));
                    break;
            }

            return new DataType(typeDescriptor);
        }

        private long GuessMemoryPressure()
        {
            // The product is computed in long because int would overflow. For example, 50000 ×
            // 50000 is 2,500,000,000, which is above int.MaxValue.
            var pixels = (long)Width * (long)Height;
            long result = 0;

            // Planes may differ in type, so bytes are summed per plane. For 1024 × 768 with three
            // 1-byte planes the estimate is 2,359,296 bytes.
            foreach (var plane in Planes)
                result += pixels * plane.DataType.BytesPerPixel;

            return result;
        }

        internal long MemoryPressure
        {
            get
            {
                // This returns the amount currently registered with the garbage collector for this
                // image.
                return memoryPressure_;
            }
        }
    }
}
