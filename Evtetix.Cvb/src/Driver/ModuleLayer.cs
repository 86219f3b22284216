namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Level of an entry in the discovery tree, as given by the "lvl" of an access token and by
    /// <see cref="DiscoveryProperties.DiscoveryLayer"/>.
    /// </summary>
    public enum ModuleLayer
    {
        Unknown = 0,
        System = 1,
        VideoInput = 2,
        TransportLayer = 3,
        Interface = 4,
        Device = 5,
        Stream = 6
    }
}
