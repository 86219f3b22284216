using System;

namespace Evtetix.Cvb.Runtime.InteropServices
{
	/// <summary>
	/// Owns a native foundation object; it is released like any other CVB object.
	/// </summary>
	internal class SafeFoundationHandle : SafeCvbObjectHandle
	{
		public SafeFoundationHandle(IntPtr handle) : base(handle) { }
	}
}
