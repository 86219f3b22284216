namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Caching mode of a node (GenICam standard values).
    /// </summary>
    public enum CacheMode
    {
        /// <summary>
        /// Nothing is cached.
        /// </summary>
        NoCache = 0,

        /// <summary>
        /// Writes go to the device and the cache; reads use the cache.
        /// </summary>
        WriteThrough = 1,

        /// <summary>
        /// Writes go to the device only; reads fill the cache.
        /// </summary>
        WriteAround = 2
    }
}
