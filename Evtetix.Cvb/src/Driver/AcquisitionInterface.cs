namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// The driver interface a stream acquires through.
    /// </summary>
    public enum AcquisitionInterface
    {
        /// <summary>
        /// IGrabber: every image is a snap of its own.
        /// </summary>
        Grabber = 1,

        /// <summary>
        /// IGrab2: continuous acquisition into the driver's buffers.
        /// </summary>
        Grab2 = 2,

        /// <summary>
        /// The acquisition engine of the composite streams.
        /// </summary>
        Grab3 = 3
    }
}
