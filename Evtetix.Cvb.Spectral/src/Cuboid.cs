namespace Evtetix.Cvb.Spectral
{
    /// <summary>
    /// Temporal representation of a rectangular area of a cube.
    /// </summary>
    public struct Cuboid
    {
        /// <summary>
        /// Crop passes this struct by ref straight to native code, so the field order matters.
        /// </summary>
        public ValueRange<int> Samples;
        public ValueRange<int> Lines;
        public ValueRange<int> Bands;

        public Cuboid(ValueRange<int> samples, ValueRange<int> lines, ValueRange<int> bands)
        {
            Samples = samples;
            Lines = lines;
            Bands = bands;
        }
    }
}
