/*
 * Recorder uses these members to create, configure and feed metadata to its native recorder.
 */
using System;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    internal interface IRecordingEngine
    {
        MetadataHandler MetadataHandler { get; }
        RecordingEngineType EngineType { get; }
        void ConfigureHandle(IntPtr recorderHandle);
    }
}
