using System;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A buffer holding data in a PFNC pixel format.
    /// </summary>
    public interface IPfncBuffer : IBuffer
    {
        PfncFormat PfncFormat { get; }

        int Rank { get; }

        IntPtr GetIncrement(int dimension);

        long GetLength(int dimension);
    }
}
