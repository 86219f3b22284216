/*
 * Operation selector passed as the first argument of ImageSize and ImageOffset.
 */
using System;

namespace CVGRABBERLib
{
	[Serializable]
	public enum ImageRectCommand
	{
		IMAGERECT_CMD_GET = 0,
		IMAGERECT_CMD_SET_AUTODELETE = 1,
		IMAGERECT_CMD_VALIDATE = 2,
		IMAGERECT_CMD_SET = 3,
		IMAGERECT_CMD_RESET = 4
	}
}
