/*
 * Configures GS1 DataBar Limited with only the inherited enable switch and composite flags.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public sealed class GS1DataBarLimited : CompositeCodeBase<GS1DataBarLimited>
{
	private GS1DataBarLimited(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_GS1DataBarLimited)
	{
	}
}
