/*
 * Configures GS1 DataBar Expanded Stacked and adds nothing beyond the inherited enable switch and
 * composite options.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public sealed class GS1DataBarExpandedStacked : CompositeCodeBase<GS1DataBarExpandedStacked>
{
	private GS1DataBarExpandedStacked(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_GS1DataBarExpandedStacked)
	{
	}
}
