/*
 * Configures GS1 DataBar Stacked. Enabling it first switches on GS1 DataBar-14 as well, while
 * disabling it leaves DataBar-14 as it was.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public sealed class GS1DataBarStacked : CompositeCodeBase<GS1DataBarStacked>
{
	public override bool IsEnabled
	{
		get => base.IsEnabled;
		set
		{
			if (value)
			{
				Decoder.SetIntProperty(CVCRSymbologies.CVCRS_GS1DataBar14, 1);
			}

			base.IsEnabled = value;
		}
	}

	private GS1DataBarStacked(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_GS1DataBarStacked)
	{
	}
}
