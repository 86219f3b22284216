using System.Runtime.InteropServices;
namespace CVIMAGELib
{
    /// <summary>
    /// The events of _DCVimageEvents as .NET events; _DCVimageEvents_EventProvider turns each
    /// subscription into a connection-point sink.
    /// </summary>
    [ComEventInterface(typeof(_DCVimageEvents), typeof(_DCVimageEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
    public interface _DCVimageEvents_Event
    {
        event _DCVimageEvents_StartOfLineEventHandler StartOfLine;
        event _DCVimageEvents_EndOfLineEventHandler EndOfLine;
        event _DCVimageEvents_NextPixelEventHandler NextPixel;
        event _DCVimageEvents_CVCErrorEventHandler CVCError;
        event _DCVimageEvents_ImageSnapedEventHandler ImageSnaped;
        event _DCVimageEvents_ImageUpdatedEventHandler ImageUpdated;
    }
}
