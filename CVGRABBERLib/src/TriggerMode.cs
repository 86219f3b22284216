/*
 * Values of the TriggerMode property on CVgrabberClass and _DCVgrabber.
 */
using System;

namespace CVGRABBERLib
{
	[Serializable]
	public enum TriggerMode
	{
		TriggerDisable = 0,
		TriggerOnField = 1,
		TriggerResetRestart = 2
	}
}
