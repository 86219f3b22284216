/*
 * Values a handler writes into the by-reference Answer parameter of ImagePropertyChanged.
 */
using System;

namespace CVGRABBERLib
{
	[Serializable]
	public enum ImagePropertyChangedAnswer
	{
		IMAGEPROPCHANGE_ANSWER_OK = 0,
		IMAGEPROPCHANGE_ANSWER_CANCEL = 1
	}
}
