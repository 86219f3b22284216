namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// What all streams of a <see cref="Device"/> have in common.
    /// </summary>
    public interface IStream
    {
    }
}
