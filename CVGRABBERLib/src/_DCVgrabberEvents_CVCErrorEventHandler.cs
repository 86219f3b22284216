/*
 * Delegate type for CVCError handlers; Continue is passed by reference so the handler's value
 * returns to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	[Serializable]
	[ComVisible(false)]
	public delegate void _DCVgrabberEvents_CVCErrorEventHandler(ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorString, ref bool Continue);
}
