using System.Runtime.InteropServices;
namespace CVIMAGELib
{
    /// <summary>
    /// Coclass interface: the image control's dispatch interface and its events under one name. It
    /// shares the GUID of _DCVimage, and new CVimage() creates a CVimageClass.
    /// </summary>
    [ComImport, Guid("A9632CBD-48B9-11D3-990E-0060082C35E6"), CoClass(typeof(CVimageClass))]
    public interface CVimage : _DCVimage, _DCVimageEvents_Event
    {
    }
}
