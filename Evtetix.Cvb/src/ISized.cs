/*
 * Read-only contract for objects that expose a Size value as a double.
 */
namespace Evtetix.Cvb
{
    public interface ISized
    {
        double Size { get; }
    }
}
