/*
 * Wraps native Manto image-list and classifier pointers in safe handles, so each is passed to its
 * matching Manto release call when the handle is disposed or finalized.
 */
using Microsoft.Win32.SafeHandles;

namespace Evtetix.Cvb.Runtime.InteropServices
{
	#region Manto Handles

	internal class SafeMantoImageListHandle : SafeCvbObjectHandle
	{
		public SafeMantoImageListHandle(System.IntPtr handle)
			: base(handle)
		{
		}

		protected override bool ReleaseHandle()
		{
			Evtetix.Cvb.MantoLib.ReleaseImageList(handle);
			handle = System.IntPtr.Zero;
			return true;
		}
	}

	internal class SafeMantoClassifierHandle : SafeCvbObjectHandle
	{
		public SafeMantoClassifierHandle(System.IntPtr handle)
			: base(handle)
		{
		}

		protected override bool ReleaseHandle()
		{
			Evtetix.Cvb.MantoLib.ReleaseMC(handle);
			// Clears the stored pointer once ReleaseMC has received it, so the field no longer
			// holds the released value.
			handle = System.IntPtr.Zero;
			return true;
		}
	}

	#endregion Manto Handles
}
