/*
 * Declares two internal modeling availability values with fixed numbers.
 */
namespace Evtetix.Cvb.Foundation.OpcUa
{
    internal enum ModelingAvailability
    {
        /// <summary>
        /// The numbers are explicit, so reordering members keeps their values.
        /// </summary>
        Mandatory = 78,
        Optional = 80
    }
}
