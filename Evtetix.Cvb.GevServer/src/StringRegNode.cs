using System;
using System.Collections.Generic;
using System.Diagnostics;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Represents a node whose values are collected from a register and converted into a
    /// string value.
    /// </summary>
    public class StringRegNode : StringNode, IConfigurableRegisterNode
    {
        /// <summary>
        /// The collections are hidden from the debugger so that inspecting the node does not query
        /// native lists.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeCollection<IntegerBaseNode> _addressNodes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeCollection<Node> _invalidatorNodes;

        /// <summary>
        /// Internal common initializing constructor.
        /// </summary>
        internal StringRegNode(IntPtr handle) : base(handle)
        {
            // Both collections are bound to this node's native lists at construction and stay
            // valid until Dispose sets them to null.
            _addressNodes = new NodeCollection<IntegerBaseNode>(this, GevServerLib.NodeList.Addresses);
            _invalidatorNodes = new NodeCollection<Node>(this, GevServerLib.NodeList.Invalidator);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">True to release managed and unmanaged resources, false to release only unmanaged.</param>
        protected override void Dispose(bool disposing)
        {
            // The collections are released only once, and only on explicit disposal; the base
            // release runs in every case.
            if (disposing && !IsDisposed)
            {
                _addressNodes.Dispose();
                _addressNodes = null;
                _invalidatorNodes.Dispose();
                _invalidatorNodes = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the <see cref="NodeMap"/> that owns this node.
        /// </summary>
        public override NodeMap NodeMap
        {
            get
            {
                return base.NodeMap;
            }

            // Attaching the node to another map requires the collections to be refreshed, because
            // their content depends on the owning map.
            internal set
            {
                base.NodeMap = value;
                // update collections
                _addressNodes.UpdateCollection();
                // This refresh must run after base.NodeMap is set so that it sees the new map.
                _invalidatorNodes.UpdateCollection();
            }
        }

        /// <summary>
        /// Gets or sets the access mode of the register node.
        /// </summary>
        public AccessMode AccessMode
        {
            get
            {
                return GetAccessMode();
            }
            set
            {
                this.SetAccessMode(value);
            }
        }

        /// <summary>
        /// Register nodes take the access mode from their own native setting instead of the shared
        /// helper used by StringNode.
        /// </summary>
        protected override AccessMode GetAccessMode()
        {
            return NodeExtensions.GetAccessMode(this);
        }

        /// <exception cref="GenericException">Cvb function error.</exception>
        /// <remarks>Generated wrapper for GevServerLib function RegisterNodeGetAddress</remarks>
        /// <summary>
        /// Gets the address of this node.
        /// </summary>
        public long Address
        {
            get
            {
                return this.GetAddress();
            }
        }

        /// <summary>
        /// Returns a new wrapper on every access; it views the same underlying collection and is
        /// not a copy.
        /// </summary>
        ICollection<IConfigurableIntegerBaseNode> IConfigurableRegisterNode.AddressNodes
        {
            get
            {
                return new CollectionWrapper<IConfigurableIntegerBaseNode, IntegerBaseNode>(AddressNodes);
            }
        }

        /// <summary>
        /// Gets a collection of integer nodes holding address values.
        /// </summary>
        public ICollection<IntegerBaseNode> AddressNodes
        {
            get
            {
                // The field is null after disposal, so the check turns what would be a null
                // reference into ObjectDisposedException.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                return _addressNodes;
            }
        }

        /// <summary>
        /// Gets or sets the cache mode of the register node.
        /// </summary>
        public CacheMode CacheMode
        {
            get
            {
                return GetCacheMode();
            }
            set
            {
                this.SetCacheMode(value);
            }
        }

        /// <summary>
        /// Register nodes take the cache mode from their own native setting.
        /// </summary>
        protected override CacheMode GetCacheMode()
        {
            return NodeExtensions.GetCacheMode(this);
        }

        ICollection<IConfigurableNode> IConfigurableRegisterNode.InvalidatorNodes
        {
            get
            {
                return new CollectionWrapper<IConfigurableNode, Node>(InvalidatorNodes);
            }
        }

        /// <summary>
        /// Gets a collection of selector nodes. If at least one of the
        /// nodes referenced modifies its value, this node becomes invalid.
        /// </summary>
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

        /// <exception cref="GenericException">Cvb function error.</exception>
        /// <remarks>Generated wrapper for GevServerLib function RegisterNodeGetLength</remarks>
        /// <summary>
        /// Gets the length of the register buffer.
        /// </summary>
        public long Length
        {
            get
            {
                return this.GetLength();
            }
        }

        /// <summary>
        /// Gets or sets the polling time in milliseconds.
        /// </summary>
        public TimeSpan PollingTime
        {
            get
            {
                return GetPollingTime();
            }
            set
            {
                this.SetPollingTime(value);
            }
        }

        /// <summary>
        /// Register nodes take the polling time from their own native setting.
        /// </summary>
        protected override TimeSpan GetPollingTime()
        {
            return NodeExtensions.GetPollingTime(this);
        }
    }
}
