namespace Evtetix.Cvb
{
    /// <summary>
    /// Defines options for hard-/software based image warping
    /// may be OR'd on top of each other
    /// </summary>
    internal enum CVC2DInterpolationMode
    {
        /// <summary>
        /// performs image warping in software, full image is calculated
        /// interpolation mode is bilinear
        /// </summary>
        CVC2DInterBilinear = 0x01,
    }
}
