using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	/// <summary>
	/// The events of _DCVgrabberEvents as .NET events; _DCVgrabberEvents_EventProvider turns each
	/// subscription into a connection-point sink.
	/// </summary>
	[ComEventInterface(typeof(_DCVgrabberEvents), typeof(_DCVgrabberEvents_EventProvider))]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComVisible(false)]
	public interface _DCVgrabberEvents_Event
	{
		event _DCVgrabberEvents_ImageUpdatedEventHandler ImageUpdated;

		event _DCVgrabberEvents_CVCErrorEventHandler CVCError;

		event _DCVgrabberEvents_ImagePropertyChangedEventHandler ImagePropertyChanged;
	}
}
