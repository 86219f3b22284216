/*
 * Wraps a native cube of the linear non-owning kind and adds no memory pressure for it.
 */
using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Spectral
{
    /// <summary>
    /// Represents a continuous non-owning cube.
    /// </summary>
    public class LinearNonOwningCube : Cube
    {
        internal LinearNonOwningCube(IntPtr handle)
            : base(handle, UseMemoryPressure.No)
        {
            // The base constructor has already accepted the handle, so a handle of any other kind
            // is rejected here.
            if (GetCubeKind(handle) != CubeType.LinearNonOwningCube)
            {
                throw new ArgumentException("handle", "handle is not a linear non owning cube handle");
            }
        }
    }
}
