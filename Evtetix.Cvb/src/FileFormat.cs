using System.Reflection.Emit;
using System.Text;
using System.Diagnostics.CodeAnalysis;


namespace Evtetix.Cvb
{
    /// <summary>
    /// The numeric values are part of the interop contract; reordering or renumbering the entries
    /// changes which format the native side sees.
    /// </summary>
    public enum FileFormat
    {
        /// <summary>
        /// Space/Comma/Tab similar to csv files.
        /// </summary>
        Ascii = 0,
        /// <summary>
        /// Ascii or binary similar to ascii file format used by Stanford University.
        /// </summary>
        Ply = 1,
        /// <summary>
        /// Ascii or binary file format used by 3D Systems.
        /// </summary>
        Stl = 2,
        /// <summary>
        /// Ascii or binary file format developed by Wavefront Technologies.
        /// </summary>
        WavefrontObj = 3,
        /// <summary>
        /// Export as 3D samples encoded as TIFF image file.
        /// </summary>
        Tiff = 4,
    }
}
