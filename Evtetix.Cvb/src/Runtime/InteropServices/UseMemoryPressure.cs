namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Whether a wrapper reports the size of its native memory to the garbage collector.
    /// </summary>
    public enum UseMemoryPressure
    {
        No = 0,
        Yes = 1,
    }
}
