/*
 * Server variable holding a double. The public constructor validates the namespace index and
 * identifier, then creates the native variable under the parent's node id with type Double and
 * initial value 0.0. Value reads and writes the Value attribute through GetAttributeAsFloat and
 * SetAttributeAsFloat.
 */
using System;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public class ServerFloatNode : ServerVariableNodeBase, IFloatNode
    {
        internal ServerFloatNode(IntPtr handle, OpcUaServer parent)
            : base(handle, parent)
        {
        }

        /// <summary>
        /// All constructor arguments are evaluated before CreateNode runs, so a null parent is
        /// reported before a bad namespace index or identifier. Reading the parent's NodeId may
        /// itself make a native call.
        /// </summary>
        public ServerFloatNode(int namespaceIndex, string identifier, VariableType variableType, IServerNode parent)
            : this(CreateNode(namespaceIndex, identifier, variableType, EnsureNonNull(parent, "parent").NodeId), null)
        {
        }

        private static IntPtr CreateNode(int namespaceIndex, string identifier, VariableType variableType, NodeId parent)
        {
            if (namespaceIndex < 1 || namespaceIndex > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Namespace index must be between 1 and 65535");
            }
            if (identifier == null) { throw new ArgumentNullException("identifier"); }

            // The wide-character creator is listed first and the narrow one second.
            return StringUtilities.UnmanagedStringCall<IntPtr>(new Func<IntPtr>[]
            {
                () => OpcUaLib.CreateVariableW ((UInt16)namespaceIndex, identifier, parent.Handle, variableType, DataType.Double, 0.0),
                () => OpcUaLib.CreateVariable ((UInt16)namespaceIndex, identifier, parent.Handle, variableType, DataType.Double, 0.0),
            });
        }

        public double Value
        {
            get { return GetAttributeAsFloat(AttributeId.Value); }
            set { SetAttributeAsFloat(AttributeId.Value, value); }
        }

        public override string ToString()
        {
            // Reads Value through a native call on each use.
            return Value.ToString();
        }
    }
}
