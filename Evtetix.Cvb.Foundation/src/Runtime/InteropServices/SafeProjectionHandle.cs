using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
	/// <summary>
	/// Owns a native projection, released through the edge library.
	/// </summary>
	internal class SafeProjectionHandle : SafeCvbObjectHandle
	{
		public SafeProjectionHandle(IntPtr handle) : base(handle) { }

		protected override bool ReleaseHandle()
		{
			EdgeLib.ReleaseProjection(handle);
			handle = IntPtr.Zero;
			return true;
		}
	}
}
