namespace Evtetix.Cvb.GevServer
{
    using Evtetix.Cvb.Runtime.InteropServices;
    using System;
    using System.Linq;

    /// <summary>
    /// Wraps node accessible by GevServer genapi.
    /// </summary>
    public class Int32RegNode : IntRegNode
    {
        /// <summary>
        /// Creates a new <see cref="Int32RegNode"/> and registers it to <see cref="Namespace.Standard"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        public Int32RegNode(string name)
            : this(ParseName(name), ParseNamespace(name))
        { }

        /// <summary>
        /// Creates a new <see cref="Int32RegNode"/> and registers it to <see cref="Namespace.Standard"/> with <paramref name="address"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="address">The hardcoded address.</param>
        public Int32RegNode(string name, Int64 address)
            : this(ParseName(name), ParseNamespace(name), address)
        { }

        /// <summary>
        /// Creates a new <see cref="Int32RegNode"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="nameSpace">The <see cref="Namespace"/>.</param>
        public Int32RegNode(string name, Namespace nameSpace)
            : this(name, nameSpace, -1L)
        { }

        /// <summary>
        /// Creates a new <see cref="Int32RegNode"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="nameSpace">The <see cref="Namespace"/>.</param>
        /// <param name="address">The hardcoded address.</param>
        public Int32RegNode(string name, Namespace nameSpace, Int64 address)
            : this(StringUtilities.UnmanagedStringCall<IntPtr>(
                         () => GevServerLib.CreateInt32RegNodeW(EnsureNodeNameOnly(name), nameSpace, address),
                         () => GevServerLib.CreateInt32RegNode(EnsureNodeNameOnly(name), nameSpace, address)))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Int32RegNode"/> class from a <see cref="GevServerLib"/> handle.
        /// </summary>
        /// <param name="handle">The native handle.</param>
        internal Int32RegNode(IntPtr handle)
            : base(handle)
        { }
    }
}
