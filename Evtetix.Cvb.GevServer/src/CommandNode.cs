using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// An action command
	/// </summary>
	public class CommandNode : ValueNode, IConfigurableCommandNode, IHasValueConfig<IntegerBaseNode, long>
	{
		#region Constructors

		/// <summary>
		/// Initialize a new instance of the <see cref="CommandNode"/> class with the given <see cref="Node.Name"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		public CommandNode(string name)
			: this(ParseName(name), ParseNamespace(name))
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="CommandNode"/> class with the given <paramref name="name"/> and <paramref name="nameSpace"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		/// <param name="nameSpace">The naemspace of the node</param>
		public CommandNode(string name, Namespace nameSpace)
			: this(StringUtilities.UnmanagedStringCall(
				() => GevServerLib.CreateCommandNodeW(EnsureNodeNameOnly(name), nameSpace),
				() => GevServerLib.CreateCommandNode(EnsureNodeNameOnly(name), nameSpace)
					 ))
		{
		}

		internal CommandNode(IntPtr handle)
			: base(handle)
		{
		}
		#endregion

		#region Overrides
		#region Interface IConfigurableNode
		/// <inheritdoc/>
		protected override AccessMode GetAccessMode()
		{
			// Access and cache mode follow the integer configuration that backs the command.
			return NodeExtensions.GetAccessModeOn<IntegerBaseNode, long>(this);
		}

		/// <inheritdoc/>
		protected override CacheMode GetCacheMode()
		{
			return NodeExtensions.GetCacheModeOn<IntegerBaseNode, long>(this);
		}

		/// <inheritdoc/>
		public override bool IsStreamable
		{
			get { return false; }
			set { throw new NotSupportedException("Command nodes cannot be streamed"); }
		}
		#endregion
		#endregion

		#region Properties

		/// <inheritdoc/>
		public bool IsDone
		{
			// This reads the node's boolean value, which is reported as whether the command has
			// finished.
			get { return Native.Call<bool>(this, (IntPtr h, out bool value) => GevServerLib.GetNodeValue(h, out value)); }
		}
		#endregion

		#region Methods

		/// <inheritdoc/>
		public void Execute()
		{
			// Executing writes true to the node; it does not wait for completion.
			Native.Call(this, h => GevServerLib.SetNodeValue(h, true));
		}

		#region Interface IConfigurableCommandNode
		/// <inheritdoc/>
		public TimeSpan PollingTime
		{
			get { return GetPollingTime(); }
			// Unlike the other nodes, a command stores its own polling time rather than borrowing
			// it from a linked node.
			set { NodeExtensions.SetPollingTime(this, value); }
		}
		#endregion

		#region Interface IConfigurableNode
		/// <inheritdoc/>
		protected override TimeSpan GetPollingTime()
		{
			return NodeExtensions.GetPollingTime(this);
		}
		#endregion

		ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableCommandNode.CommandConfig
		{
			get { return CommandConfig.ToVariant<IConfigurableIntegerBaseNode, long>(); }
			set { CommandConfig = value.ToVariant<IntegerBaseNode, long>(); }
		}

		/// <summary>
		/// Returns a <see cref="ValueVariant{TNode, TValue}"/> variant of the configuration of the command
		/// </summary>
		public ValueVariant<IntegerBaseNode, long> CommandConfig
		{
			get
			{
				// CommandConfig is stored in the OnValue info slot, while ValueConfig further down
				// uses the Value slot.
				var interior = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.OnValue);
				if (interior != null)
					return interior;
				return GetInfoAsInteger(GevServerLib.NodeInfo.OnValue);
			}
			set
			{
				// An empty variant is rejected rather than treated as clearing the configuration.
				if (!value.IsSet)
					throw new ArgumentException("No value in variant");
				if (value.IsT1)
					SetInfo(GevServerLib.NodeInfo.OnValue, value.AsT1());
				else
					SetInfo(GevServerLib.NodeInfo.OnValue, value.AsT2());
			}
		}

		ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableCommandNode.ValueConfig
		{
			get { return ValueConfig.ToVariant<IConfigurableIntegerBaseNode, long>(); }
			set { ValueConfig = value.ToVariant<IntegerBaseNode, long>(); }
		}

		/// <inheritdoc cref="IHasValueConfig{TNode, TValue}.ValueConfig"/>
		public ValueVariant<IntegerBaseNode, long> ValueConfig
		{
			get
			{
				var interior = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.Value);
				if (interior != null)
					return interior;
				return GetInfoAsInteger(GevServerLib.NodeInfo.Value);
			}
			set
			{
				if (!value.IsSet)
					throw new ArgumentException("No value in variant");
				if (value.IsT1)
					SetInfo(GevServerLib.NodeInfo.Value, value.AsT1());
				else
					SetInfo(GevServerLib.NodeInfo.Value, value.AsT2());
			}
		}

		/// <summary>
		/// Tries to convert the string to a valid boolean and calls <see cref="Execute"/> if successful
		/// </summary>
		public override void FromString(string value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));
			// Lower-casing is redundant because bool.Parse ignores case; "false" parses without
			// executing, and any other text throws.
			if (bool.Parse(value.ToLower()))
				Execute();
		}

		/// <summary>
		/// Returns whether the command has finished
		/// </summary>
		public override string ToString()
		{
			return IsDone.ToString();
		}
		#endregion
	}
}
