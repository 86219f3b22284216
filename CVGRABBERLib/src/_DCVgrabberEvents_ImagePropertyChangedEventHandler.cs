/*
 * Delegate type for ImagePropertyChanged handlers; Answer is passed by reference so the handler's
 * value returns to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	[ComVisible(false)]
	[Serializable]
	public delegate void _DCVgrabberEvents_ImagePropertyChangedEventHandler(ImagePropertyChangedReason ReasonForCall, ref ImagePropertyChangedAnswer Answer, int Reserved1, int Reserved2);
}
