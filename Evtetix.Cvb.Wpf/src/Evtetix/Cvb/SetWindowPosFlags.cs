/*
 * Flag values for the Win32 SetWindowPos call, which can be OR-combined.
 */
#region Using directives

using System;

#endregion

namespace Evtetix.Cvb {
	[Flags]
	internal enum SetWindowPosFlags : uint {
		NoMove = 2u,
		NoZOrder = 4u,
	}
}
