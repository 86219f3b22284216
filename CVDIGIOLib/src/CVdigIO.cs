namespace CVDIGIOLib {
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Coclass interface: the digital I/O control's dispatch interface and its events under one
    /// name. It shares the GUID of _DCVdigIO, and new CVdigIO() creates a CVdigIOClass.
    /// </summary>
    [ComImport()]
    [Guid("5F1B444B-ADDC-4CEC-8327-17E498C33507")]
    [CoClass(typeof(CVdigIOClass))]
    public interface CVdigIO : _DCVdigIO, _DCVdigIOEvents_Event {
    }
}
