/*
 * Integer acquisition modes for Movie2SetAcqMode; both engines choose AddFrame.
 */
namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    internal enum AcquisitionMode
    {
        AddFrame = 0,
        Synchronous = 1,
        Asynchronous = 2
    }
}
