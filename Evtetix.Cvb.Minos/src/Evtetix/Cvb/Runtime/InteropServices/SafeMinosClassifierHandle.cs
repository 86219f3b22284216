/*
 * Frees a native Minos classifier through MinosLib.ReleaseClf when the SafeHandle is released,
 * then clears the stored pointer.
 */
using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
	internal class SafeMinosClassifierHandle : SafeCvbObjectHandle
	{     
		public SafeMinosClassifierHandle(IntPtr handle) : base(handle) { }
 
		protected override bool ReleaseHandle()
		{
			MinosLib.ReleaseClf(ref handle);
			handle = IntPtr.Zero;
			return true;
		}
	}
}
