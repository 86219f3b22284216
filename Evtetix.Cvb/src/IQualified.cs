/*
 * Read-only contract for objects that expose a Quality value as a double.
 */
namespace Evtetix.Cvb
{
    public interface IQualified
    {
        double Quality { get; }
    }
}
