/*
 * Internal delegate signatures for callbacks, each receiving an opaque IntPtr context as its first
 * argument.
 */
using System;

namespace Evtetix.Cvb
{
    internal delegate bool LineCallback(IntPtr pPrivate, int linesToDo);

    /// <summary>
    /// Both coordinates are passed by ref, so the callback can overwrite them in place.
    /// </summary>
    internal delegate void NonlinearCallback(IntPtr pPrivate, ref double X, ref double y);

    internal delegate bool PixelBinaryCallback(IntPtr pPrivate, IntPtr pPixel1, IntPtr pPixel2, int x, int y);

    internal delegate bool PixelUnaryCallback(IntPtr pPrivate, IntPtr pPixel, int x, int y);

    internal delegate bool ProgressCallback(IntPtr pPrivate, int StepsTotal, int StepsDone);
}
