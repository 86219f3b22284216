/*
 * Declares internal delegate types that native code can call back through stdcall function
 * pointers, each taking an opaque private pointer first.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	/// <summary>
	/// X and y are passed by reference, so the callee can overwrite both coordinates in place.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall,  CharSet=CharSet.Unicode)]
	internal delegate void NonlinearCallback(
		IntPtr pPrivate,
		ref double X, 
		ref double y
	);

	[UnmanagedFunctionPointer(CallingConvention.StdCall,  CharSet=CharSet.Unicode)]
	internal delegate bool ProgressCallback(
		IntPtr pPrivate,
		int StepsTotal, 
		int StepsDone
	);

}
