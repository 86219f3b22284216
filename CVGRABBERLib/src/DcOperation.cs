/*
 * Operation codes passed as CommandOperation to SendStringCommandEx; in hex they are 0,
 * 0x10000000, 0x20000000, 0x30000000 and 0x40000000.
 */
using System;

namespace CVGRABBERLib
{
	[Serializable]
	public enum DcOperation
	{
		DC_GET = 0,
		DC_SET = 268435456,
		DC_GETMIN = 536870912,
		DC_GETMAX = 805306368,
		DC_VERIFY = 1073741824
	}
}
