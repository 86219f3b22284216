/*
 * Configures GS1 DataBar-14 with only the inherited enable switch and composite flags.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public sealed class GS1DataBar14 : CompositeCodeBase<GS1DataBar14>
{
	private GS1DataBar14(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_GS1DataBar14)
	{
	}
}
