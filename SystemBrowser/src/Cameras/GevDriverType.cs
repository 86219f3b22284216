/*
 * Driver kind chosen from an InterfaceDesc prefix; Unknown when none matches.
 */
namespace SystemBrowser.Cameras
{
    public enum GevDriverType
    {
        Unknown,
        FD,
        SD
    }
}
