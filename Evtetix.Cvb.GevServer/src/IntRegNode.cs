namespace Evtetix.Cvb.GevServer
{
    using Cvb.GenApi;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>* 
    /// Type: IntReg node
    /// <P>
    /// Interface: IRegister
    /// A register has an address and a length defined by the device. This address can be relative or 
    /// absolute and can be stored in an <see cref="IntegerNode"/> or <see cref="IntSwissKnifeNode"/>.
    /// </P>
    /// <P>
    /// Interface: IInteger
    /// An integer node describes the sign (specified via a "Sign" element with the value "signed" or 
    /// "unsigned") and the endianness (specified via an "Endianness" element with the value "LittleEndian" or "BigEndian")
    /// </P>
    /// </summary>
    public class IntRegNode : IntegerBaseNode, IConfigurableIntRegNode
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeCollection<IntegerBaseNode> _addressNodes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeCollection<Node> _invalidatorNodes;

        /// <summary>
        /// Both collections are built here; they fill themselves only if a node map is already
        /// attached.
        /// </summary>
        internal IntRegNode(IntPtr handle)
            : base(handle)
        {
            _addressNodes = new NodeCollection<IntegerBaseNode>(this, GevServerLib.NodeList.Addresses);
            _invalidatorNodes = new NodeCollection<Node>(this, GevServerLib.NodeList.Invalidator);
        }

        protected override void Dispose(bool disposing)
        {
            // Collections are released only once and only on explicit disposal; the finalizer path
            // leaves them for their own finalizers.
            if (disposing && !IsDisposed)
            {
                _addressNodes.Dispose();
                _addressNodes = null;

                _invalidatorNodes.Dispose();
                _invalidatorNodes = null;
            }

            base.Dispose(disposing);
        }

        public override NodeMap NodeMap
        {
            get => base.NodeMap;
            internal set
            {
                // The base map must be set first, because the collections resolve child names
                // through the parent's node map.
                base.NodeMap = value;
                _addressNodes.UpdateCollection();
                _invalidatorNodes.UpdateCollection();
            }
        }
        public AccessMode AccessMode
        {
            get => GetAccessMode();
            set => this.SetAccessMode(value);
        }
        /// <summary>Gets the current access mode of the node.</summary>
        protected override AccessMode GetAccessMode() => NodeExtensions.GetAccessMode(this);
        /// <summary>Gets the address of the register pointing to it's value.</summary>
        public long Address => this.GetAddress();
        /// <summary>
        /// Each call returns a new wrapper over the same live collection, so changes through it
        /// reach the native node.
        /// </summary>
        ICollection<IConfigurableIntegerBaseNode> IConfigurableRegisterNode.AddressNodes => new CollectionWrapper<IConfigurableIntegerBaseNode, IntegerBaseNode>(AddressNodes);
        public ICollection<IntegerBaseNode> AddressNodes
        {
            get
            {
                // Access after disposal throws because the field has been set to null.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                return _addressNodes;
            }
        }
        public CacheMode CacheMode
        {
            get => GetCacheMode();
            set => this.SetCacheMode(value);
        }
        /// <summary>Gets the current cache mode of the node.</summary>
        protected override CacheMode GetCacheMode() => NodeExtensions.GetCacheMode(this);
        ICollection<IConfigurableNode> IConfigurableRegisterNode.InvalidatorNodes => new CollectionWrapper<IConfigurableNode, Node>(InvalidatorNodes);
        public ICollection<Node> InvalidatorNodes
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                return _invalidatorNodes;
            }
        }
        public bool IsSigned
        {
            // Any nonzero native value counts as signed; writing stores exactly 1 or 0.
            get => GetInfoAsInteger(GevServerLib.NodeInfo.Sign) != 0;
            set => SetInfo(GevServerLib.NodeInfo.Sign, value ? 1L : 0L);
        }
        /// <summary>Gets the length of the register in bytes.</summary>
        public long Length => this.GetLength();
        public TimeSpan PollingTime
        {
            get => GetPollingTime();
            set => this.SetPollingTime(value);
        }
        /// <summary>Gets the current polling time of the node.</summary>
        protected override TimeSpan GetPollingTime() => NodeExtensions.GetPollingTime(this);
    }
}
