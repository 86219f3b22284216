namespace Evtetix.Cvb
{
    /// <summary>
    /// Options to structure holds for Gap Filling method of CVCore3DLib library
    /// </summary>
    public readonly struct GapFillingOptions
    {
		/// <summary>
        /// Background color
        /// </summary>
        public double BackgroundValue { get; }
		
		/// <summary>
        /// Maximum width of gaps to fill
		/// </summary>
        public int MaxWidth { get; }

		/// <summary>
        /// Maximum height of gaps to fill
		/// </summary>
        public int MaxHeight { get; }

		/// <summary>
        /// Method for gap filling
        /// </summary>
        public GapFillingMethod Method { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="backgroundValue">Background color to use</param>
        /// <param name="maxWidth">Maximum width to fill</param>
        /// <param name="maxHeight">Maximum height to fill</param>
        /// <param name="method">Method to use to fill</param>
        public GapFillingOptions(double backgroundValue, int maxWidth, int maxHeight, GapFillingMethod method)
        {
            // The address of this struct is handed to native gap filling, so its memory layout
            // follows the backing field order BackgroundValue, MaxWidth, MaxHeight, Method;
            // reordering or adding members changes what native code reads. No range checks are
            // made here.
            BackgroundValue = backgroundValue;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
            Method = method;
        }
    }
}
