/*
 * Integer sync modes for Movie2SetSyncMode; both engines choose SynchronizeAfterCopy.
 */
namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    internal enum SynchronizationMode
    {
        NeverSynchronize = 0,
        SynchronizeBeforeCopy = 1,
        SynchronizeAfterCopy = 2
    }
}
