using System.Runtime.InteropServices;

namespace CVCore3DViewerLib
{
    /// <summary>
    /// The event of _DCVCore3DViewerEvents as a .NET event; _DCVCore3DViewerEvents_EventProvider
    /// turns each subscription into a connection-point sink.
    /// </summary>
    [ComEventInterface(typeof(_DCVCore3DViewerEvents), typeof(_DCVCore3DViewerEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _DCVCore3DViewerEvents_Event
    {
        event _DCVCore3DViewerEvents_OnSelectorBoxMoveEventHandler OnSelectorBoxMove;
    }
}
