using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Spectral
{
	/// <summary>
	/// Represents a cube whose metadata is filled from the metadata sets of its individual elements. Note that the metadata is read-only.
	/// Stacked cubes represent an array of cube-like objects that are automatically combined into a single cube accessible by the user.
	/// <see cref="StackedCube"/> use the API of <see cref="Cube"/>.
	/// </summary>
	public class StackedCube : Cube
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StackedCube"/> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        internal StackedCube(IntPtr handle) :base(handle, UseMemoryPressure.No)
        {
            // The base constructor has already taken the handle when this check runs. Only handles
            // whose native kind is StackedCube get past it. The base constructor is told not to
            // register memory pressure for this wrapper. The metadata of this cube is assembled
            // from its elements and is read-only, so it cannot be set through this type.
            if (GetCubeKind(handle) != CubeType.StackedCube)
            {
                // Construction is internal, so this exception reaches callers only through the
                // library's own factory paths that pass a handle of another cube kind. No
                // StackedCube instance exists after the throw.
                throw new ArgumentException("handle", "handle is not a stacked cube handle"); 
            }
        }
    }

	/// <summary>
	/// Cube encoding
	/// </summary>
	public enum CubeEncoding
	{
		/// <summary>
		/// BIL - Band Interleaved by Line
		/// </summary>
		BandInterleavedByLine,
		/// <summary>
		/// BSQ - Band Sequential
		/// </summary>
		BandSequential,
		/// <summary>
		/// BIP - Band Interleaved by Pixel
		/// </summary>
		BandInterleavedByPixel
	}

	/// <summary>
	/// Byte order of values
	/// </summary>
	public enum ByteOrder
	{
		/// <summary>
		/// Byte order, least significant byte first (e.g. Intel format)
		/// </summary>
		LeastSignificantByte,
		/// <summary>
		/// Byte order, most significant byte first (e.g. Unix format)
		/// </summary>
		MostSignificantByte
	}

	/// <summary>
	/// Data encoding
	/// </summary>
	public enum EnviDataType
	{
		/// <summary>
		/// 8-bit unsigned integer
		/// </summary>
		Uint8 = 1,
		/// <summary>
		/// 16-bit signed integer
		/// </summary>
		Int16 = 2,
		/// <summary>
		/// 32-bit signed integer
		/// </summary>
		Int32 = 3,
		/// <summary>
		/// 32-bit floating point
		/// </summary>
		Float32 = 4,
		/// <summary>
		/// 64-bit floating point
		/// </summary>
		Float64 = 5,
		/// <summary>
		/// Complex (2x 32 bit floating point)
		/// </summary>
		ComplexFloat32 = 6,
		/// <summary>
		/// Complex (2x 64 bit floating point)
		/// </summary>
		ComplexFloat64 = 9,
		/// <summary>
		/// 16-bit unsigned integer
		/// </summary>
		Uint16 = 12,
		/// <summary>
		/// 32-bit unsigned integer
		/// </summary>
		UInt32 = 13,
		/// <summary>
		/// 64-bit signed integer
		/// </summary>
		Int64 = 14,
		/// <summary>
		/// 64-bit unsigned integer
		/// </summary>
		Uint64 = 15
	}

	/// <summary>
	/// Field Id's for access to meta data.
	/// </summary>
	public enum FieldId
	{
		/// <summary>Cube encoding ("interleave"): band sequential (<see cref="CubeEncoding.BandSequential"/>), band interleaved by line (<see cref="CubeEncoding.BandInterleavedByLine"/>), or band interleaved by pixel (<see cref="CubeEncoding.BandInterleavedByPixel"/>).</summary>
		Interleave,
		/// <summary>Width of an image ("samples") of the cube.</summary>
		Samples,
		/// <summary>Height of an image ("lines") of the cube.</summary>
		Lines,
		/// <summary>Number of frames ("bands") of the cube.</summary>
		Bands,
		/// <summary>Data type ("data type") of the cube.</summary>
		DataType,
		/// <summary>Byte order ("byte order") for the cube.</summary>
		ByteOrder,
		/// <summary>File type ("file type").</summary>
		FileType,
		/// <summary>Header offset ("header offset") in byte.</summary>
		HeaderOffset,
		/// <summary>Center wavelength for all frames ("wavelength") of the cube.</summary>
		Wavelength,
		/// <summary>Wavelength unit ("wavelength units").</summary>
		WavelengthUnit,
		/// <summary>Full widths at half maximum for all frames ("fwhm") of the cube.</summary>	
		Fwhm
	}
}
