namespace Evtetix.Cvb.Movie2.RecordingEngine
{    /// <summary>
    /// List of recording engines
    /// </summary>
    public enum RecordingEngineType
    {
        /// <summary>
        /// Undefined recording engine type
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// Uses DirectShow interfaces for the generation of the target file.
        /// Recording is always done with compression and is CPU bounded depending on the used codec and the image size
        /// </summary>
        DirectShow = 0,
        /// <summary>
        /// Generates a raw and uncompressed AVI files.
        /// </summary>
        RawVideo = 1
    }
}
