namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Result of a wait for the next image or composite. The numbers are the wait status the
    /// native acquisition engine reports.
    /// </summary>
    public enum WaitStatus
    {
        /// <summary>
        /// Data was delivered.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// No data arrived within the timeout.
        /// </summary>
        Timeout = 1,

        /// <summary>
        /// The acquisition was aborted while waiting.
        /// </summary>
        Abort = 2
    }
}
