/*
 * Declares the managed entry points into the native CVSpectral library for metadata, cubes,
 * arithmetic, ENVI files, color conversion and linear memory access. Every function returns an int
 * status, and the callers shown treat a negative value as failure. Results come back through out
 * parameters, usually as native handles that callers wrap right away. Several functions have two
 * bindings to the same export. One binding passes a zero pointer to learn a count, and the other
 * passes a managed array of that size to be filled. This matches how Interpolator.Wavelengths
 * calls InterpolatorGetWavelengths. Text functions come in pairs, an ANSI one and a W one that
 * uses UTF-16.
 */
using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Skips the runtime's security stack walk on each call into unmanaged code, which lowers the
    /// per-call cost of these frequent calls.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    
    internal class CVSpectralLib
	{
		#region "Libraries"
		/// <summary>
		/// The library name is given without an extension, so the runtime's normal native library
		/// lookup resolves the file for the platform.
		/// </summary>
		public const string CVSPECTRALLIB = "CVSpectral";
		#endregion

        #region "MetaData"
        #region "Creates MetaData Objects"
        /// <summary>
        /// Returns a new metadata handle through the out parameter; the status must be checked
        /// before that handle is used.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateMetaData")]
		public static extern int CreateMetaData(out System.IntPtr metaData);
		#endregion
		#region "Creates MetaData Objects based on a Cube object"
		/// <summary>
		/// Takes a cube handle and a metadata handle to attach; CubeGetMetaData below reads the
		/// cube's metadata handle back.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeSetMetaData")]
		public static extern int CubeSetMetaData(System.IntPtr imageCube, System.IntPtr metaData);
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetMetaData")]
		public static extern int CubeGetMetaData(System.IntPtr imageCube, out System.IntPtr metaData);
        #endregion
        #region "Obtaining general information about the stored data"
        /// <summary>
        /// The field count is pointer-sized, so callers must narrow it before using it as an int
        /// field index.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetNumberOfFields")]
		public static extern int MetaDataGetNumberOfFields(System.IntPtr metaData, out System.IntPtr numberOfFields);
		/// <summary>
		/// The ANSI variant marshals the name into a StringBuilder through a char pointer. The size
		/// is passed by ref, so it goes in to the native side and is read back out.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetFieldnameAsString", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]

		public static extern int MetaDataGetFieldnameAsString(System.IntPtr MetaData, int fieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder fieldName, ref System.IntPtr fieldNameSize);
		/// <summary>
		/// UTF-16 counterpart of the ANSI name getter; its size is likewise passed in both
		/// directions by ref.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetFieldnameAsStringW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		
		public static extern int MetaDataGetFieldnameAsStringW(System.IntPtr MetaData, int fieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] System.Text.StringBuilder fieldName, ref System.IntPtr fieldNameSize);
		/// <summary>
		/// A plain bool out parameter is marshaled as a 4-byte Win32 BOOL by default.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataIsFieldDefined")]
		public static extern int MetaDataIsFieldDefined(System.IntPtr metaData, int fieldIndex, out bool isDefined);
		/// <summary>
		/// The field type comes back as a raw int; this binding does not map it to any enum.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetFieldType")]
		public static extern int MetaDataGetFieldType(System.IntPtr MetaData, int FieldIndex, out int Type);
		#endregion

		#region "Writing Meta Data"
		// Writing Fields
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataSetAsString", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int MetaDataSetAsString(System.IntPtr MetaData, int FieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string Value);
		/// <summary>
		/// The W variant marshals the value as UTF-16, so characters outside the ANSI code page
		/// survive.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataSetAsStringW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		
		public static extern int MetaDataSetAsStringW(System.IntPtr MetaData, int FieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string Value);
		/// <summary>
		/// The value is 64-bit on the managed side; whether it fits the field is decided natively.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataSetAsInteger")]
		public static extern int MetaDataSetAsInteger(System.IntPtr MetaData, int FieldIndex, long Value);
		/// <summary>
		/// Floating-point values cross as 64-bit doubles.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataSetAsFloat")]
		public static extern int MetaDataSetAsFloat(System.IntPtr MetaData, int FieldIndex, double Value);

		// Writing Array
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataAddToStringArray", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int MetaDataAddToStringArray(System.IntPtr MetaData, int FieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string Element);
		/// <summary>
		/// Appends one UTF-16 element per call, so filling an array means one call per element.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataAddToStringArrayW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		
		public static extern int MetaDataAddToStringArrayW(System.IntPtr MetaData, int FieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string Element);
		/// <summary>
		/// Appends one 64-bit integer element per call.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataAddToIntegerArray")]
		public static extern int MetaDataAddToIntegerArray(System.IntPtr MetaData, int FieldIndex, long Element);
		/// <summary>
		/// Appends one double element per call.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataAddToFloatArray")]
		public static extern int MetaDataAddToFloatArray(System.IntPtr MetaData, int FieldIndex, double Element);
        /// <summary>
        /// Clears the field at FieldIndex; its result is a status code like every other call here.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataClearField")]
        public static extern int MetaDataClearField(IntPtr MetaData, int FieldIndex);
        #endregion
        #region "Reading MetaData"
        // Reading Fields
        [System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsString", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int MetaDataGetAsString(System.IntPtr MetaData, int FieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder Value, ref System.IntPtr ValueSize);
		/// <summary>
		/// The value buffer and its size move in both directions, as in the name getters above.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsStringW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		
		public static extern int MetaDataGetAsStringW(System.IntPtr MetaData, int FieldIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] System.Text.StringBuilder Value, ref System.IntPtr ValueSize);
		/// <summary>
		/// Reads the field into a 64-bit integer out parameter.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsInteger")]
		public static extern int MetaDataGetAsInteger(System.IntPtr MetaData, int FieldIndex, out long Value);
		/// <summary>
		/// Reads the field into a double out parameter.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsFloat")]
		public static extern int MetaDataGetAsFloat(System.IntPtr MetaData, int FieldIndex, out double Value);

		// Reading Arrays
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsStringArray", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int MetaDataGetAsStringArray(System.IntPtr MetaData, int FieldIndex, int ElementIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder Element, ref System.IntPtr StringLength);
		/// <summary>
		/// Reads the element at ElementIndex of the field into the buffer, passing its length by
		/// ref.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsStringArrayW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		
		public static extern int MetaDataGetAsStringArrayW(System.IntPtr MetaData, int FieldIndex, int ElementIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] System.Text.StringBuilder Element, ref System.IntPtr StringLength);
		/// <summary>
		/// Reads array elements one at a time by ElementIndex.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsIntegerArray")]
		public static extern int MetaDataGetAsIntegerArray(System.IntPtr MetaData, int FieldIndex, int ElementIndex, out long Value);
		/// <summary>
		/// Same per-element access as the integer form, but for doubles.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetAsFloatArray")]
		public static extern int MetaDataGetAsFloatArray(System.IntPtr MetaData, int FieldIndex, int ElementIndex, out double Value);
		/// <summary>
		/// Gives the element count, which bounds the ElementIndex values for the array getters
		/// above.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSMetaDataGetArraySize")]
		public static extern int MetaDataGetArraySize(System.IntPtr MetaData, int FieldIndex, out System.IntPtr NumberOfElements);
		#endregion
		#endregion

		#region "Cube"
		#region "CreateCube"
		/// <summary>
		/// Dimensions, data type and buffer layout are passed as plain ints, and the new cube
		/// handle comes back out.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateContinuousCube")]
		public static extern int CreateContinuousCube(int NumberOfSamples, int NumberOfLines, int NumberOfBands, int DataType, int BufferLayout, out System.IntPtr ImageCube);
		/// <summary>
		/// The image handles are passed as a pointer to the first array element, together with
		/// their count as a pointer-sized value.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateStackedCube")]
		public static extern int CreateStackedCube([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray)] IntPtr[] ImageArray, IntPtr NumberOfImages,  int SourceInterleaveType, out IntPtr ImageCube);
		/// <summary>
		/// Takes one cube handle and returns a second handle through the out parameter.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateDuplicatedContinuousCube")]
		public static extern int CreateDuplicatedContinuousCube(IntPtr ImageCubeIn, out IntPtr ImageCubeOut);
		/// <summary>
		/// Wraps caller-owned memory. The dimension and increment arrays are passed as pointers.
		/// The release callback is marshaled as a function pointer, and its delegate must stay
		/// reachable for as long as native code may call it.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateCubeFromPointer")]
		public static extern int CreateCubeFromPointer(System.IntPtr pCubeMemory, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray)] int[] NumbersOfDimensions, int DataType, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray)] int[] IncrementsOfDimensions, FinalReleaseCallback ReleaseCallback, System.IntPtr pPrivate, out System.IntPtr ImageCubeOut);
		#endregion
		#region "Work with Cube"
		/// <summary>
		/// TargetMapped is marshaled as a 4-byte BOOL; the slice comes back as an image handle.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetSlice")]
		public static extern int CubeGetSlice(System.IntPtr ImageCube, int PlaneIndex, bool TargetMapped, out System.IntPtr ImageOut);
		/// <summary>
		/// Returns a buffer view handle for the cube through the out parameter.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetBufferView")]
		public static extern int CubeGetBufferView(System.IntPtr ImageCube, out System.IntPtr BufferView);
		/// <summary>
		/// The cube kind comes back as a raw int, which ContinuousCube compares with
		/// CubeType.ContinuousCube after going through Cube.GetCubeKind.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetType")]
		public static extern int CubeGetType(System.IntPtr ImageCube, out int CubeType);
		/// <summary>
		/// The data type is reported as a raw int.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetDatatype")]
		public static extern int CubeGetDatatype(System.IntPtr ImageCube, out int DataType);
		/// <summary>
		/// The target interleave type is passed as an int, and the result is a separate cube
		/// handle.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateConvertedCube")]
		public static extern int CreateConvertedCube(System.IntPtr ImageCubeIn, int TargetInterleaveType, out System.IntPtr ImageCubeOut);
		/// <summary>
		/// The Cuboid is passed by ref, so the native side receives a pointer to the caller's
		/// struct.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateCroppedCube")]
		public static extern int CreateCroppedCube(System.IntPtr ImageCube, ref Evtetix.Cvb.Spectral.Cuboid ClipBox, bool TargetMapped, out System.IntPtr ImageCubeOut);
		/// <summary>
		/// Fill binding, where [Out] copies native writes back into the long array. NumberOfBands
		/// goes in as the array capacity and is read back.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetSpectrumAsInteger")]
		public static extern int CubeGetSpectrumAsInteger(IntPtr ImageCube, int SampleIndex, int LineIndex, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray), System.Runtime.InteropServices.Out()] long[] SpectralPixelValues, ref IntPtr NumberOfBands);
		/// <summary>
		/// Count binding for the same export. It takes a zero pointer instead of an array, and the
		/// band count is only returned.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetSpectrumAsInteger")]
		public static extern int CubeGetSpectrumAsInteger(IntPtr ImageCube, int SampleIndex, int LineIndex, IntPtr SpectralPixelValues, out IntPtr NumberOfBands);
		/// <summary>
		/// Double form of the fill binding; as with the integer form, the array should be sized
		/// from the count call.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetSpectrumAsDouble")]
		public static extern int CubeGetSpectrumAsDouble(IntPtr ImageCube, int SampleIndex, int LineIndex, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray), System.Runtime.InteropServices.Out()] double[] SpectralPixelValues, ref IntPtr NumberOfBands);
		/// <summary>
		/// Count binding for the double spectrum, used with a zero pointer before allocating.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetSpectrumAsDouble")]
		public static extern int CubeGetSpectrumAsDouble(System.IntPtr ImageCube, int SampleIndex, int LineIndex, System.IntPtr SpectralPixelValues, out System.IntPtr NumberOfBands);
		#endregion
		#region "Calculation"
		/// <summary>
		/// The white and black references are passed as handles, and the method as an int.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeNormalize")]
		public static extern int CubeNormalize(IntPtr ImageCubeIn, IntPtr WhiteReference, IntPtr BlackReference, int NormalizationMethod, out System.IntPtr ImageCubeOut);
		/// <summary>
		/// ClipResults crosses as a 4-byte BOOL; this binding takes no clipping choice for
		/// division.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeMultiplication")]
		public static extern int CubeMultiplication(System.IntPtr ImageCube1, System.IntPtr ImageCube2, bool ClipResults, out System.IntPtr ImageCubeOut);
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeDivision")]
		public static extern int CubeDivision(IntPtr Dividend, IntPtr Divisor, out System.IntPtr ImageCubeOut);
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeAddition")]
		public static extern int CubeAddition(IntPtr ImageCube1, IntPtr ImageCube2, bool ClipResults, out System.IntPtr ImageCubeOut);
		/// <summary>
		/// The operand order is minuend then subtrahend; swapping the two handles changes the
		/// result.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeSubtraction")]
		public static extern int CubeSubtraction(System.IntPtr Minuend, System.IntPtr Subtrahend, bool ClipResults, out System.IntPtr ImageCubeOut);
		#endregion
		#region "Load/Save Envi files"
		/// <summary>
		/// Passes both paths as ANSI strings, so non-ANSI characters in paths need the W variant.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSLoadEnviFile",  CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int LoadEnviFile(string HeaderFileName, string BinaryFileName, out System.IntPtr ImageCubeOut);
		/// <summary>
		/// Marshals both file paths as UTF-16.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSLoadEnviFileW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		
		public static extern int LoadEnviFileW(string HeaderFileName, string BinaryFileName, out System.IntPtr ImageCubeOut);
		/// <summary>
		/// Writes the cube to a header file and a binary file whose names are ANSI strings.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSWriteEnviFile",  CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int WriteEnviFile(IntPtr ImageCubeIn, string HeaderFileName, string BinaryFileName);

		/// <summary>
		/// UTF-16 path counterpart of WriteEnviFile.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSWriteEnviFileW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int WriteEnviFileW(IntPtr ImageCubeIn, string HeaderFileName, string BinaryFileName);
		#endregion
		#region "Color Conversion"
		/// <summary>
		/// Observer, illuminant and interpolation come in as the int values of the ColorConversion
		/// enums.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCreateInterpolator")]
		public static extern int CreateInterpolator(IntPtr ImageCube, int Observer, int Illuminant, int Interpolation, out System.IntPtr Interpolator);
		/// <summary>
		/// Returns the observer as an int, which the Observer property casts back to StdObserver.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSInterpolatorGetObserver")]
		public static extern int InterpolatorGetObserver(System.IntPtr Interpolator, out int Observer);
		/// <summary>
		/// Returns the illuminant as an int, which the Illuminant property casts back to
		/// StdIlluminant.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSInterpolatorGetIlluminant")]
		public static extern int InterpolatorGetIlluminant(System.IntPtr Interpolator, out int Illuminant);
		/// <summary>
		/// Count binding: Interpolator.Wavelengths passes IntPtr.Zero here to learn the array size.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSInterpolatorGetWavelengths")]
		public static extern int InterpolatorGetWavelengths(System.IntPtr Interpolator, System.IntPtr WavelengthArray, out System.IntPtr NumberOfWavelengths);
		/// <summary>
		/// Fill binding for the same export. The count goes in by ref as the capacity of the array,
		/// and [Out] copies the doubles back.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSInterpolatorGetWavelengths")]
		public static extern int InterpolatorGetWavelengths(System.IntPtr Interpolator,  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray), System.Runtime.InteropServices.Out()] double[] WavelengthArray, ref System.IntPtr NumberOfWavelengths);
		/// <summary>
		/// Returns a new image handle, which ToXYZ wraps with Image.FromHandle.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSConvertCubeToXYZ")]
		public static extern int ConvertCubeToXYZ(IntPtr ImageCube, IntPtr Interpolator, out System.IntPtr ImageOut);
		/// <summary>
		/// Same shape as the XYZ call, but it produces the Lab image directly from the cube.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSConvertCubeToLab")]
		public static extern int ConvertCubeToLab(IntPtr ImageCube, IntPtr Interpolator, out System.IntPtr ImageOut);
		/// <summary>
		/// Takes an image handle rather than a cube handle as its input.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSConvertXYZToLab")]
		public static extern int ConvertXYZToLab(IntPtr ImageIn, IntPtr Interpolator, out System.IntPtr ImageOut);
		/// <summary>
		/// Input is a Lab image handle; the output image handle is wrapped by LabToRgb8.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSConvertLabToRGB8")]
		public static extern int ConvertLabToRGB8(IntPtr ImageIn, IntPtr Interpolator, out System.IntPtr ImageOut);
		#endregion
		#region "Obtain Linear Data"
		/// <summary>
		/// Returns the base address and the sample, line and band increments as pointer-sized
		/// values; together these locate any element of the cube's memory.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute(CVSPECTRALLIB, EntryPoint = "CVSCubeGetLinearAccess")]
		public static extern int CubeGetLinearAccess(IntPtr imageCube, out IntPtr pBaseAddress, out IntPtr sampleInc, out IntPtr lineInc, out IntPtr bandInc);
		#endregion
		#endregion
    }
}
