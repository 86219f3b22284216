namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// What all streams of a <see cref="Device"/> have in common.
    /// </summary>
    public interface IStream
    {
        /// <summary>
        /// Gets the interface the stream acquires through.
        /// </summary>
        AcquisitionInterface AcquisitionInterface { get; }

        /// <summary>
        /// Gets whether the stream is addressed by an image index.
        /// </summary>
        bool IsIndexed { get; }
    }
}
