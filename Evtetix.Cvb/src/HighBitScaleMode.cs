/*
 * Scale modes for high-bit data; Default is -1, and the rest count up from zero.
 */
using System.Reflection.Emit;
using System.Diagnostics.CodeAnalysis;

namespace Evtetix.Cvb
{
    public enum HighBitScaleMode
    {
        Default = -1,
        Global = 0,
        ViewPort = 1,
        WrapAround = 2,
    }
}
