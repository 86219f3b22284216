namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// How the buffers of a ring buffer are locked. The numbers are the driver's lock mode values.
    /// </summary>
    public enum RingBufferLockMode
    {
        /// <summary>
        /// Buffers are released again by the driver as acquisition goes on.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Buffers are not locked.
        /// </summary>
        Off = 1,

        /// <summary>
        /// Every filled buffer stays locked until it is unlocked.
        /// </summary>
        On = 2
    }
}
