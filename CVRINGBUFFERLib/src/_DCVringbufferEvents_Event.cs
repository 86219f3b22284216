using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    /// <summary>
    /// The events of _DCVringbufferEvents as .NET events; _DCVringbufferEvents_EventProvider turns
    /// each subscription into a connection-point sink.
    /// </summary>
    [ComEventInterface(typeof(_DCVringbufferEvents), typeof(_DCVringbufferEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
    public interface _DCVringbufferEvents_Event
    {
        event _DCVringbufferEvents_CVCErrorEventHandler CVCError;
        event _DCVringbufferEvents_ImageUpdatedEventHandler ImageUpdated;
    }
}
