namespace Evtetix.Cvb
{
    /// <summary>
    /// Defines what interface should be used to talk with cameras.
    /// </summary>
    public enum AcquisitionStack
    {
        /// <summary>
        /// Use the interfaces provided by the Vin framework.
        /// </summary>
        Vin = 0, 

        /// <summary>
        /// Prefer the Vin interface, if not available use the GenTL interface.
        /// </summary>
        PreferVin = 1,

        /// <summary>
        /// Use the interface provided as CTIs.
        /// </summary>
        GenTL = 2,

        /// <summary>
        /// Prefer the GenTL interface, if not available use the Vin interface.
        /// </summary>
        PreferGenTL = 3,

        /// <summary>
        /// Open the device without any acquisition, e.g. an interface for its node maps.
        /// </summary>
        None = 4
    }
}
