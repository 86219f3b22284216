using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Gets the current operating system.
    /// </summary>
    public static class OperatingSystem
    {
        /// <summary>
        /// Determines whether the current operating system is Windows.
        /// </summary>
        public static bool IsWindows()
        {
            // This is evaluated on every call. StringUtilities relies on it to choose between the
            // Windows and Linux entries of its arrays.
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        /// <summary>
        /// Determines whether the current operating system is Linux.
        /// </summary>
        public static bool IsLinux()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }
    }
}
