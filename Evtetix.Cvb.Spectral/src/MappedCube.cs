using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Spectral
{
    /// <summary>
    /// Represents a cube whose data is mapped from an unmanaged memory area.
    /// </summary>
    public class MappedCube : Cube
    {
        internal MappedCube(IntPtr handle)
            : base(handle, UseMemoryPressure.No)
        {
            // The base constructor has already wrapped the handle when this check rejects it. Any
            // other kind throws.
            if (GetCubeKind(handle) != CubeType.MappedCube)
            {
                throw new ArgumentException("handle", "handle is not a mapped cube handle");
            }
        }
    }
}
