namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Kind of encoding of an <see cref="ICompressedPfncBuffer"/>; the value comes from the native
    /// buffer.
    /// </summary>
    public enum CompressionType
    {
        Unknown = 0,

        /// <summary>
        /// Packed pixel data such as Mono12p or BayerRG10p.
        /// </summary>
        Packed = 1
    }
}
