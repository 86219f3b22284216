namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A native raw data buffer.
    /// </summary>
    public interface IBuffer : INativeHandle
    {
    }
}
