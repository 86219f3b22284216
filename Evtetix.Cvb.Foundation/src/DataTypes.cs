namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Predefined pixel data types; floating point types carry the signed flag as well (see
    /// TestImages).
    /// </summary>
    internal static class DataTypes
    {
        /// <summary>
        /// 32 bit floating point.
        /// </summary>
        public static readonly DataType Float32Bpp = new DataType(32 | 256 | 512);

        /// <summary>
        /// 64 bit floating point.
        /// </summary>
        public static readonly DataType Float64Bpp = new DataType(64 | 256 | 512);
    }
}
