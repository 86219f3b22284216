/*
 * Public enum naming two raw pixel buffer layouts, interleaved and planar, with explicit values 1
 * and 2.
 */
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

namespace Evtetix.Cvb.Extensions
{
    public enum RawPixelBufferLayout
    {
        Interleaved = 1,
        Planar = 2
    }
}
