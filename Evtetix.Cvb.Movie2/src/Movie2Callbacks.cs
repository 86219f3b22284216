using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Delegate for error callback handler definition.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	public delegate void Movie2Error(IntPtr recorder, int errorcode, [MarshalAs(UnmanagedType.LPStr)] string errormessage, [MarshalAs(UnmanagedType.LPStr)] string errorlocation, IntPtr userdata);
	/// <summary>
	/// Delegate for image snapped callback handler definition.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void Movie2ImageSnapped(IntPtr recorder, IntPtr userdata);
	/// <summary>
	/// Delegate for image updated callback handler definition.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void Movie2ImageUpdated(IntPtr recorder, IntPtr userdata);

	/// <summary>
	/// Delegate for providing metadata for the corresponding frame.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void Movie2ProvideMetaData(IntPtr recorder, IntPtr stringbuffer, int buffersize, IntPtr userdata);
}
