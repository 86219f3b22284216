/*
 * Wraps a native ShapeFinder classifier handle so SafeHandle release frees it through
 * ShapeFinderLib.ReleaseSF and then clears it.
 */
using System;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb;

namespace Evtetix.Cvb.Runtime.InteropServices
{
	class SafeShapeFinderClassifierHandle : SafeCvbObjectHandle
	{
		public SafeShapeFinderClassifierHandle(nint handle)
			: base(handle)
		{
		}

		protected override bool ReleaseHandle()
		{
			ShapeFinderLib.ReleaseSF(ref handle);
			handle = IntPtr.Zero;
			return true;
		}
	}
}
