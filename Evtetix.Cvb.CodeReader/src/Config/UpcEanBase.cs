/*
 * Holds the options shared by UpcA, UpcE, Ean8 and Ean13. Each derived class passes its own
 * property keys to the constructor, and the shared properties read and write the decoder through
 * those keys. Supplement selection spans two decoder flags, one for 2 digits and one for 5 digits,
 * which SupplementalCode folds into one enum value and splits back out. The fluent setters return
 * the derived type T.
 */
using System;

namespace Evtetix.Cvb.CodeReader.Config;

public abstract class UpcEanBase<T> : CompositeCodeBase<T> where T : CompositeCodeBase<T>
{
	/// <summary>
	/// The keys are stored as Enum because each derived type supplies them from its own enum type.
	/// </summary>
	private readonly Enum _propertySupplemental2Digits;
	private readonly Enum _propertySupplemental5Digits;
	private readonly Enum _propertySupplementalRequired;
	private readonly Enum _propertySupplementalAddSpace;
	private readonly Enum _propertyStripChar;

	internal UpcEanBase(Decoder decoder, CVCRSymbologies enableDefinition, Enum propertySupplemental2Digits,
		Enum propertySupplemental5Digits, Enum propertySupplementalRequired,
		Enum propertySupplementalAddSpace, Enum propertyStripChar) : base(decoder, enableDefinition)
	{
		_propertySupplemental2Digits = propertySupplemental2Digits;
		_propertySupplemental5Digits = propertySupplemental5Digits;
		_propertySupplementalRequired = propertySupplementalRequired;
		_propertySupplementalAddSpace = propertySupplementalAddSpace;
		_propertyStripChar = propertyStripChar;
	}

	public bool IsStripCheckDigitEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(_propertyStripChar));
		set => Decoder.SetIntProperty(_propertyStripChar, Convert.ToInt32(value));
	}

	public bool IsAddSpaceEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(_propertySupplementalAddSpace));
		set => Decoder.SetIntProperty(_propertySupplementalAddSpace, Convert.ToInt32(value));
	}

	public bool IsSupplementalRequiredEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(_propertySupplementalRequired));
		set => Decoder.SetIntProperty(_propertySupplementalRequired, Convert.ToInt32(value));
	}

	public SupplementalCode SupplementalCode
	{
		get
		{
			bool supplement2digits = Convert.ToBoolean(Decoder.GetIntProperty(_propertySupplemental2Digits));
			bool supplement5digits = Convert.ToBoolean(Decoder.GetIntProperty(_propertySupplemental5Digits));

			SupplementalCode supplementalCode = SupplementalCode.None;
			// Both flags set gives SupplementAll, one flag set gives its own member, and neither
			// gives None. For example, a 2-digit flag of 1 and a 5-digit flag of 0 gives
			// Supplement2digits.
			if (supplement2digits && supplement5digits)
			{
				supplementalCode = SupplementalCode.SupplementAll;
			}
			else if (supplement2digits)
			{
				supplementalCode = SupplementalCode.Supplement2digits;
			}
			else if (supplement5digits)
			{
				supplementalCode = SupplementalCode.Supplement5digits;
			}

			return supplementalCode;
		}
		set
		{
			bool sup2TMP;
			bool sup5TMP;

			switch (value)
			{
				case SupplementalCode.None:
					sup2TMP = false;
					sup5TMP = false;
					break;

				case SupplementalCode.Supplement2digits:
					sup2TMP = true;
					sup5TMP = false;
					break;

				case SupplementalCode.Supplement5digits:
					sup2TMP = false;
					sup5TMP = true;
					break;

				case SupplementalCode.SupplementAll:
					sup2TMP = true;
					sup5TMP = true;
					break;

				// Any other value, such as an integer cast to the enum, throws before either flag
				// is written, so the decoder keeps its previous settings.
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}

			Decoder.SetIntProperty(_propertySupplemental2Digits, Convert.ToInt32(sup2TMP));
			Decoder.SetIntProperty(_propertySupplemental5Digits, Convert.ToInt32(sup5TMP));
		}
	}

	/// <summary>
	/// Writes the two supplement flags first, then required, then add-space. With the defaults,
	/// SetSupplemental(SupplementalCode.Supplement5digits) turns 2-digit off, turns 5-digit on,
	/// clears required and enables the space.
	/// </summary>
	public T SetSupplemental(SupplementalCode supplement, bool required = false, bool addSpace = true)
	{
		SupplementalCode = supplement;
		IsSupplementalRequiredEnabled = required;
		IsAddSpaceEnabled = addSpace;
		// The as-cast yields the derived instance because each derived class shown passes its own
		// type as T.
		return this as T;
	}

	public SupplementalCode GetSupplemental()
	{
		return SupplementalCode;
	}

	public T SetStripCheckDigitEnabled(bool enabled)
	{
		IsStripCheckDigitEnabled = enabled;
		return this as T;
	}
}
