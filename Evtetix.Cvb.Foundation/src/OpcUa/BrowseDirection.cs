namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Defines the browse direction of references.
    /// </summary>
    public enum BrowseDirection
    {
        /// <summary>
        /// Forward direction.
        /// </summary>
        Forward,
        /// <summary>
        /// Inverse direction.
        /// </summary>
        Inverse
    }
}
