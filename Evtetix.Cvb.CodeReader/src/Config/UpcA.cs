/*
 * Configures UPC-A decoding. UpcEanBase handles supplements and check-digit stripping through the
 * UPC-A keys, and this class adds EAN-13 conversion and number-system stripping. It also overrides
 * the composite setters to write CompositeRequired before each composite switch.
 */
using System;

namespace Evtetix.Cvb.CodeReader.Config;

public sealed class UpcA : UpcEanBase<UpcA>
{
	public override bool IsCCAEnabled
	{
		get => base.IsCCAEnabled;
		set
		{
			// All three composite setters share this flag, so disabling any one of them clears it
			// even if another composite stays enabled.
			Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCA.CVCRSPUA_CompositeRequired, Convert.ToInt32(value));
			base.IsCCAEnabled = value;
		}
	}

	public override bool IsCCBEnabled
	{
		get => base.IsCCBEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCA.CVCRSPUA_CompositeRequired, Convert.ToInt32(value));
			base.IsCCBEnabled = value;
		}
	}

	public override bool IsCCCEnabled
	{
		get => base.IsCCCEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCA.CVCRSPUA_CompositeRequired, Convert.ToInt32(value));
			base.IsCCCEnabled = value;
		}
	}

	public bool IsConvertToEAN13Enabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesUPCA.CVCRSPUA_ConvertToEAN13));
		set
		{
			// Turning conversion on also enables the EAN-13 symbology before the flag is written.
			// Turning it off leaves EAN-13 as it was.
			if (value)
			{
				Decoder.SetIntProperty(CVCRSymbologies.CVCRS_EAN13, 1);
			}

			Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCA.CVCRSPUA_ConvertToEAN13, Convert.ToInt32(value));
		}
	}

	public bool IsStripNumberSystemEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesUPCA.CVCRSPUA_StripNumberSystem));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCA.CVCRSPUA_StripNumberSystem, Convert.ToInt32(value));
	}

	private UpcA(Decoder decoder) :
		base(decoder, CVCRSymbologies.CVCRS_UPCA, CVCRSymbologyPropertiesUPCA.CVCRSPUA_Supplemental2digit,
			CVCRSymbologyPropertiesUPCA.CVCRSPUA_Supplemental5digit, CVCRSymbologyPropertiesUPCA.CVCRSPUA_SupplementalRequired, CVCRSymbologyPropertiesUPCA.CVCRSPUA_SupplementalAddSpace, CVCRSymbologyPropertiesUPCA.CVCRSPUA_StripChar)
	{
	}

	/// <summary>
	/// This goes through IsConvertToEAN13Enabled, so enabling it has the same EAN-13 side effect.
	/// </summary>
	public UpcA SetConversionToEAN13Enabled(bool enable)
	{
		IsConvertToEAN13Enabled = enable;
		return this;
	}

	public UpcA SetStripNumberSystemEnabled(bool enable)
	{
		IsStripNumberSystemEnabled = enable;
		return this;
	}
}
