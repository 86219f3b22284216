using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	/// <summary>
	/// Coclass interface: the grabber's dispatch interface and its events under one name. It
	/// shares the GUID of _DCVgrabber, and new CVgrabber() creates a CVgrabberClass.
	/// </summary>
	[ComImport]
	[Guid("4FC36255-4B46-11D3-9912-0060082C35E6")]
	[CoClass(typeof(CVgrabberClass))]
	public interface CVgrabber : _DCVgrabber, _DCVgrabberEvents_Event
	{
	}
}
