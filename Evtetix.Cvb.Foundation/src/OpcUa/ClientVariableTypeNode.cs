/*
 * Client wrapper for a variable type node; IsAbstract reads the native IsAbstract attribute and
 * treats any nonzero value as true.
 */
using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public class ClientVariableTypeNode : ClientNodeBase, IVariableTypeNode
    {
        internal ClientVariableTypeNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }

        public bool IsAbstract
        {
            get { return GetAttributeAsInteger(AttributeId.IsAbstract) != 0; }
        }
    }
}
