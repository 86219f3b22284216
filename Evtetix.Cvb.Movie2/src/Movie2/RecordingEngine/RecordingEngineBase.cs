/*
 * Both engines derive from this class; only DirectShowEngine sets MetadataHandler, inside
 * ConfigureHandle.
 */
using System;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    internal abstract class RecordingEngineBase : IRecordingEngine
    {
        public abstract RecordingEngineType EngineType { get; }
        public abstract void ConfigureHandle(IntPtr recorderHandle);
        public MetadataHandler MetadataHandler { get; protected set; }
    }
}
