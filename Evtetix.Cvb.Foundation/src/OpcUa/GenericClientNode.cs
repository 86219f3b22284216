/*
 * Client node wrapper that adds nothing to ClientNodeBase beyond a public constructor.
 */
using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    internal class GenericClientNode : ClientNodeBase
    {
        public GenericClientNode(IntPtr handle, OpcUaClient parent)
            : base(handle, parent)
        {
        }
    }
}
