namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Access mode of a node; the values are those the native node info returns (as the classic
    /// TAccessMode numbers them).
    /// </summary>
    public enum AccessMode
    {
        /// <summary>
        /// Not implemented.
        /// </summary>
        NI = 0,

        /// <summary>
        /// Not available.
        /// </summary>
        NA = 1,

        /// <summary>
        /// Read only.
        /// </summary>
        RO = 2,

        /// <summary>
        /// Write only.
        /// </summary>
        WO = 3,

        /// <summary>
        /// Read and write.
        /// </summary>
        RW = 4,

        NotImplemented = NI,
        NotAvailable = NA,
        ReadOnly = RO,
        ReadWrite = RW
    }
}
