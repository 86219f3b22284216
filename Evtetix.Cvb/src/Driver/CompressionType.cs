namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Kind of encoding of an <see cref="ICompressedPfncBuffer"/>; the value comes from the native
    /// buffer.
    /// </summary>
    public enum CompressionType
    {
        Unknown = 0
    }
}
