/*
 * Holds the P/Invoke declarations for the native Movie2 library. Recorder, the engines and
 * DirectShowSettings call them with a handle from one of the two create functions. Most functions
 * return an int status, which callers pass through Processing.StandardProcessing. The create
 * functions return the handle itself, and Recorder treats IntPtr.Zero as failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Evtetix.Cvb
{
	/// <summary>
	/// This attribute skips the runtime security stack walk on every native call.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
	internal static class Movie2Lib
	{
		#region Constants
		/// <summary>
		/// The name has no extension, so the platform's DLL search resolves the file.
		/// </summary>
		private const string MOVIE2LIB = "Movie2";
		#endregion

		#region Functions
		/// <summary>
		/// Creates a recorder without an image; DirectShowSettings uses it only to list compressor
		/// names.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "CreateMovie2Recorder")]
		public static extern IntPtr CreateMovie2Recorder(int engine);

		/// <summary>
		/// The image sets the movie size and format; Recorder passes a surrogate image built from
		/// its size and pixel format.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "CreateMovie2RecorderEx")]
		public static extern IntPtr CreateMovie2RecorderEx(int engine, IntPtr image);

		/// <summary>
		/// The W entry point with CharSet.Unicode passes the path as UTF-16.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2SetTargetFileNameW", CharSet = CharSet.Unicode)]
		public static extern int Movie2SetTargetFileName(IntPtr recorder, [MarshalAs(UnmanagedType.LPWStr), In] string filename);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetTargetFileNameW", CharSet = CharSet.Unicode)]
		public static extern int Movie2GetTargetFileName(IntPtr recorder, [MarshalAs(UnmanagedType.LPWStr), Out] StringBuilder filename, ref int buffersize);

		/// <summary>
		/// Callers pass RecordingSettings.FrameRate, whose setter rejects values of zero or below.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2SetFrameRate")]
		public static extern int Movie2SetFrameRate(IntPtr recorder, double framerate);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetFrameRate")]
		public static extern int Movie2GetFrameRate(IntPtr recorder, out double framerate);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetNumDroppedFrames")]
		public static extern int Movie2GetNumDroppedFrames(IntPtr recorder, out int numdropped);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2ResetDroppedFramesCounter")]
		public static extern int Movie2ResetDroppedFramesCounter(IntPtr recorder);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetNumAcquiredFrames")]
		public static extern int Movie2GetNumAcquiredFrames(IntPtr recorder, out int numacquired);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2ResetAcquiredFramesCounter")]
		public static extern int Movie2ResetAcquiredFramesCounter(IntPtr recorder);

		/// <summary>
		/// Recorder.Write calls this and then Movie2AddFrame for each frame, in that order.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2SetImage")]
		public static extern int Movie2SetImage(IntPtr recorder, IntPtr image);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetImage")]
		public static extern int Movie2GetImage(IntPtr recorder, out IntPtr image);

		/// <summary>
		/// Takes the int value of a SynchronizationMode member.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2SetSyncMode")]
		public static extern int Movie2SetSyncMode(IntPtr recorder, int syncmode);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetSyncMode")]
		public static extern int Movie2GetSyncMode(IntPtr recorder, out int syncmode);

		/// <summary>
		/// Takes the int value of an AcquisitionMode member.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2SetAcqMode")]
		public static extern int Movie2SetAcqMode(IntPtr recorder, int acqmode);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetAcqMode")]
		public static extern int Movie2GetAcqMode(IntPtr recorder, out int acqmode);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2RegisterImageSnappedCallback")]
		internal static extern int Movie2RegisterImageSnappedCallback(IntPtr recorder, Movie2ImageSnapped callback, IntPtr userdata, out int cookie);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2RegisterImageUpdatedCallback")]
		internal static extern int Movie2RegisterImageUpdatedCallback(IntPtr recorder, Movie2ImageUpdated callback, IntPtr userdata, out int cookie);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2RegisterErrorCallback")]
		internal static extern int Movie2RegisterErrorCallback(IntPtr recorder, Movie2Error callback, IntPtr userdata, out int cookie);

        /// <summary>
        /// The delegate is marshaled as a function pointer, so it must stay reachable while native
        /// code may call it; MetadataHandler.Callback holds it.
        /// </summary>
        [DllImport(MOVIE2LIB, EntryPoint = "Movie2RegisterMetaDataCallback")]
		internal static extern int Movie2RegisterMetaDataCallback(IntPtr recorder,  Movie2ProvideMetaData callback, IntPtr userdata, out int cookie);
        
        /// <summary>
        /// The cookie is the one returned through the out parameter of the register functions.
        /// </summary>
        [DllImport(MOVIE2LIB, EntryPoint = "Movie2UnregisterCallback")]
		public static extern int Movie2UnregisterCallback(IntPtr recorder, int cookie);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetNumCompressors")]
		public static extern int Movie2GetNumCompressors(IntPtr recorder, out int numcompressors);

		/// <summary>
		/// Callers pass a StringBuilder with capacity 1024 and use that capacity as buffersize.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetCompressorNameW", CharSet = CharSet.Unicode)]
		public static extern int Movie2GetCompressorName(IntPtr recorder, int index, [MarshalAs(UnmanagedType.LPWStr), Out] StringBuilder name, int buffersize);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2SetCompressorIndex")]
		public static extern int Movie2SetCompressorIndex(IntPtr recorder, int index);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetCompressorIndex")]
		public static extern int Movie2GetCompressorIndex(IntPtr recorder, out int index);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2ShowCodecPropertyPage")]
		public static extern int Movie2ShowCodecPropertyPage(IntPtr recorder, IntPtr hwnd);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2GetIsRecording")]
		public static extern int Movie2GetIsRecording(IntPtr recorder, out bool isrecording);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2PreStartRecording")]
		public static extern int Movie2PreStartRecording(IntPtr recorder);

		/// <summary>
		/// Recorder calls this right after setting the target file name, so recording runs from
		/// construction on.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2StartRecording")]
		public static extern int Movie2StartRecording(IntPtr recorder);

		/// <summary>
		/// Recorder.Dispose calls this while the handle is still valid and ignores its status.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2StopRecording")]
		public static extern int Movie2StopRecording(IntPtr recorder);

		[DllImport(MOVIE2LIB, EntryPoint = "Movie2PauseRecording")]
		public static extern int Movie2PauseRecording(IntPtr recorder);

		/// <summary>
		/// Adds the image last passed to Movie2SetImage as a frame.
		/// </summary>
		[DllImport(MOVIE2LIB, EntryPoint = "Movie2AddFrame")]
		public static extern int Movie2AddFrame(IntPtr recorder);

        /// <summary>
        /// UnmanagedType.Bool marshals the flag as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(MOVIE2LIB, EntryPoint = "Movie2SetUseMetadata")]
		public static extern int Movie2SetUseMetadata(IntPtr recorder, [MarshalAs(UnmanagedType.Bool)] bool usemetadata);

        [DllImport(MOVIE2LIB, EntryPoint = "Movie2GetUseMetadata")]
		public static extern int Movie2GetUseMetadata(IntPtr recorder, [MarshalAs(UnmanagedType.Bool)] out bool usemetadata);
        #endregion
    }
}
