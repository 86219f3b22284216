namespace Evtetix.Cvb
{
    /// <summary>
    /// How a <see cref="VideoDevice"/> plays its file back.
    /// </summary>
    public enum PlaybackMode
    {
        /// <summary>
        /// Each image is fetched on its own (Grabber interface).
        /// </summary>
        FrameByFrame = 0,

        /// <summary>
        /// The file is played as a continuous stream (Grab2 interface).
        /// </summary>
        Stream = 1
    }
}
