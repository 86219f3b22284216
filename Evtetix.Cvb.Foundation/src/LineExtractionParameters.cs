namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Parameters for <see cref="LaserLineExtraction.ExtractLaserLineFromMonoImage"/>
    /// </summary>
    public readonly struct LineExtractionParameters
    {
        /// <summary>
        /// Method used for sub-pixel peak localization in a profile.
        /// </summary>
        public PeakLocalizationMethod PeakType { get; }

        /// <summary>
        /// A threshold that specifies the minimum height peaks must have in a profile to be elevated to the next level. A level corresponds to a row of the output image.
        /// </summary>
        public double PeakDetectionThreshold { get; }

        /// <summary>
        /// Type of FIR filter.
        /// </summary>
        public FIRFilter FilterType { get; }

        /// <summary>
        /// Default is Gaussian window. For the other filters the parameter is not relevant.
        /// </summary>
        public int WindowSize { get; }

        /// <summary>
        /// Returns an instance of <see cref="LineExtractionParameters"/>.
        /// </summary>
        /// <param name="peakType"><see cref="PeakType"/></param>
        /// <param name="peakDetectionThreshold"><see cref="PeakDetectionThreshold"/></param>
        /// <param name="filterType"><see cref="FilterType"/></param>
        /// <param name="windowSize"><see cref="WindowSize"/></param>
        public LineExtractionParameters(PeakLocalizationMethod peakType, double peakDetectionThreshold, FIRFilter filterType, int windowSize) =>
            (PeakType, PeakDetectionThreshold, FilterType, WindowSize) = (peakType, peakDetectionThreshold, filterType, windowSize);
    }
}
