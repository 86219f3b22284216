/*
 * Configures EAN-8 decoding on top of UpcEanBase, using the EAN-8 property keys. It adds an option
 * to convert results to EAN-13, and its composite setters also write CompositeRequired before
 * switching the composite symbology.
 */
using System;

namespace Evtetix.Cvb.CodeReader.Config;

public sealed class Ean8 : UpcEanBase<Ean8>
{
	public override bool IsCCAEnabled
	{
		get => base.IsCCAEnabled;
		set
		{
			// As in the other UPC/EAN types, CC-A, CC-B and CC-C all write the same
			// CompositeRequired flag, so its value follows whichever setter ran last.
			Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN8.CVCRSPE8_CompositeRequired, Convert.ToInt32(value));
			base.IsCCAEnabled = value;
		}
	}

	public override bool IsCCBEnabled
	{
		get => base.IsCCBEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN8.CVCRSPE8_CompositeRequired, Convert.ToInt32(value));
			base.IsCCBEnabled = value;
		}
	}

	public override bool IsCCCEnabled
	{
		get => base.IsCCCEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN8.CVCRSPE8_CompositeRequired, Convert.ToInt32(value));
			base.IsCCCEnabled = value;
		}
	}

	/// <summary>
	/// Unlike the conversion flag in UpcA, setting this does not also enable the EAN-13 symbology
	/// on the decoder.
	/// </summary>
	public bool IsConvertToEAN13Enabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesEAN8.CVCRSPE8_ConvertToEAN13));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN8.CVCRSPE8_ConvertToEAN13, Convert.ToInt32(value));
	}

	private Ean8(Decoder decoder) :
		base(decoder, CVCRSymbologies.CVCRS_EAN8, CVCRSymbologyPropertiesEAN8.CVCRSPE8_Supplemental2digit,
			CVCRSymbologyPropertiesEAN8.CVCRSPE8_Supplemental5digit, CVCRSymbologyPropertiesEAN8.CVCRSPE8_SupplementalRequired, CVCRSymbologyPropertiesEAN8.CVCRSPE8_SupplementalAddSpace, CVCRSymbologyPropertiesEAN8.CVCRSPE8_StripChar)
	{
	}

	public Ean8 SetConversionToEAN13Enabled(bool enable)
	{
		IsConvertToEAN13Enabled = enable;
		return this;
	}
}
