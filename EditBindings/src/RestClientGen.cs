/*
 * Declares the module kinds a registry entry reports through TLModule.
 */
using Evtetix.Cvb;
using Evtetix.Cvb.Runtime.InteropServices;

namespace EditBindings {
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
