/*
 * Immutable record of a cube's base pointer and its sample, line and band increments, as reported
 * by the native linear-access query; the internal constructor keeps creation inside the library.
 */
using System;

namespace Evtetix.Cvb.Spectral
{
    public readonly struct LinearAccessData
    {
        public readonly IntPtr BasePtr;
        public readonly IntPtr SampleIncrement;
        public readonly IntPtr LineIncrement;
        public readonly IntPtr BandIncrement;

        internal LinearAccessData(IntPtr basePtr, IntPtr sampleIncrement, IntPtr lineIncrement, IntPtr bandIncrement)
        {
            BasePtr = basePtr;
            SampleIncrement = sampleIncrement;
            LineIncrement = lineIncrement;
            BandIncrement = bandIncrement;
        }
    }
}
