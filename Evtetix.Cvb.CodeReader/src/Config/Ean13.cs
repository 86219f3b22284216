/*
 * Configures EAN-13 decoding. It passes the EAN-13 keys for supplements and check-digit stripping
 * to UpcEanBase and adds the Bookland ISBN and ISSN conversion flags. It also overrides the
 * composite setters so that each one writes CompositeRequired before switching its composite
 * symbology.
 */
using System;

namespace Evtetix.Cvb.CodeReader.Config;

public sealed class Ean13 : UpcEanBase<Ean13>
{
	public override bool IsCCAEnabled
	{
		get => base.IsCCAEnabled;
		set
		{
			// All three setters write one shared CompositeRequired flag, so the last call decides
			// its value. For example, enabling CC-A and then disabling CC-C leaves the flag at 0
			// while CC-A stays enabled.
			Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN13.CVCRSPE13_CompositeRequired, Convert.ToInt32(value));
			base.IsCCAEnabled = value;
		}
	}

	public override bool IsCCBEnabled
	{
		get => base.IsCCBEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN13.CVCRSPE13_CompositeRequired, Convert.ToInt32(value));
			base.IsCCBEnabled = value;
		}
	}

	public override bool IsCCCEnabled
	{
		get => base.IsCCCEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN13.CVCRSPE13_CompositeRequired, Convert.ToInt32(value));
			base.IsCCCEnabled = value;
		}
	}

	public bool IsConvertBooklandToISBNEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesEAN13.CVCRSPE13_ConvertBooklandToISBN));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN13.CVCRSPE13_ConvertBooklandToISBN, Convert.ToInt32(value));
	}

	public bool IsConvertBooklandToISSNEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesEAN13.CVCRSPE13_ConvertBooklandToISSN));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesEAN13.CVCRSPE13_ConvertBooklandToISSN, Convert.ToInt32(value));
	}

	/// <summary>
	/// The constructor is private, so no code outside this class can create an instance through it.
	/// </summary>
	private Ean13(Decoder decoder) :
		base(decoder, CVCRSymbologies.CVCRS_EAN13, CVCRSymbologyPropertiesEAN13.CVCRSPE13_Supplemental2digit,
			CVCRSymbologyPropertiesEAN13.CVCRSPE13_Supplemental5digit, CVCRSymbologyPropertiesEAN13.CVCRSPE13_SupplementalRequired, CVCRSymbologyPropertiesEAN13.CVCRSPE13_SupplementalAddSpace, CVCRSymbologyPropertiesEAN13.CVCRSPE13_StripChar)
	{
	}

	public Ean13 SetConvertBooklandToISBNEnabled(bool enable)
	{
		IsConvertBooklandToISBNEnabled = enable;
		return this;
	}

	public Ean13 SetConvertBooklandToISSNEnabled(bool enable)
	{
		IsConvertBooklandToISSNEnabled = enable;
		return this;
	}
}
