/*
 * Parameterless delegate type that ImageUpdated handlers must match.
 */
using System;
using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	[Serializable]
	[ComVisible(false)]
	public delegate void _DCVgrabberEvents_ImageUpdatedEventHandler();
}
