namespace Evtetix.Cvb.GevServer
{
    using Evtetix.Cvb.Runtime.InteropServices;
    using System;
    using System.Linq;

    /// <summary>
    /// Wraps node accessible by GevServer genapi.
    /// </summary>
    public class Int64RegNode : IntRegNode
    {
        /// <summary>
        /// Creates a new <see cref="Int64RegNode"/> and registers it to <see cref="Namespace.Standard"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        public Int64RegNode(string name)
            : this(ParseName(name), ParseNamespace(name))
        { }

        /// <summary>
        /// Creates a new <see cref="Int64RegNode"/> and registers it to <see cref="Namespace.Standard"/> with <paramref name="address"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="address">The hardcoded address.</param>
        public Int64RegNode(string name, Int64 address)
            : this(ParseName(name), ParseNamespace(name), address)
        { }

        /// <summary>
        /// Creates a new <see cref="Int64RegNode"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="nameSpace">The <see cref="Namespace"/>.</param>
        public Int64RegNode(string name, Namespace nameSpace)
            : this(name, nameSpace, -1L)
        { }

        /// <summary>
        /// Creates a new <see cref="Int64RegNode"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="nameSpace">The <see cref="Namespace"/>.</param>
        /// <param name="address">The hardcoded address.</param>
        public Int64RegNode(string name, Namespace nameSpace, Int64 address)
            : this(StringUtilities.UnmanagedStringCall<IntPtr>(
                         () => GevServerLib.CreateInt64RegNodeW(EnsureNodeNameOnly(name), nameSpace, address),
                         () => GevServerLib.CreateInt64RegNode(EnsureNodeNameOnly(name), nameSpace, address)))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Int64RegNode"/> class from a <see cref="GevServerLib"/> handle.
        /// </summary>
        /// <param name="handle">The native handle.</param>
        internal Int64RegNode(IntPtr handle)
            : base(handle)
        { }
    }
}
