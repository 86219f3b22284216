using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Provides utility methods for working with <see cref="System.IntPtr" />s.
    /// </summary>
    public static class IntPtrUtilities
    {
        /// <summary>
        /// Returns a <see cref="int" /> hash code corresponding to this handle.
        /// </summary>
        public static int ToHashCode(this IntPtr p)
        {
            // On 32-bit processes the pointer value itself serves as the hash.
            if (IntPtr.Size == 4)
            {
                return p.ToInt32();
            }
            else
            {
                // On 64-bit processes the high and low 32-bit halves are XORed. For example,
                // 0x0000000100000002 gives 1 ^ 2 = 3.
                return ((Int32)((UInt64)(p.ToInt64() & unchecked((Int64)0xFFFFFFFF00000000)) >> 32)) ^
                    ((Int32)(p.ToInt64() & 0x00000000FFFFFFFF));
            }
        }
    }
}
