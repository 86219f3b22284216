using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Access modes which can be combined with bit operators
    /// to denote read, write or read+write access.
    /// </summary>
    [Flags]
    public enum ImageDataLockMode
    {
        /// <summary>
        /// Read access.
        /// </summary>
        ReadOnly = 0x1,
        /// <summary>
        /// Write access.
        /// </summary>
        WriteOnly = 0x2,
        /// <summary>
        /// combination of <see cref="ReadOnly"/> and 
        /// <see cref="WriteOnly"/>
        /// </summary>
        ReadWrite = 0x3,
    }
}
