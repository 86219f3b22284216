namespace CVDIGIOLib {
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The events of _DCVdigIOEvents as .NET events; _DCVdigIOEvents_EventProvider turns each
    /// subscription into a connection-point sink.
    /// </summary>
    [ComEventInterface(typeof(_DCVdigIOEvents), typeof(_DCVdigIOEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _DCVdigIOEvents_Event {
        
        event _DCVdigIOEvents_CVCErrorEventHandler CVCError;
        
        event _DCVdigIOEvents_ImageUpdatedEventHandler ImageUpdated;
        
        event _DCVdigIOEvents_ListenerEventHandler Listener;
        
        event _DCVdigIOEvents_TogglerEventHandler Toggler;
    }
}
