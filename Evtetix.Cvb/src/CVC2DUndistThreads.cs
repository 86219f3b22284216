namespace Evtetix.Cvb
{
    /// <summary>
    /// Defines the number of used threads for soft-/hardware based image
    /// warping, may be OR'd to other CVC2DHardSoftWarping instances
    /// </summary>
    internal enum CVC2DUndistThreads
    {
        /// <summary>
        /// automatic thread count detection
        /// </summary>
        CVC2DUndistThreadsAuto   = -1,

        /// <summary>
        /// single-thread image warping
        /// </summary>
        CVC2DUndistThreadsSingle = 0x00,

        /// <summary>
        /// thread pair for image warping
        /// </summary>
        CVC2DUndistThreads2      = 0x02,

        /// <summary>
        /// four cores used for image warping
        /// </summary>
        CVC2DUndistThreads4      = 0x04,

        /// <summary>
        /// eight cores used for image warping
        /// </summary>
        CVC2DUndistThreads8      = 0x08,

        /// <summary>
        /// sixteen cores used for image warping
        /// </summary>
        CVC2DUndistThreads16     = 0x10
    }
}
