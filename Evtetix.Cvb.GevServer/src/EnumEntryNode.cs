using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// <see cref="Node"/> that represents one entry in an <see cref="EnumerationNode"/>
	/// </summary>
	public class EnumEntryNode : ValueNode, IConfigurableEnumEntryNode
	{
		#region Constructors

		/// <summary>
		/// Initialize a new instance of the <see cref="EnumEntryNode"/> class with the given <see cref="Node.Name"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		public EnumEntryNode(string name)
			: this(ParseName(name), ParseNamespace(name))
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="EnumEntryNode"/> class with the given <paramref name="name"/> and <paramref name="nameSpace"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		/// <param name="nameSpace">The naemspace of the node</param>
		public EnumEntryNode(string name, Namespace nameSpace)
			: this(StringUtilities.UnmanagedStringCall(
				() => GevServerLib.CreateEnumEntryNodeW(EnsureNodeNameOnly(name), nameSpace),
				() => GevServerLib.CreateEnumEntryNode(EnsureNodeNameOnly(name), nameSpace)
					 ))
		{
		}

		internal EnumEntryNode(IntPtr handle)
			: base(handle)
		{
		}
		#endregion

		#region Overrides
		#region Interface IConfigurableNode
		/// <inheritdoc/>
		protected override AccessMode GetAccessMode()
		{
			//EnumEntries are only for information, can't be configured by the user
			return AccessMode.ReadOnly;
		}

		/// <inheritdoc/>
		protected override CacheMode GetCacheMode()
		{
			//There is never anything to cache
			return CacheMode.WriteThrough;
		}

		/// <inheritdoc/>
		public override bool IsStreamable
		{
			get { return false; }
			set { throw new NotSupportedException("EnumEntry nodes cannot be streamed"); }
		}

		/// <inheritdoc/>
		protected override TimeSpan GetPollingTime()
		{
			//The value of this node keeps always the same
			return TimeSpan.Zero;
		}
		#endregion
		#endregion

		#region Properties

		/// <summary>
		/// The <see cref="NumericValue">numeric value</see> of this entry
		/// </summary>
		public long NumericValue
		{
			// NumericValue and SymbolicValue both use the Value info slot, read as an integer or
			// as a string.
			get { return GetInfoAsInteger(GevServerLib.NodeInfo.Value); }
			set { SetInfo(GevServerLib.NodeInfo.Value, value); }
		}

		/// <summary>
		/// The <see cref="ValueNode.Name">symbolic value name</see> of this entry
		/// </summary>
		public string SymbolicValue
		{
			// This returns the symbolic name string that ToString returns as well.
			get { return GetInfoAsString(GevServerLib.NodeInfo.Value); }
			set { SetInfo(GevServerLib.NodeInfo.Value, value); }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Throws a <see cref="NotSupportedException"/> because <see cref="SymbolicValue"/> cannot be set like this and
		/// because string setting isn't supported yet at all
		/// </summary>
		public override void FromString(string value)
		{
			// This always throws, so an entry cannot be selected or renamed through its string
			// form.
			throw new NotSupportedException("Symbolic values cannot be set as value");
		}

		/// <summary>
		/// Returns the value of <see cref="SymbolicValue"/>
		/// </summary>
		public override string ToString()
		{
			return SymbolicValue;
		}
		#endregion
	}
}
