/*
 * Internal stdcall delegate types for native per-line and per-pixel callbacks, each receiving an
 * opaque private pointer first.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb {
	
	[UnmanagedFunctionPointer(CallingConvention.StdCall,  CharSet=CharSet.Unicode)]
	internal delegate bool LineCallback(
		IntPtr pPrivate,
		int linesToDo
	);

	/// <summary>
	/// Gets two pixel pointers together with one shared x, y position.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall,  CharSet=CharSet.Unicode)]
	internal delegate bool PixelBinaryCallback(
		IntPtr pPrivate,
		IntPtr pPixel1,
		IntPtr pPixel2,
		int x,
		int y
	);

	/// <summary>
	/// Single-pixel form: one pixel pointer plus its x, y position.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall,  CharSet=CharSet.Unicode)]
	internal delegate bool PixelUnaryCallback(
		IntPtr pPrivate,
		IntPtr pPixel,
		int x,
		int y
	);


}
