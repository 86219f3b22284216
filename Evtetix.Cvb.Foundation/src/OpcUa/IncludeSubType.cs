namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Yes is zero, so a default or unset value means true, not false.
    /// </summary>
    internal enum IncludeSubType
    {
        /// <summary>
        /// Equivalent to true.
        /// </summary>
        Yes = 0,
        /// <summary>
        /// Equivalent to false.
        /// </summary>
        No = 1
    }
}
