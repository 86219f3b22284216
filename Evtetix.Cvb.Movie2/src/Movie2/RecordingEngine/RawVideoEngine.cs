/*
 * Sets up a native recorder for uncompressed output from RawVideoSettings. It sets no codec and no
 * metadata, so MetadataHandler stays null and Recorder.Write with a metadata string throws.
 */
using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    class RawVideoEngine : RecordingEngineBase
    {
        private readonly RawVideoSettings _settings;

        public override RecordingEngineType EngineType => RecordingEngineType.RawVideo;

        public RawVideoEngine(RawVideoSettings settings)
        {
            _settings = settings;
        }

        public override void ConfigureHandle(IntPtr recorderHandle)
	    {
	        // Uses the same sync and acquisition modes as DirectShowEngine, so each frame is added
	        // explicitly through Movie2AddFrame.
	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetSyncMode(recorderHandle, (int)SynchronizationMode.SynchronizeAfterCopy));
	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetAcqMode(recorderHandle, (int)AcquisitionMode.AddFrame));
	        Processing.StandardProcessing(() => Movie2Lib.Movie2SetFrameRate(recorderHandle, _settings.FrameRate));
	    }
    }
}
