/*
 * Frees a native Minos training set through MinosLib.ReleaseMts when the SafeHandle is released,
 * then clears the stored pointer.
 */
using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
	internal class SafeMinosTrainingSetHandle : SafeCvbObjectHandle
	{     
		public SafeMinosTrainingSetHandle(IntPtr handle) : base(handle) { }
 
		protected override bool ReleaseHandle()
		{
			MinosLib.ReleaseMts(ref handle);
			handle = IntPtr.Zero;
			return true;
		}
	}
}
