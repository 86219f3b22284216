namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Result for edge detection. 
    /// </summary>
    public readonly struct EdgeDetectionResult
    {
        /// <summary>
        /// Contains the indices of the source image that were scanned from top to bottom.
        /// </summary>
        public int[] ScanLineIndices { get; }

        /// <summary>
        /// Contains the sub-pixel locations of the detected edges in the source image profiles.
        /// </summary>
        public double[] EdgeIndices { get; }

        /// <summary>
        /// Number of profiles. The lenght of the scanLineIndices array.
        /// </summary>
        public int NumProfiles { get; }

        /// <summary>
        /// Number of edges per profile. The length of the edgeIndices array is numProfiles * numEdgesPerProfile.
        /// </summary>
        public int NumEdgesPerProfile { get; }

        /// <summary>
        /// Returns an instance of <see cref="EdgeDetectionResult"/>.
        /// </summary>
        /// <param name="scanLineIndices">Contains the indices of the source image that were scanned from top to bottom.</param>
        /// <param name="edgeIndices">
        /// Contains the sub-pixel locations of the detected edges in the source image profiles.
        /// The first numEdgesPerProfile of values are the locations of the first detected edge within all
        /// profiles.
        /// </param>
        /// <param name="numProfiles">
        /// Number of profiles. The lenght of the scanLineIndices array.
        /// </param>
        /// <param name="numEdgesPerProfile">
        /// Number of edges per profile. The length of the edgeIndices array is numProfiles * numEdgesPerProfile.
        /// </param>
        public EdgeDetectionResult(int[] scanLineIndices, double[] edgeIndices, int numProfiles, int numEdgesPerProfile) =>
            (ScanLineIndices, EdgeIndices, NumProfiles, NumEdgesPerProfile) = (scanLineIndices, edgeIndices, numProfiles, numEdgesPerProfile);
    }
}
