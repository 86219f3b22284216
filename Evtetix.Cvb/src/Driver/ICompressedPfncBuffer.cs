namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A PFNC buffer whose data is encoded.
    /// </summary>
    public interface ICompressedPfncBuffer : IPfncBuffer
    {
    }
}
