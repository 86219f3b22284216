/*
 * Read-only contract for a point given by double X and Y coordinates.
 */
namespace Evtetix.Cvb
{
    public interface IPosition
    {
        double X { get; }
        double Y { get; }
    }
}
