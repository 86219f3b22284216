/*
 * Validates namespace indexes. Values 1 through 65535 are returned as ushort, while 0 (the OPC UA
 * standard namespace) and out-of-range values throw.
 */
using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    internal static class NamespaceHelper
    {
        internal static ushort RestrictToCustom(int index)
        {
            if (index < 1 || index > 65535)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            else
            {
                return (ushort)index;
            }
        }
    }
}
