using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
	/// <summary>
	/// Owns a native light meter, released through LMDestroy.
	/// </summary>
	internal class SafeLightMeterHandle : SafeCvbObjectHandle
	{
		public SafeLightMeterHandle(IntPtr handle) : base(handle) { }

		protected override bool ReleaseHandle()
		{
			LightMeterLib.LMDestroy(handle);
			handle = IntPtr.Zero;
			return true;
		}
	}
}
