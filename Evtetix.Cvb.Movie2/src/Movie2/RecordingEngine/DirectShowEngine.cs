/*
 * Sets up a native recorder for compressed output from DirectShowSettings. Recorder calls
 * ConfigureHandle once, after the native object is created and before the target file is set and
 * recording starts.
 */
using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    class DirectShowEngine : RecordingEngineBase
    {
        private readonly DirectShowSettings _settings;

        public override RecordingEngineType EngineType => RecordingEngineType.DirectShow;

        public DirectShowEngine(DirectShowSettings settings)
        {
            _settings = settings;
        }

        public override void ConfigureHandle(IntPtr recorderHandle)
	    {
	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetSyncMode(recorderHandle, (int)SynchronizationMode.SynchronizeAfterCopy));
	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetAcqMode(recorderHandle, (int)AcquisitionMode.AddFrame));

	        // CodecIndex indexes the list from GetAvailableCodecs and is checked when Codec is
	        // set; it stays 0 if Codec is never set.
	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetCompressorIndex(recorderHandle, _settings.CodecIndex));
	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetFrameRate(recorderHandle, _settings.FrameRate));

	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetUseMetadata(recorderHandle, _settings.UseMetadata));
	        if (_settings.UseMetadata)
	        {
	            int dummy;
	            // The handler exists only when UseMetadata is true, and Recorder.Write checks it
	            // to decide whether a metadata string is accepted; holding it here keeps the
	            // callback delegate reachable for native calls.
	            MetadataHandler = new MetadataHandler();
	            Processing.StandardProcessing(
	                () =>
	                    Movie2Lib.Movie2RegisterMetaDataCallback(recorderHandle, MetadataHandler.Callback, IntPtr.Zero,
	                        out dummy));
	        }
	    }
    }
}
