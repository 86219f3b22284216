/*
 * Contract for objects that expose a read-only name string.
 */
namespace Evtetix.Cvb
{
    public interface INamed
    {
        string Name { get; }
    }
}
