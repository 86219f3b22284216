using Evtetix.Cvb;
using Evtetix.Cvb.Runtime.InteropServices;

namespace EditBindings {
    /// <summary>
    /// Members take implicit values 0, 1, 2 and so on in the order listed. Inserting or reordering
    /// one changes every value after it.
    /// </summary>
    internal enum BindingParam
    {
        TLType,
		TLModule,
		DeviceModel,
		DeviceVendor,
		DeviceUID,
		FileID,
    }
    internal enum FileParam
    {
        UID,
		FileType,
		Name,
		Namespace,
		DeviceVendor,
		DeviceModel,
		SchemaVersionMajor,
		SchemaVersionMinor,
		VersionMajor,
		VersionMinor,
		VersionSubMinor,
		IsInUse,
    }
    internal enum LinkParam
    {
        TLType,
		TLModule,
		DeviceModel,
		DeviceVendor,
		DeviceVersion,
		FileID,
    }
    /// <summary>
    /// The listings keep only device entries unless "all" is requested.
    /// </summary>
    internal enum ModuleType
    {
        device,
		tldatastream,
		tldevice,
		tlinterface,
		tlsystem,
		tlbuffer,
		none,
    }


} // EditBindings
