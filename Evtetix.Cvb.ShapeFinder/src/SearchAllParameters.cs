/*
 * Packs the search-all settings into an all-integer struct that Classifier.SearchAll hands to the
 * native library before searching. Angle and scale locality are fixed at int.MaxValue and the
 * number of solutions is capped at 10000.
 */
namespace Evtetix.Cvb
{
	namespace ShapeFinder2
	{
		// structure representing the training parameters for the search-all.
		struct SearchAllParameters
		{
			public int LocXY;
			public int LocA;
			public int LocR;
			public int MaxNumSolutions;
			public int RelativeThreshold;
			public int MinimalThreshold;
			public int Precision;

			public SearchAllParameters(int LocXY, double RelativeThreshold, int MinimalThreshold, PrecisionMode Precision)
			{
				this.LocXY = LocXY;
				this.LocA = int.MaxValue;
				this.LocR = int.MaxValue;
				this.MaxNumSolutions = 10000;
				// Stored as a rounded percentage: 0.78 gives 78.5 before truncation, so 78.
				this.RelativeThreshold = (int)(RelativeThreshold * 100 + .5);
				this.MinimalThreshold = MinimalThreshold;
				this.Precision = (int)Precision;
			}

			public static readonly SearchAllParameters Default = new SearchAllParameters(10, 0.78, 10, PrecisionMode.CorrelationFine);
		}
	}
}
