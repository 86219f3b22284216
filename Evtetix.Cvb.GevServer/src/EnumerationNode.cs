using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// A matrix of several <see cref="EnumEntryNode"/> objects from which only one at a time is selected as current value
	/// </summary>
	public class EnumerationNode : SelectorNode, IConfigurableEnumerationNode, IHasValueConfig<IntegerBaseNode, long>
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NodeCollection<EnumEntryNode> _entries;
		#endregion

		#region Constructors

		/// <summary>
		/// Initialize a new instance of the <see cref="EnumerationNode"/> class with the given <see cref="Node.Name"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		public EnumerationNode(string name)
			: this(ParseName(name), ParseNamespace(name))
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="EnumerationNode"/> class with the given <paramref name="name"/> and <paramref name="nameSpace"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		/// <param name="nameSpace">The naemspace of the node</param>
		public EnumerationNode(string name, Namespace nameSpace)
			: this(StringUtilities.UnmanagedStringCall(
				() => GevServerLib.CreateEnumerationNodeW(EnsureNodeNameOnly(name), nameSpace),
				() => GevServerLib.CreateEnumerationNode(EnsureNodeNameOnly(name), nameSpace)
					 ))
		{
		}

		internal EnumerationNode(IntPtr handle)
			: base(handle)
		{
			// Entries come from the native child list of this node.
			_entries = new NodeCollection<EnumEntryNode>(this, GevServerLib.NodeList.Child);
		}
		#endregion

		#region Overrides

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			// The IsDisposed check keeps a second Dispose from touching the nulled collection.
			if (disposing && !IsDisposed)
			{
				_entries.Dispose();
				// The field is nulled so the Entries getter cannot return a disposed collection;
				// it throws because of the check below.
				_entries = null;
			}
			base.Dispose(disposing);
		}

		#region Interface IConfigurableNode
		/// <inheritdoc/>
		protected override AccessMode GetAccessMode()
		{
			return NodeExtensions.GetAccessModeOn<IntegerBaseNode, long>(this);
		}

		/// <inheritdoc/>
		protected override CacheMode GetCacheMode()
		{
			return NodeExtensions.GetCacheModeOn<IntegerBaseNode, long>(this);
		}

		/// <inheritdoc/>
		protected override TimeSpan GetPollingTime()
		{
			return NodeExtensions.GetPollingTimeOn<IntegerBaseNode, long>(this);
		}

		/// <inheritdoc/>
		public override NodeMap NodeMap
		{
			get { return base.NodeMap; }

			internal set
			{
				base.NodeMap = value;
				// The entries are refreshed after a map change so they resolve against the new
				// map.
				_entries.UpdateCollection();
			}
		}
		#endregion
		#endregion

		#region Properties

		#region Interface IEnumerationNode
		IEnumerable<IEnumEntryNode> IEnumerationNode.Entries => Entries;
		#endregion
		#region Interface IConfigurableEnumerationNode
		/// <summary>
		/// A new wrapper is made on each call, but its writes go to the same entry collection.
		/// </summary>
		ICollection<IConfigurableEnumEntryNode> IConfigurableEnumerationNode.Entries => new CollectionWrapper<IConfigurableEnumEntryNode, EnumEntryNode>(Entries);
		#endregion

		/// <inheritdoc/>
		public ICollection<EnumEntryNode> Entries
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);
				return _entries;
			}
		}

		ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableEnumerationNode.ValueConfig
		{
			get { return ValueConfig.ToVariant<IConfigurableIntegerBaseNode, long>(); }
			set { ValueConfig = value.ToVariant<IntegerBaseNode, long>(); }
		}

		/// <inheritdoc cref="IHasValueConfig{TNode, TValue}.ValueConfig"/>
		public virtual ValueVariant<IntegerBaseNode, long> ValueConfig
		{
			get
			{
				// A linked integer node takes priority; without one, the current numeric value is
				// read from the node itself.
				var interior = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.Value);
				if (interior != null)
					return interior;

				return Native.Call<long>(this, (IntPtr h, out long intValue) => GevServerLib.GetNodeValue(h, out intValue));
			}
			set
			{
				if (!value.IsSet)
					throw new ArgumentException("No value in variant");
				// A linked node is stored as configuration, but a plain number is written as the
				// current value instead.
				if (value.IsT1)
				{
					SetInfo(GevServerLib.NodeInfo.Value, value.AsT1());
					return;
				}

				Native.Call(this, h => GevServerLib.SetNodeValue(h, value.AsT2()));
			}
		}

		/// <summary>
		/// Reads/Writes the current symbolic value of this selector
		/// </summary>
		public string Value
		{
			// The symbolic value is read from the native node, not computed from the entries
			// collection.
			get { return Native.Call<string>(this, (IntPtr h, out string value) => GevServerLib.GetNodeValue(h, out value)); }
			set
			{
				// The wide-string native call is used where available, with the narrow one as
				// fallback, so non-ASCII names reach the native side.
				Native.Call(this, h => StringUtilities.UnmanagedStringCall(
								() => GevServerLib.SetNodeValueW(h, value),
								() => GevServerLib.SetNodeValue(h, value)));
			}
		}

		/// <inheritdoc/>
		public long NumericValue
		{
			// NumericValue is read-only here; a numeric selection is changed through ValueConfig
			// with a plain number.
			get { return GetInfoAsInteger(GevServerLib.NodeInfo.Value); }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Sets <see cref="Value"/>
		/// </summary>
		public override void FromString(string value)
		{
			Value = value;
		}

		/// <summary>
		/// Returns <see cref="Value"/>
		/// </summary>
		public override string ToString()
		{
			return Value;
		}
		#endregion
	}
}
