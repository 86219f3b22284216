/*
 * A sequentially laid-out struct mirrors a native search result: a quality score, then a
 * transformation held as sixteen inline doubles.
 */
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Polimago
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct SearchResultInternal
	{
		internal double _quality;
		internal Transformation _g;

		[StructLayout(LayoutKind.Sequential)]
		internal struct Transformation
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public double[] Values;
		}
	}
}
