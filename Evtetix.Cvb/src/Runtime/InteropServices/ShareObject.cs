namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Whether a wrapper shares (adds a reference to) a native handle or takes over the reference
    /// it was given.
    /// </summary>
    public enum ShareObject
    {
        No = 0,
        Yes = 1,
    }
}
