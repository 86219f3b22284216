using System;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Default server side ObjectType node class.
    /// </summary>
    public class ServerObjectTypeNode: ServerNodeBase, IObjectTypeNode
    {
        /// <summary>
        /// Wraps an existing native handle. The public constructor passes null as the server here.
        /// </summary>
        internal ServerObjectTypeNode(IntPtr handle, OpcUaServer parent)
            : base(handle, parent)
        {
        }

        /// <summary>
        /// Constructor for non-abstract object types.
        /// To create abstract object types, use the <see cref="IsAbstract"/> property.
        /// </summary>
        /// <param name="namespaceIndex">Namespace index between 1 and <see cref="UInt16.MaxValue"/></param>
        /// <param name="identifier">Object type identifier for namespace.</param>
        /// <param name="parent">Parent ObjectType node</param>
        public ServerObjectTypeNode(int namespaceIndex, string identifier, IServerNode parent)
            : this(CreateNode(namespaceIndex, identifier, EnsureNonNull(parent, nameof(parent)).NodeId), null)
        {
        }

        /// <summary>
        /// Validation runs before any native call, so bad input never reaches the native library.
        /// Namespace 0 is rejected, and the index must fit a UInt16. For example, 65536 throws here
        /// rather than wrapping to 0 in the cast below.
        /// </summary>
        private static IntPtr CreateNode(int namespaceIndex, string identifier, NodeId parent)
        {
            if (namespaceIndex < 1 || namespaceIndex > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Namespace index must be between 1 and 65535");
            }
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            // The first delegate passes the identifier as wide text, the second as narrow text.
            // The false argument always creates a non-abstract type, so IsAbstract has to be set
            // afterwards.
            return StringUtilities.UnmanagedStringCall(
                () => OpcUaLib.CreateObjectTypeW((UInt16)namespaceIndex, identifier, parent.Handle, false),
                () => OpcUaLib.CreateObjectType((UInt16)namespaceIndex, identifier, parent.Handle, false));
        }

        /// <summary>
        /// Sets or gets the abstract flag of the ObjectType.
        /// As the ObjectType must be declared abstract the abstract flag must be set immediately after its instantiation.
        /// </summary>
        public bool IsAbstract
        {
            // The flag is stored natively as an integer, and any nonzero value reads as true.
            get { return GetAttributeAsInteger(AttributeId.IsAbstract) != 0; }
            set { SetAttributeAsInteger(AttributeId.IsAbstract, value ? 1 : 0); }
        }
    }
}
