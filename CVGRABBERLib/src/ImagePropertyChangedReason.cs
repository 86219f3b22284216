/*
 * Values passed as ReasonForCall, the first argument of ImagePropertyChanged.
 */
using System;

namespace CVGRABBERLib
{
	[Serializable]
	public enum ImagePropertyChangedReason
	{
		IMAGEPROPCHANGE_REASON_BFORE_IMAGE_CHANGE = 0,
		IMAGEPROPCHANGE_REASON_AFTER_IMAGE_CHANGE = 1,
		IMAGEPROPCHANGE_REASON_NEW_IMAGESIZE = 2,
		IMAGEPROPCHANGE_REASON_TIMEOUT = 3
	}
}
