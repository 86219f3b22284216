/*
 * Configures MicroQR and offers only the enable switch inherited from ConfigBase.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public class MicroQR : ConfigBase<MicroQR>
{
	internal MicroQR(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_MicroQR)
	{
	}
}
