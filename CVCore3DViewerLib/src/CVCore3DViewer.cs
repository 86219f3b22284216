using System.Runtime.InteropServices;

namespace CVCore3DViewerLib
{
    /// <summary>
    /// Coclass interface: the viewer's dispatch interface and its events under one name. It shares
    /// the GUID of _DCVCore3DViewer, and new CVCore3DViewer() creates a CVCore3DViewerClass.
    /// </summary>
    [ComImport()]
    [Guid("2F820AED-1F7E-4DA9-9969-FAA0B15DC7CC")]
    [CoClass(typeof(CVCore3DViewerClass))]
    public interface CVCore3DViewer : _DCVCore3DViewer, _DCVCore3DViewerEvents_Event
    {
    }
}
