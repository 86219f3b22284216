/*
 * Possible origins of an address; None is zero and the default.
 */
namespace SystemBrowser.SysInfo
{
    internal enum AddressOrigin
    {
        None,
        Static,
        DHCP,
        LLA
    }
}
