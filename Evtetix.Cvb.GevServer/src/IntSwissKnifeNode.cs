namespace Evtetix.Cvb.GevServer
{
    using Cvb.GenApi;
    using Cvb.Runtime.InteropServices;
    using System;
    using System.Diagnostics;

    /// <summary>* 
    /// Type: IntSwissKnife node
    /// <P>
    /// Interface: ISwissKnife
    /// A swiss knife describes a value calculated from a formula given as a string. This string may 
    /// contain all the standard arithmetical and logic operations and additionally some standard 
    /// functions. Values from other nodes of type IInteger may be used by declaring the 
    /// node as variable.
    /// </P>
    /// </summary>
    public class IntSwissKnifeNode : IntegerBaseNode, ISwissKnifeNode<IntegerBaseNode>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeDictionary<IntegerBaseNode> _variables;

        public IntSwissKnifeNode(string name) : this(ParseName(name), ParseNamespace(name))
        {
        }

        /// <summary>
        /// The name must be a bare node name; creation picks the wide or narrow native entry point.
        /// </summary>
        public IntSwissKnifeNode(string name, Namespace nameSpace)
            : this(StringUtilities.UnmanagedStringCall(
                  () => GevServerLib.CreateIntSwissKnifeNodeW(EnsureNodeNameOnly(name), nameSpace),
                  () => GevServerLib.CreateIntSwissKnifeNode(EnsureNodeNameOnly(name), nameSpace)))
        {
        }

        internal IntSwissKnifeNode(IntPtr handle)
            : base(handle)
        {
            // Formula variables are child nodes keyed by the variable name used inside the
            // formula.
            _variables = new NodeDictionary<IntegerBaseNode>(this, GevServerLib.NodeList.Child);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                // Released only once and only on explicit disposal.
                _variables.Dispose();
                _variables = null;
            }

            base.Dispose(disposing);
        }

        public override NodeMap NodeMap
        {
            get => base.NodeMap;
            internal set
            {
                // Set the base map before updating, since variables are looked up in the parent's
                // node map.
                base.NodeMap = value;
                _variables.UpdateCollection();
            }
        }
        /// <summary>Gets the current access mode of the node.</summary>
        protected override AccessMode GetAccessMode() => AccessMode.RO;
        /// <summary>Gets the current cache mode of the node.</summary>
        protected override CacheMode GetCacheMode() => CacheMode.NoCache;
        /// <summary>
        /// A computed value is fixed as read-only, uncached and unpolled, whatever the inputs are.
        /// </summary>
        protected override TimeSpan GetPollingTime() => TimeSpan.Zero;
        System.Collections.Generic.IDictionary<string, IntegerBaseNode> ISwissKnifeNode<IntegerBaseNode>.Variables => Variables;
        public NodeDictionary<IntegerBaseNode> Variables
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                return _variables;
            }
        }
        public string Formula
        {
            get => GetInfoAsString(GevServerLib.NodeInfo.Formula);
            // The formula text is passed to the native library unchanged; its syntax is checked
            // there, not here.
            set => SetInfo(GevServerLib.NodeInfo.Formula, value);
        }
    }
}
