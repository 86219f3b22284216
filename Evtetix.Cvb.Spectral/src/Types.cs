/*
 * Internal enums for the kinds of native cube and the field data-type codes that MetaData casts
 * native results into.
 */
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Spectral
{
	/// <summary>
	/// Internal: Cube types.
	/// </summary>
	internal enum CubeType
	{
		ContinuousCube,
		LinearNonOwningCube,
		MappedCube,
		StackedCube,
	}

    internal enum FieldDataType
    {
        Invalid = -1,
        String = 0,
        Float = 1,
        Integer = 2,
        StringArray = 3,
        FloatArray = 4,
        IntegerArray = 5
	}

}
