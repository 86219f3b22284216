using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// A group or container of related <see cref="Node"/> objects
	/// </summary>
	public class CategoryNode : ValueNode, IConfigurableCategoryNode
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly NodeCollection<Node> _nodes;
		#endregion

		#region Constructors

		/// <summary>
		/// Initialize a new instance of the <see cref="CategoryNode"/> class with the given <see cref="Node.Name"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		public CategoryNode(string name)
			: this(ParseName(name), ParseNamespace(name))
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="CategoryNode"/> class with the given <paramref name="name"/> and <paramref name="nameSpace"/>
		/// </summary>
		/// <param name="name">The name of the node</param>
		/// <param name="nameSpace">The naemspace of the node</param>
		public CategoryNode(string name, Namespace nameSpace)
			: this(StringUtilities.UnmanagedStringCall(
				() => GevServerLib.CreateCategoryNodeW(EnsureNodeNameOnly(name), nameSpace),
				() => GevServerLib.CreateCategoryNode(EnsureNodeNameOnly(name), nameSpace)
					 ))
		{
		}

		internal CategoryNode(IntPtr handle)
			: base(handle)
		{
			// Children are read from the native child list of this node, so the collection mirrors
			// the native category.
			_nodes = new NodeCollection<Node>(this, GevServerLib.NodeList.Child);
		}
		#endregion

		#region Overrides

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			// The owned collection is disposed only on an explicit Dispose, not from a finalizer.
			if (disposing)
				_nodes.Dispose();
			base.Dispose(disposing);
		}

		#region Interface IConfigurableNode
		/// <inheritdoc/>
		public override NodeMap NodeMap
		{
			get { return base.NodeMap; }

			internal set
			{
				base.NodeMap = value;
				// The child list is refreshed after the map changes so wrappers resolve against
				// the new map.
				_nodes.UpdateCollection();
			}
		}
		#endregion
		#region Interface IConfigurableNode
		/// <inheritdoc/>
		protected override AccessMode GetAccessMode()
		{
			//Category nodes can't be written, they are for information
			return AccessMode.ReadOnly;
		}

		/// <inheritdoc/>
		protected override CacheMode GetCacheMode()
		{
			//There is never anything to cache
			return CacheMode.WriteThrough;
		}

		/// <inheritdoc/>
		protected override TimeSpan GetPollingTime()
		{
			//The value of this node structure node always remains the same once created
			return TimeSpan.Zero;
		}

		/// <inheritdoc/>
		public override bool IsStreamable
		{
			get { return false; }
			// Streaming is fixed to false, so any attempt to set it throws instead of being
			// ignored.
			set { throw new NotSupportedException("Category nodes cannot be streamed"); }
		}
		#endregion
		#endregion

		#region Properties
		#region Interface ICategoryNode
		IEnumerable<INode> ICategoryNode.Nodes { get { return Nodes; } }
		#endregion
		#region Interface IConfigurableCategoryNode
		/// <summary>
		/// A new wrapper is created on each access; it writes through to the same underlying
		/// collection.
		/// </summary>
		ICollection<IConfigurableNode> IConfigurableCategoryNode.Nodes => new CollectionWrapper<IConfigurableNode, Node>(Nodes);
		#endregion

		/// <summary>
		/// Specifies the nodes in this category
		/// </summary>
		public ICollection<Node> Nodes
		{
			get
			{
				// Access after disposal throws instead of returning a collection whose native
				// handles are gone.
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);
				return _nodes;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Always throws a <see cref="NotSupportedException"/> as this operation is not supported
		/// </summary>
		public override void FromString(string value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// If set, returns the value in <see cref="Node.AliasNode"/>, othwerise an empty string
		/// </summary>
		public override string ToString()
		{
			// Without an alias node this returns an empty string, never null.
			return AliasNode?.ToString() ?? string.Empty;
		}
		#endregion
	}
}
