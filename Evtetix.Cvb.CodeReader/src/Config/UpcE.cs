/*
 * Configures UPC-E decoding, passing the UPC-E property keys to UpcEanBase. It adds four flags:
 * expansion, number-system digit stripping, partial-read rejection and UPC-E1. Its composite
 * setters first write CompositeRequired. Each flag is a 0/1 integer on the decoder that is read
 * back with Convert.ToBoolean, so any nonzero value reads as true.
 */
using System;

namespace Evtetix.Cvb.CodeReader.Config;

public sealed class UpcE : UpcEanBase<UpcE>
{
	public override bool IsCCAEnabled
	{
		get => base.IsCCAEnabled;
		set
		{
			// The three composite setters share one CompositeRequired flag, so the value left
			// behind is the one from the last setter called, whatever the other two composites are
			// set to.
			Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_CompositeRequired, Convert.ToInt32(value));
			base.IsCCAEnabled = value;
		}
	}

	public override bool IsCCBEnabled
	{
		get => base.IsCCBEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_CompositeRequired, Convert.ToInt32(value));
			base.IsCCBEnabled = value;
		}
	}

	public override bool IsCCCEnabled
	{
		get => base.IsCCCEnabled;
		set
		{
			Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_CompositeRequired, Convert.ToInt32(value));
			base.IsCCCEnabled = value;
		}
	}

	public bool IsExpansionEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_Expansion));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_Expansion, Convert.ToInt32(value));
	}

	public bool IsStripNumberSystemDigitEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_StripNumberSystem));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_StripNumberSystem, Convert.ToInt32(value));
	}

	/// <summary>
	/// This property reads and writes the decoder key RejectUPCEPartial.
	/// </summary>
	public bool IsRejectMisreadCodeEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_RejectUPCEPartial));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_RejectUPCEPartial, Convert.ToInt32(value));
	}

	public bool IsUPCE1Enabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_UPCE1));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesUPCE.CVCRSPUE_UPCE1, Convert.ToInt32(value));
	}

	private UpcE(Decoder decoder) :
		base(decoder, CVCRSymbologies.CVCRS_UPCE, CVCRSymbologyPropertiesUPCE.CVCRSPUE_Supplemental2digit,
			CVCRSymbologyPropertiesUPCE.CVCRSPUE_Supplemental5digit, CVCRSymbologyPropertiesUPCE.CVCRSPUE_SupplementalRequired, CVCRSymbologyPropertiesUPCE.CVCRSPUE_SupplementalAddSpace, CVCRSymbologyPropertiesUPCE.CVCRSPUE_StripChar)
	{
	}

	/// <summary>
	/// Each Set method assigns its property and returns this UpcE so calls can be chained, for
	/// example upcE.SetExpansionEnabled(true).SetUPCE1Enabled(false).
	/// </summary>
	public UpcE SetExpansionEnabled(bool enable)
	{
		IsExpansionEnabled = enable;
		return this;
	}

	public UpcE SetStripNumberSystemDigitEnabled(bool enable)
	{
		IsStripNumberSystemDigitEnabled = enable;
		return this;
	}

	public UpcE SetRejectMisreadCodeEnabled(bool enable)
	{
		IsRejectMisreadCodeEnabled = enable;
		return this;
	}

	public UpcE SetUPCE1Enabled(bool enable)
	{
		IsUPCE1Enabled = enable;
		return this;
	}
}
