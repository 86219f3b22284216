/*
 * Read-only contract for objects that expose a Scale value as a double.
 */
namespace Evtetix.Cvb
{
    public interface IScaled
    {
        double Scale { get; }
    }
}
