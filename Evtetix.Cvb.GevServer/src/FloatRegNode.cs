/*
 * Wraps a register-backed float node whose address nodes and invalidator nodes are kept in two
 * collections mirroring native node lists. The collections are created with the node and refreshed
 * whenever the node is attached to a node map. They are disposed with the node, after which their
 * getters throw ObjectDisposedException. Access mode, cache mode and polling time are re-exposed
 * with setters, and their getters route through the overridden Get* methods, which read through
 * NodeExtensions.
 */
namespace Evtetix.Cvb.GevServer
{
    using Evtetix.Cvb.GenApi;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Wraps node accessible by GevServer genapi.
    /// </summary>
    public class FloatRegNode : FloatBaseNode, IConfigurableFloatRegNode
    {
        /// <summary>
        /// Mirrors the native Addresses list; it is null after disposal, which is why AddressNodes
        /// checks IsDisposed before returning it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeCollection<IntegerBaseNode> _addressNodes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeCollection<Node> _invalidatorNodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatRegNode"/> class from a <see cref="GevServerLib"/> handle.
        /// </summary>
        /// <param name="handle">The native handle.</param>
        internal FloatRegNode(IntPtr handle)
            : base(handle)
        {
            // Both collections are bound to this node and a native list id, and must exist before
            // NodeMap is assigned, because its setter refreshes them.
            _addressNodes = new NodeCollection<IntegerBaseNode>(this, GevServerLib.NodeList.Addresses);
            _invalidatorNodes = new NodeCollection<Node>(this, GevServerLib.NodeList.Invalidator);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The IsDisposed guard keeps the collections from being disposed again once the
                // node counts as disposed; base cleanup runs either way.
                if (!IsDisposed)
                {
                    _addressNodes.Dispose();
                    _addressNodes = null;

                    _invalidatorNodes.Dispose();
                    _invalidatorNodes = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc/>
        public override NodeMap NodeMap
        {
            get => base.NodeMap;
            internal set
            {
                // The base map is assigned first, so both collections refresh against the new map
                // rather than the previous one.
                base.NodeMap = value;
                _addressNodes.UpdateCollection();
                _invalidatorNodes.UpdateCollection();
            }
        }

        /// <seealso cref="P:IConfigurableRegisterNode.AccessMode"/>
        public new AccessMode AccessMode
        {
            // The new modifier hides the inherited property to add a setter; reads still go
            // through the overridden GetAccessMode.
            get => GetAccessMode();
            set => this.SetAccessMode(value);
        }

        /// <inheritdoc />
        protected override AccessMode GetAccessMode()
        {
            return NodeExtensions.GetAccessMode(this);
        }

        /// <seealso cref="P:IRegisterNode.Address"/>
        public long Address => this.GetAddress();

        /// <summary>
        /// Builds a fresh wrapper over the same collection on every access, presenting it with the
        /// interface element type.
        /// </summary>
        ICollection<IConfigurableIntegerBaseNode> IConfigurableRegisterNode.AddressNodes => new CollectionWrapper<IConfigurableIntegerBaseNode, IntegerBaseNode>(AddressNodes);

        /// <seealso cref="P:IRegisterNode.AddressNodes"/>
        public ICollection<IntegerBaseNode> AddressNodes
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                return _addressNodes;
            }
        }

        /// <seealso cref="P:IRegisterNode.CacheMode"/>
        public new CacheMode CacheMode
        {
            get => GetCacheMode();
            set => this.SetCacheMode(value);
        }

        /// <inheritdoc />
        protected override CacheMode GetCacheMode()
        {
            return NodeExtensions.GetCacheMode(this);
        }

        ICollection<IConfigurableNode> IConfigurableRegisterNode.InvalidatorNodes => new CollectionWrapper<IConfigurableNode, Node>(InvalidatorNodes);

        /// <seealso cref="P:IRegisterNode.InvalidatorNodes"/>
        public ICollection<Node> InvalidatorNodes
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                return _invalidatorNodes;
            }
        }

        /// <seealso cref="P:IRegisterNode.IsSigned"/>
        public bool IsSigned
        {
            // Stored as an integer info entry: true is written as 1, and any non-zero value reads
            // back as true.
            get => GetInfoAsInteger(GevServerLib.NodeInfo.Sign) != 0;
            set => SetInfo(GevServerLib.NodeInfo.Sign, value ? 1L : 0L);
        }

        /// <seealso cref="P:IRegisterNode.Length"/>
        public long Length => this.GetLength();

        /// <seealso cref="P:IRegisterNode.PollingTime"/>
        public new TimeSpan PollingTime
        {
            get => GetPollingTime();
            set => this.SetPollingTime(value);
        }

        /// <inheritdoc/>
        protected override TimeSpan GetPollingTime()
        {
            return NodeExtensions.GetPollingTime(this);
        }
    }
}
