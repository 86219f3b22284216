using Evtetix.Cvb.GenApi;
using System;
using System.Linq;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// This is an abstract base class for nodes that represent floating point values
	/// </summary>
	public abstract class FloatBaseNode : SelectorNode, IConfigurableFloatBaseNode
	{
		/// <summary>
		/// A constructor used by derived classes
		/// </summary>
		internal FloatBaseNode(IntPtr handle)
			: base(handle)
		{ }

		/// <summary>
		/// The smallest change this node can represent
		/// </summary>
		public double Increment
		{
			get { return GetInfoAsFloat(GevServerLib.NodeInfo.Increment); }
		}

		/// <summary>
		/// The largest value this node can represent
		/// </summary>
		public double Max
		{
			get { return GetInfoAsFloat(GevServerLib.NodeInfo.Max); }
		}

		/// <summary>
		/// The smallest value this node can represent
		/// </summary>
		public double Min
		{
			get { return GetInfoAsFloat(GevServerLib.NodeInfo.Min); }
		}

		/// <summary>
		/// Represents the type of value reflected by the value of this float
		/// </summary>
		public NumberRepresentation Representation
		{
			// The info is fetched as a long and narrowed to int, then cast to the enum; the setter
			// writes it back as int.
			get { return (NumberRepresentation)(int)GetInfoAsInteger(GevServerLib.NodeInfo.NumberRepresentation); }
			set { SetInfo(GevServerLib.NodeInfo.NumberRepresentation, (int)value); }
		}

		/// <summary>
		/// The value of this float node
		/// </summary>
		public double Value
		{
			get { return Native.Call<double>(this, (IntPtr h, out double value) => GevServerLib.GetNodeValue(h, out value)); }
			set { Native.Call(this, h => GevServerLib.SetNodeValue(h, value)); }
		}

		/// <summary>
		/// Gets the measurement unit this node represents
		/// </summary>
		public string Unit
		{
			// Unit uses a string info query directly instead of the GetInfoAsString helper used
			// elsewhere.
			get { return Native.Call<string>(this, (IntPtr handle, out string value) => GevServerLib.GetNodeInfo(handle, GevServerLib.NodeInfo.Unit, out value)); }
			set { Native.Call(this, h => GevServerLib.SetNodeInfo(h, GevServerLib.NodeInfo.Unit, value)); }
		}

		/// <summary>
		/// Tries to parse <paramref name="value"/> into a double and assigns it to <see cref="Value"/> if successful
		/// </summary>
		public override void FromString(string value)
		{
			// double.Parse uses the current culture, so "1.5" may fail or parse differently under
			// a comma-decimal locale; null throws.
			Value = double.Parse(value);
		}

		/// <summary>
		/// Returns the value of <see cref="Value"/>
		/// </summary>
		public override string ToString()
		{
			// This formats with the current culture, so FromString(ToString()) round-trips only
			// within the same culture.
			return Value.ToString();
		}
	}
}
