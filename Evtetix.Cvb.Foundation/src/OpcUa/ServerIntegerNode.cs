/*
 * Server variable holding a 64-bit integer. The public constructor validates the namespace index
 * and identifier, then creates the native variable under the parent's node id with type Int64 and
 * initial value 0. Value reads and writes the Value attribute through GetAttributeAsInteger and
 * SetAttributeAsInteger.
 */
using System;
using Evtetix.Cvb.Foundation.PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public class ServerIntegerNode : ServerVariableNodeBase, IIntegerNode
    {
        internal ServerIntegerNode(IntPtr handle, OpcUaServer parent)
            : base(handle, parent)
        {
        }

        /// <summary>
        /// All constructor arguments are evaluated before CreateNode runs, so a null parent is
        /// reported before a bad namespace index or identifier. Reading the parent's NodeId may
        /// itself make a native call.
        /// </summary>
        public ServerIntegerNode(int namespaceIndex, string identifier, VariableType variableType, IServerNode parent)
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
                () => OpcUaLib.CreateVariableW ((UInt16)namespaceIndex, identifier, parent.Handle, variableType, DataType.Int64, (long)0),
                () => OpcUaLib.CreateVariable ((UInt16)namespaceIndex, identifier, parent.Handle, variableType, DataType.Int64, (long)0),
            });
        }

        public Int64 Value
        {
            get { return GetAttributeAsInteger(AttributeId.Value); }
            set { SetAttributeAsInteger(AttributeId.Value, value); }
        }

        public override string ToString()
        {
            // Reads Value through a native call on each use.
            return Value.ToString();
        }
    }
}
