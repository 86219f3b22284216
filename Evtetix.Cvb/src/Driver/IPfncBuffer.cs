namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A buffer holding data in a PFNC pixel format.
    /// </summary>
    public interface IPfncBuffer : IBuffer
    {
    }
}
