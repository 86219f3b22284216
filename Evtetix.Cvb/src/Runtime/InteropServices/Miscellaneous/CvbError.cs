namespace Evtetix.Cvb.Runtime.InteropServices.Miscellaneous
{
    /// <summary>
    /// Result codes for failures that the native call reports only as false; the values are the
    /// matching <see cref="ErrorCodes"/>.
    /// </summary>
    internal enum CvbError
    {
        /// <summary>
        /// The data type of the image is not supported by the function.
        /// </summary>
        ImageTypeMismatch = ErrorCodes.UnsupportedDatatype,

        /// <summary>
        /// The native function failed without giving a reason.
        /// </summary>
        PluginError = ErrorCodes.Error,
    }
}
