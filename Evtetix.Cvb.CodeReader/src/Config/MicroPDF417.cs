/*
 * Configures MicroPDF417 and offers only the enable switch inherited from ConfigBase.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public class MicroPdf417 : ConfigBase<MicroPdf417>
{
	internal MicroPdf417(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_MicroPDF417)
	{
	}
}
