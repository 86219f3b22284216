/*
 * Public enums select invariance, interpolation and classification modes, and an internal training
 * enum holds integer usage codes; each enum uses zero for None.
 */
namespace Evtetix.Cvb.Polimago
{
	public enum InvarianceType
	{
		None = 0,
		Translation = 1,
		RotationScaleTranslation = 2,
		AffineGroup = 3
	}

	public enum InterpolationType
	{
		None = 0,
		Linear = 1
	};

	public enum ClassificationType
	{
		None = 0,
		OneVersusAll = 1,
		OneVersusOne = 2
	}
}

namespace Evtetix.Cvb.Polimago.Training
{
	internal enum ClassifierUsageType
	{
		None = 0,
		Regression = 1431633922,
		ClassifyOneVersusAll = 1431633923,
		ClassifyOneVersusOne = 1431633921,
	}
}
