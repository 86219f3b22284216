namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// State of the acquisition engine of a <see cref="CompositeStreamBase"/>.
    /// </summary>
    public enum AcquisitionState
    {
        Stopped = 0,
        Started = 1,
        Stopping = 2,
        AbortingStop = 3
    }
}
