using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    /// <summary>
    /// Coclass interface: the ring buffer's dispatch interface and its events under one name. It
    /// shares the GUID of _DCVringbuffer, and new CVringbuffer() creates a CVringbufferClass.
    /// </summary>
    [ComImport, Guid("D7173A50-C325-46CF-BBC0-68F91642E6BE"), CoClass(typeof(CVringbufferClass))]
    public interface CVringbuffer : _DCVringbuffer, _DCVringbufferEvents_Event
    {
    }
}
