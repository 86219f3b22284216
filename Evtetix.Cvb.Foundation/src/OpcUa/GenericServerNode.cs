/*
 * Server node wrapper that adds nothing to ServerNodeBase beyond a public constructor.
 */
using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    internal class GenericServerNode : ServerNodeBase
    {
        public GenericServerNode(IntPtr handle, OpcUaServer parent)
            : base(handle, parent)
        {
        }
    }
}
