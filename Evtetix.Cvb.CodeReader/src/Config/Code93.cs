/*
 * Exposes the minimum and maximum accepted Code 93 lengths as integer decoder settings that are
 * read and written directly, plus Set methods that assign a value and return this instance for
 * chaining.
 */
namespace Evtetix.Cvb.CodeReader.Config;

public class Code93 : ConfigBase<Code93>
{
	public int MinimumLength
	{
		get => Decoder.GetIntProperty(CVCRSymbologyPropertiesCode93.CVCRSPC93_MinLength);
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode93.CVCRSPC93_MinLength, value);
	}

	public int MaximumLength
	{
		get => Decoder.GetIntProperty(CVCRSymbologyPropertiesCode93.CVCRSPC93_MaxLength);
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode93.CVCRSPC93_MaxLength, value);
	}

	internal Code93(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_Code93)
	{
	}

	public Code93 SetMinimumLength(int length)
	{
		MinimumLength = length;
		return this;
	}

	public Code93 SetMaximumLength(int length)
	{
		MaximumLength = length;
		return this;
	}
}
