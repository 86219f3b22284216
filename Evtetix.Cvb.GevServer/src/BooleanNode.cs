using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// Converter node that converts <see cref="IntegerBaseNode"/> <see cref="OffValue"/> and <see cref="OnValue"/> integer values to a true/false Boolean value
	/// </summary>
	public class BooleanNode : ValueNode, IConfigurableBooleanNode, IHasValueConfig<IntegerBaseNode, long>
	{
		#region Constructors

		/// <summary>
		/// Initialize a new instance of the <see cref="BooleanNode"/> class with the given <see cref="Node.Name"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		public BooleanNode(string name)
			: this(ParseName(name), ParseNamespace(name))
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="BooleanNode"/> class with the given <paramref name="name"/> and <paramref name="nameSpace"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		/// <param name="nameSpace">The naemspace of the node</param>
		public BooleanNode(string name, Namespace nameSpace)
			: this(StringUtilities.UnmanagedStringCall(
				() => GevServerLib.CreateBooleanNodeW(EnsureNodeNameOnly(name), nameSpace),
				() => GevServerLib.CreateBooleanNode(EnsureNodeNameOnly(name), nameSpace)
					 ))
		{
		}

		internal BooleanNode(IntPtr handle)
			: base(handle)
		{
		}
		#endregion

		#region Overrides

		#region Interface IConfigurableNode
		/// <inheritdoc/>
		protected override AccessMode GetAccessMode()
		{
			// Access mode is not stored on the boolean node itself but taken from the integer node
			// it converts, through the IntegerBaseNode/long value configuration.
			return NodeExtensions.GetAccessModeOn<IntegerBaseNode, long>(this);
		}

		/// <inheritdoc/>
		protected override CacheMode GetCacheMode()
		{
			// Cache mode comes from the underlying integer configuration, so this node caches
			// exactly as its source does.
			return NodeExtensions.GetCacheModeOn<IntegerBaseNode, long>(this);
		}

		/// <inheritdoc/>
		protected override TimeSpan GetPollingTime()
		{
			// Polling time comes from the underlying integer configuration as well.
			return NodeExtensions.GetPollingTimeOn<IntegerBaseNode, long>(this);
		}
		#endregion
		#endregion

		#region Properties

		/// <inheritdoc/>
		public long OffValue
		{
			get { return GetInfoAsInteger(GevServerLib.NodeInfo.OffValue); }
			set { SetInfo(GevServerLib.NodeInfo.OffValue, value); }
		}

		/// <inheritdoc/>
		public long OnValue
		{
			get { return GetInfoAsInteger(GevServerLib.NodeInfo.OnValue); }
			set { SetInfo(GevServerLib.NodeInfo.OnValue, value); }
		}

		/// <inheritdoc/>
		public bool Value
		{
			get { return Native.Call<bool>(this, (IntPtr h, out bool value) => GevServerLib.GetNodeValue(h, out value)); }
			set { Native.Call(this, h => GevServerLib.SetNodeValue(h, value)); }
		}

		ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableBooleanNode.ValueConfig
		{
			get { return ValueConfig.ToVariant<IConfigurableIntegerBaseNode, long>(); }
			set { ValueConfig = value.ToVariant<IntegerBaseNode, long>(); }
		}

		/// <inheritdoc cref="IHasValueConfig{TNode, TValue}.ValueConfig"/>
		public ValueVariant<IntegerBaseNode, long> ValueConfig
		{
			get
			{
				// A linked integer node takes priority; only without one does the getter fall back
				// to a plain number.
				var interior = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.Value);
				if (interior != null)
					return interior;
				// Without a linked node, the fallback reports the integer matching the current
				// state, e.g. Value true with OnValue 1 gives 1.
				return Value ? OnValue : OffValue;
			}
			set
			{
				// An empty variant is rejected, so the value source is never cleared through this
				// setter.
				if (!value.IsSet)
					throw new ArgumentException("No value in variant");
				if (value.IsT1)
					SetInfo(GevServerLib.NodeInfo.Value, value.AsT1());
				else
					SetInfo(GevServerLib.NodeInfo.Value, value.AsT2());
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Set <see cref="Value"/> using a Boolean value
		/// </summary>
		public override void FromString(string value)
		{
			// bool.Parse accepts only "True" or "False" in any case and throws on null or other
			// text such as "1".
			Value = bool.Parse(value);
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return Value.ToString();
		}
		#endregion
	}
}
