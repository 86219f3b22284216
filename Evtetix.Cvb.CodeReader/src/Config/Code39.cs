/*
 * Exposes the Code 39 decoding options as properties that read and write integer settings on the
 * Decoder held by the base class, with Set methods that assign a property and return the same
 * instance for chaining. Nothing is cached here: each getter queries the decoder again, and each
 * setter writes to it at once.
 */
using System;

namespace Evtetix.Cvb.CodeReader.Config;

public class Code39 : ConfigBase<Code39>
{
	public int MinimumLength
	{
		get => Decoder.GetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_MinLength);
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_MinLength, value);
	}

	public int MaximumLength
	{
		get => Decoder.GetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_MaxLength);
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_MaxLength, value);
	}

	public bool IsFullAsciiModeEnabled
	{
		// Booleans are stored as integers. Convert.ToBoolean reads any nonzero value as true, and
		// Convert.ToInt32 writes true as 1 and false as 0.
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_FullASCII));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_FullASCII, Convert.ToInt32(value));
	}

	public Checksum IsChecksumEnabled
	{
		// The stored integer is cast straight to Checksum without a range check, so a number that
		// matches no member comes back unchanged.
		get => (Checksum)Decoder.GetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_CheckSum);
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_CheckSum, Convert.ToInt32(value));
	}

	public bool IsAddStartStopCharEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_SendStartStop));
		set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode39.CVCRSPC39_SendStartStop, Convert.ToInt32(value));
	}

	internal Code39(Decoder decoder) : base(decoder, CVCRSymbologies.CVCRS_Code39)
	{
	}

	public Code39 SetMinimumLength(int length)
	{
		MinimumLength = length;
		return this;
	}

	public Code39 SetMaximumLength(int length)
	{
		MaximumLength = length;
		return this;
	}

	public Code39 SetFullAsciiModeEnabled(bool enable)
	{
		IsFullAsciiModeEnabled = enable;
		return this;
	}

	public Code39 SetChecksumEnabled(Checksum value)
	{
		IsChecksumEnabled = value;
		return this;
	}

	public Code39 SetAddStartStopCharEnabled(bool enable)
	{
		IsAddStartStopCharEnabled = enable;
		return this;
	}
}
