using System;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Default server side String type node class.
    /// </summary>
    public class ServerStringNode :
        ServerVariableNodeBase,
        IStringNode
    {
        /// <summary>
        /// FromHandle uses this for String and ByteString variables, and also for DateTime, Guid,
        /// XMLElement and NodeId variables.
        /// </summary>
        internal ServerStringNode(IntPtr handle, OpcUaServer parent)
            : base(handle, parent)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="namespaceIndex">Namespace index between 1 and <see cref="UInt16.MaxValue"/></param>
        /// <param name="identifier">Variable identifier for indexed namespaces</param>
        /// <param name="variableType">Type of the node</param>
        /// <param name="parent">Parent node of this node</param>
        public ServerStringNode(int namespaceIndex, string identifier, VariableType variableType, IServerNode parent)
            : this(CreateNode(namespaceIndex, identifier, variableType, EnsureNonNull(parent, nameof(parent)).NodeId), null)
        {
        }

        /// <summary>
        /// Namespace 0 is rejected and the index must fit a UInt16, so the cast below cannot wrap.
        /// A null identifier is refused before the native call.
        /// </summary>
        private static IntPtr CreateNode(int namespaceIndex, string identifier, VariableType variableType, NodeId parent)
        {
            if (namespaceIndex < 1 || namespaceIndex > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Namespace index must be between 1 and 65535");
            }
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            // The variable is always created with the String data type and an empty initial value,
            // so Value reads as empty until it is set.
            return StringUtilities.UnmanagedStringCall(
                () => OpcUaLib.CreateVariableW((UInt16)namespaceIndex, identifier, parent.Handle, variableType, DataType.String, string.Empty),
                () => OpcUaLib.CreateVariable((UInt16)namespaceIndex, identifier, parent.Handle, variableType, DataType.String, string.Empty));
        }

        /// <summary>
        /// Sets or gets the string value of this node.
        /// </summary>
        public string Value
        {
            // Every get and set goes to the native attribute, with no cached copy. A client write
            // is therefore seen on the next read.
            get { return GetAttributeAsString(AttributeId.Value); }
            set { SetAttributeAsString(AttributeId.Value, value); }
        }

        /// <summary>
        /// Returns the <see cref="Value"/> as a string.
        /// </summary>
        public override string ToString()
        {
            // Each call reads the native value again.
            return Value;
        }
    }
}
