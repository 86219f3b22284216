/*
 * Base class for symbologies that can carry a CC-A, CC-B or CC-C composite component. Each flag is
 * a 0/1 integer stored under its own composite symbology key, whichever derived type sets it. The
 * properties are virtual so that the UPC/EAN types can add a write of their own.
 */
using System;

namespace Evtetix.Cvb.CodeReader.Config;

public abstract class CompositeCodeBase<T> : ConfigBase<T> where T : ConfigBase<T>
{
	public virtual bool IsCCAEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologies.CVCRS_CCA));
		set => Decoder.SetIntProperty(CVCRSymbologies.CVCRS_CCA, Convert.ToInt32(value));
	}

	public virtual bool IsCCBEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologies.CVCRS_CCB));
		set => Decoder.SetIntProperty(CVCRSymbologies.CVCRS_CCB, Convert.ToInt32(value));
	}

	public virtual bool IsCCCEnabled
	{
		get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologies.CVCRS_CCC));
		set => Decoder.SetIntProperty(CVCRSymbologies.CVCRS_CCC, Convert.ToInt32(value));
	}

	internal CompositeCodeBase(Decoder decoder, CVCRSymbologies enableDefinition) :
		base(decoder, enableDefinition)
	{
	}

	/// <summary>
	/// These return CompositeCodeBase&lt;T&gt; rather than T, so a chain that continues after this
	/// call sees only the members of this base class.
	/// </summary>
	public CompositeCodeBase<T> SetCCAEnabled(bool enable)
	{
		IsCCAEnabled = enable;
		return this;
	}

	public CompositeCodeBase<T> SetCCBEnabled(bool enable)
	{
		IsCCBEnabled = enable;
		return this;
	}

	public CompositeCodeBase<T> SetCCCEnabled(bool enable)
	{
		IsCCCEnabled = enable;
		return this;
	}
}
