/*
 * Builds the matching client-side variable wrapper for a native node handle. FromHandle reads the
 * node's DataType attribute through DataTypeFromHandle and picks a wrapper from it. The
 * integer-like types, Boolean included, become ClientIntegerNode. Float and Double become
 * ClientFloatNode. The text-like and identifier types become ClientStringNode. Unknown and any
 * value without a case fall back to the private Unknown class, so every readable handle gets a
 * wrapper.
 */
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Foundation.PInvoke;
using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public abstract class ClientVariableNodeBase : ClientNodeBase, IClientVariableNode
    {
        protected ClientVariableNodeBase(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }

        internal static ClientVariableNodeBase FromHandle(IntPtr handle, OpcUaClient parent)
        {
            // DataTypeFromHandle throws on a negative native result, so no wrapper is created when
            // the type can't be read.
            switch (DataTypeFromHandle(handle))
            {
                case DataType.Unknown:
                    return new Unknown(handle, parent);

                case DataType.Boolean:
                case DataType.SByte:
                case DataType.Byte:
                case DataType.Int16:
                case DataType.UInt16:
                case DataType.Int32:
                case DataType.UInt32:
                case DataType.Int64:
                case DataType.UInt64:
                    return new ClientIntegerNode(handle, parent);

                case DataType.Float:
                case DataType.Double:
                    return new ClientFloatNode(handle, parent);

                case DataType.String:
                case DataType.ByteString:
                    return new ClientStringNode(handle, parent);

                case DataType.DateTime:
                case DataType.Guid:
                case DataType.XMLElement:
                case DataType.NodeId:
                    return new ClientStringNode(handle, parent);
            }

            return new Unknown(handle, parent);
        }

        internal static DataType DataTypeFromHandle(IntPtr handle)
        {
            long output;
            int result = OpcUaLib.NGetAttribute(handle, AttributeId.DataType, out output);
            if (result < 0) { throw CvbException.FromCvbResult(result, OpcUaLib.GetLastErrorText()); }
            // The attribute comes back as a long and is narrowed to int before the enum cast.
            return (DataType)(int)output;
        }

        /// <summary>
        /// Offers no typed value access; it gives FromHandle a concrete type for unmapped data
        /// types.
        /// </summary>
        private class Unknown : ClientVariableNodeBase
        {
            public Unknown(IntPtr handle, OpcUaClient parent)
                : base(handle, parent)
            {
            }
        }
    }
}
