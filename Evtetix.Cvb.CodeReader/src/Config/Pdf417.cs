/*
 * Configures PDF417 and offers only the enable switch inherited from ConfigBase.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public class Pdf417 : ConfigBase<Pdf417>
{
	internal Pdf417(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_PDF417)
	{
	}
}
