using System;
using Evtetix.Cvb.Movie2.RecordingEngine;
using Evtetix.Cvb.Runtime.InteropServices;
using prop = Evtetix.Cvb.Movie2.Properties;

namespace Evtetix.Cvb.Movie2
{
	/// <summary>
	/// Offers an easy interface for the generation of movies in Windows Audio Video Interleaved (AVI) format.
	/// Recorder can be used to e. g. generate time lapse recordings in easy.
	/// In this case, allocate recorder, set the <see cref="Evtetix.Cvb.Movie2.RecordingEngine.RecordingSettings.FrameRate"/> property and when you have an image ready for recording, pass it to
	/// the write method.
	/// The recorder will generate the frames at a constant frame rate on disk automatically.
	/// </summary>
	public class Recorder : INativeHandle, IDisposable
	{
		/// <summary>
		/// Hidden from debugger views so inspecting a recorder does not read the native handle.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly SafeCvbObjectHandle _handle;
		/// <summary>
		/// Chosen once at construction; it supplies the engine type, configures the native recorder
		/// and owns the metadata handler that Write consults.
		/// </summary>
		private readonly IRecordingEngine _engine;

        /// <summary>
        /// Gets the type of the recording engine that is used for recording.
        /// </summary>
        /// <value>The type of the engine.</value>
        public RecordingEngineType EngineType
        {
            // Undefined is reported only if no engine is present.
            get { return _engine?.EngineType ?? RecordingEngineType.Undefined; }
        }

        #region creation and disposal

        /// <summary>
		/// Creates a new <see cref="Evtetix.Cvb.Movie2.Recorder"/> using the given <paramref name="pixelFormat"/> and the given <paramref name="engine"/>.
		/// </summary>
		/// <param name="path">File name of the result.</param>
		/// <param name="size">Size of the movie.</param>
		/// <param name="pixelFormat">The used pixel format.</param>
		/// <param name="engine">the recording engine that is used</param>
		/// <exception cref="System.ArgumentException">If an unsupported combination of <paramref name="pixelFormat"/> and <paramref name="engine"/> used.</exception>
	    internal Recorder(string path, Size2D size, RecorderPixelFormat pixelFormat, IRecordingEngine engine)
	    {
	        // Stored first because the native recorder is created from the engine's type. The
	        // surrogate image below only describes size and layout: a Mono 640 x 480 movie gives
	        // 307200 bytes in one 8-bit plane, Color gives 921600 bytes in three planes with a
	        // line increment of 1920.
	        _engine = engine;

            // create a surrogate image
	        using (WrappedImage surrogate = pixelFormat == RecorderPixelFormat.Mono
	            ? WrappedImage.FromGreyPixels(new IntPtr(8), (size.Width * size.Height), size.Width, size.Height,
	                PixelDataType.UInt, 8, 1, size.Width)
	            : WrappedImage.FromRgbPixels(new IntPtr(8), (size.Width * size.Height * 3), size.Width, size.Height,
	                PixelDataType.UInt, 8, 3, size.Width * 3, 1))
	        {
                // Create Movie2-Object.
                var handle = Movie2Lib.CreateMovie2RecorderEx((int)_engine.EngineType, surrogate.Handle);
	            // A zero handle means the native side refused this engine, format and size
	            // combination; the message names only the size.
	            if (handle == IntPtr.Zero)
	                throw new ArgumentException(string.Format(prop.Messages.UnsupportedValue, size.ToString()));

	            // Everything after native creation is guarded so a failure while configuring or
	            // starting releases the native recorder before the exception propagates.
	            try
	            {
	                // Wrapped at once so the catch below can release it.
	                _handle = new SafeCvbObjectHandle(handle);
	                // Settings are read only here, so later changes to the settings object do not
	                // affect this recorder. Configuration must precede the file name and the start
	                // of recording.
	                _engine.ConfigureHandle(handle);
	                
                    // start recording
	                Processing.StandardProcessing(() => Movie2Lib.Movie2SetTargetFileName(handle, path));
	                // Starting comes last; frames can be added only after this succeeds.
	                Processing.StandardProcessing(() => Movie2Lib.Movie2StartRecording(handle));
	            }
	            catch
	            {
	                // Null when wrapping the handle itself failed.
	                _handle?.Dispose();
	                // Rethrows with the original stack.
	                throw;
	            }
            }
		}

        /// <summary>
        /// Creates a new <see cref="Recorder"/> using the given <paramref name="pixelFormat"/> and of the given <paramref name="settings"/>.
        /// </summary>
        /// <param name="path">File name of the result.</param>
        /// <param name="size">Size of the movie.</param>
        /// <param name="pixelFormat">The used pixel format.</param>
        /// <param name="settings">Lossless or compressed recording settings.</param>
        /// <exception cref="System.ArgumentException">If an unsupported combination of <paramref name="pixelFormat"/> and <paramref name="settings"/> used.</exception>
        public Recorder(string path, Size2D size, RecorderPixelFormat pixelFormat, RecordingSettings settings) : this((path), size, pixelFormat, CreateEngine(settings))
        {
        }


