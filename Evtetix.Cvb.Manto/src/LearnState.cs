namespace Evtetix.Cvb
{
    /// <summary>
    /// The LearnState enumeration represents the different states
    /// that the algorithm may report about itself.
    /// </summary>
    internal enum LearnState
    {
        /// <summary>Manto is currently learning the new MC.</summary>
        Learning,
        /// <summary>Manto is currently searching for the maximum in all
        /// sample image</summary>
        SearchAll,
        /// <summary>Manto is currently updating the MC</summary>
        Updating,
        /// <summary>Manto has finished</summary>
        Finished,
        /// <summary>Learning has been interrupted</summary>
        Interrupted
    }
}
