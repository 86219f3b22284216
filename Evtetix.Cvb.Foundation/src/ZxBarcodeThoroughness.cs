namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Defines the way we are looking for barcodes.
    /// </summary>
    public enum ZxBarcodeThoroughness
    {
        /// <summary>
        /// Default, i. e. fairly accurate and good runtime.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Tries to find even the hardest to find barcodes.
        /// </summary>
        TryHarder = 1
    }
}