        /// <summary>
        /// Creates a new recorder using the given <paramref name="pixelFormat"/> and <see cref="DirectShowSettings"/>,
        /// which indicate a compressed recording. For a lossless video use <see cref="RawVideoSettings"/> instead.
        /// </summary>
        /// <param name="path">File name of the result.</param>
        /// <param name="size">Size of the movie.</param>
        /// <param name="pixelFormat">The used pixel format.</param>
        public Recorder(string path, Size2D size, RecorderPixelFormat pixelFormat) : this((path), size, pixelFormat, new DirectShowSettings())
        {
        }

        /// <summary>
		/// Releases unmanaged and optionally managed resources
		/// </summary>
		~Recorder()
		{
			// The finalizer path raises no ObjectDisposing event and only releases native state.
			Dispose(false);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// to minimize the potential conflict when user handles an ObjectDisposing on several threads, 
			// the dispose message must be fired while the object is fully functional
			try { ObjectDisposing?.Invoke(this); }
			catch { }

			// Runs after the event so handlers still see a working object.
			Dispose(true);
			// The finalizer would otherwise repeat the cleanup.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region dispose implementation

		/// <summary>
		/// Implements resource deallocation for this and derived objects when this class is disposed.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Stopping only while the handle is valid keeps repeated Dispose calls from touching a
			// released recorder.
			if (!IsDisposed)
				// movie is closed automatically when object disposes
				Movie2Lib.Movie2StopRecording(Handle);

			_handle?.Dispose();
		}

		/// <summary>
		/// Closes movie object, releaseing all resources and makes the resulting file accessible
		/// </summary>
		public void Close()
		{
			// Same as Dispose: a closed recorder cannot be reopened, and Write then throws
			// ObjectDisposedException.
			Dispose();
		}

		#endregion

		#region INativeHandle implementation

		/// <summary>
		/// Returns the native handle of the unmanaged resource
		/// </summary>
		public IntPtr Handle => _handle.NativeHandle;

		/// <summary>
		/// Returns true if the object handle is invalid and the object has been closed or disposed.
		/// </summary>
		public bool IsDisposed => _handle?.IsInvalid ?? true;

		/// <summary>
		/// Occurs when the object is about to get disopsed.
		/// </summary>
		public event NativeHandleEventDelegate ObjectDisposing;

		#endregion

		#region Methods

		/// <summary>
		/// Writes an image to the target file,. please make sure if this recorder was configured to use metadata,
		/// that the metadata is updated right before calling this overload.
		/// </summary>
		/// <param name="image">Image to write to the movie. </param>
		public void Write(Image image)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(string.Format(prop.Messages.GenericObjectDisposed, typeof(Recorder).Name));
			if (image == null)
				throw new ArgumentNullException(nameof(image));

		    // With metadata enabled, this overload writes the frame with an empty note rather than
		    // the previous frame's note.
		    if (_engine.MetadataHandler?.Callback != null)
		        _engine.MetadataHandler.Metadata = string.Empty;

		    // The image must be set before AddFrame; in AddFrame mode a frame is appended only on
		    // that call.
		    Processing.StandardProcessing(() => Movie2Lib.Movie2SetImage(Handle, image.Handle));
		    Processing.StandardProcessing(() => Movie2Lib.Movie2AddFrame(Handle));
		}

        /// <summary>
		/// Writes an image to the target file using a metadata string. 
		/// </summary>
		/// <param name="image">Image to write to the movie. </param>
		/// <param name="metadata">Metadata for the corresponding frame. </param>
		public void Write(Image image, string metadata)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(string.Format(prop.Messages.GenericObjectDisposed, typeof(Recorder).Name));
            if (image == null)
                throw new ArgumentNullException(nameof(image));
		    // Only a DirectShow recording with UseMetadata set has a handler; a raw recording
		    // always throws here.
		    if (_engine.MetadataHandler == null || _engine.MetadataHandler.Callback == null)
                throw new InvalidOperationException(string.Format(prop.Messages.InvalidOperation, "Metadata", "inactive"));

		    // A null note is written as empty.
		    _engine.MetadataHandler.Metadata = metadata ?? string.Empty;

		    Processing.StandardProcessing(() => Movie2Lib.Movie2SetImage(Handle, image.Handle));
		    Processing.StandardProcessing(() => Movie2Lib.Movie2AddFrame(Handle));
		}

        #endregion

        /// <summary>
        /// Null settings or any other RecordingSettings subclass end in ArgumentException, not
        /// ArgumentNullException.
        /// </summary>
        private static IRecordingEngine CreateEngine(RecordingSettings settings)
        {
            if (settings is DirectShowSettings)
                return new DirectShowEngine(settings as DirectShowSettings);
            if (settings is RawVideoSettings)
                return new RawVideoEngine(settings as RawVideoSettings);
            throw new ArgumentException("Unsupported settings", nameof(settings));
        }
	}
}
