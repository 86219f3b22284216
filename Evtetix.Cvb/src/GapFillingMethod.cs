/*
 * Enumerates gap filling methods; LinearInterpolation, value zero, is the only member.
 */
using System.Reflection.Emit;
using System.Diagnostics.CodeAnalysis;

namespace Evtetix.Cvb
{
    public enum GapFillingMethod
    {
        LinearInterpolation = 0,
    }
}
