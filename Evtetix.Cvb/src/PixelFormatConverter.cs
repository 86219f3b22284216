using System;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Allows to execute pixel format convertions.
    /// </summary>
    public sealed class PixelFormatConverter : INativeHandle, IDisposable
    {
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Gets the source format.
        /// </summary>
        public PfncFormat SourceFormat { get; }

        /// <summary>
        /// Gets the destination format.
        /// </summary>
        public PfncFormat DestinationFormat { get; }

        #region Constructors
        /// <summary>
        /// Initializes a new <see cref="PixelFormatConverter"/> for converting from the specified source format to the
        /// specified destination format.
        /// </summary>
        /// <param name="sourceFormat">The source format.</param>
        /// <param name="destinationFormat">The destination format.</param>
        /// <exception cref="CvbException">Error creating image from pixel format.</exception>
        public PixelFormatConverter(PfncFormat sourceFormat, PfncFormat destinationFormat)
        {
            // Both formats are stored even if creating the converter fails below.
            SourceFormat = sourceFormat;
            DestinationFormat = destinationFormat;

            int result;
            IntPtr handle;
            result = CVPixFmtCnv.CreateConverter((int)SourceFormat, (int)DestinationFormat, out handle);

            // A negative result code means failure. The handle is wrapped only on success.
            if (result < 0)
                throw CvbException.FromCvbResult(result, "Error creating image from pixel format");

            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// Creates a new <see cref="PixelFormatConverter" /> instance with the specified source and destination format.
        /// </summary>
        /// <param name="sourceFormat">The source format.</param>
        /// <param name="destinationFormat">The destination format.</param>
        public static PixelFormatConverter Create(PfncFormat sourceFormat, PfncFormat destinationFormat)
        {
            return new PixelFormatConverter(sourceFormat, destinationFormat);
        }
        #endregion

        /// <summary>
        /// Finalizes an instance of the <see cref="PixelFormatConverter"/> class.
        /// </summary>
        ~PixelFormatConverter()
        {
            // The finalizer passes false, so this path never touches _handle.
            Dispose(false);
        }

        /// <summary>
        /// executes the conversion from source format to destination format.
        /// </summary>
        /// <typeparam name="T">The source type</typeparam>
        /// <param name="sourceObject">source objecet, can either be a <see cref="Image"/> or a <see cref="PfncBuffer" />.</param>
        /// <param name="destinationObject">The destination object.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void Execute<T>(T sourceObject, Image destinationObject) where T : INativeHandle
        {
            // Only images, PFNC buffers and composites are accepted as sources.
            Func<object, bool> validTest = o => o is Image || o is PfncBuffer || o is Composite;

            // Disposal is checked before the source type. A null argument fails here with a
            // NullReferenceException.
            if (sourceObject.IsDisposed)
                throw new ObjectDisposedException("sourceObject");

            if (destinationObject.IsDisposed)
                throw new ObjectDisposedException("destinationObject");

            if (validTest(sourceObject) == false)
                throw new ArgumentException("Specified object type is not valid", "sourceObject");

            // A negative result code means the conversion failed and is turned into an exception.
            var result = CVPixFmtCnv.ConverterExecute(_handle.NativeHandle, sourceObject.Handle, destinationObject.Handle);

            if (result < 0)
                throw CvbException.FromCvbResult(result);
        }

        #region INativeHandle Members

        /// <summary>
        /// Occurs when the underlying unmanaged object is about to be disposed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Gets the handle.
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle.NativeHandle; }
        }

        /// <summary>
        /// Gets whether this object has already been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _handle.IsInvalid; }
        }
        #endregion

        #region IDisposable Members
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handle is released only through an explicit Dispose call.
                _handle.Dispose();
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="PixelFormatConverter" /> object.
        /// </summary>
        /// <remarks>
        /// Calling this method is an error if there are other objects using the unmanaged resource.
        /// </remarks>
        public void Dispose()
        {
            try
            {
                // Subscriber exceptions are swallowed so that the handle is always released.
                if (ObjectDisposing != null)
                    ObjectDisposing(this);
            }
            catch { }

            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
