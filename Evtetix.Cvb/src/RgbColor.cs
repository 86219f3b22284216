/*
 * Immutable color with one byte per alpha, red, green and blue channel, convertible to and from a
 * packed int laid out as 0xAARRGGBB.
 */
namespace Evtetix.Cvb
{
    public readonly struct RgbColor
    {
        private RgbColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Each channel is masked and shifted down; 0x80FF4000 gives A=0x80, R=0xFF, G=0x40,
        /// B=0x00.
        /// </summary>
        public static RgbColor FromArgb(int val) =>
            new RgbColor(
                (byte)((val & 0xFF000000) >> 24),
                (byte)((val & 0x00FF0000) >> 16),
                (byte)((val & 0x0000FF00) >> 8),
                (byte)((val & 0x000000FF))
                );

        public static RgbColor FromArgb(byte a, byte r, byte g, byte b) =>
            new RgbColor(a, r, g, b);

        /// <summary>
        /// Any alpha of 0x80 or more sets the sign bit, so such colors pack to a negative int.
        /// </summary>
        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | (B);

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }
}
