/*
 * Configures GS1 DataBar Expanded with only the inherited enable switch and composite options.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public sealed class GS1DataBarExpanded : CompositeCodeBase<GS1DataBarExpanded>
{
	private GS1DataBarExpanded(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_GS1DataBarExpanded)
	{
	}
}
