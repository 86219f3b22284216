using System;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Verification flags applied when a node value is set or read; passed to native code as an int.
    /// </summary>
    [Flags]
    public enum ReadWriteVerify
    {
        /// <summary>
        /// No verification.
        /// </summary>
        None = 0,

        /// <summary>
        /// A written value is read back.
        /// </summary>
        ReadBack = 1,

        /// <summary>
        /// The value is checked against the node's range.
        /// </summary>
        CheckRange = 2,

        /// <summary>
        /// A failed verification throws.
        /// </summary>
        ThrowOnError = 4
    }
}
