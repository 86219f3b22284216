/*
 * Contract for an area that exposes its coordinate system and its area as a double.
 */
namespace Evtetix.Cvb
{
    public interface IAreaOfInterest
    {
        CoordinateSystemType CoordinateSystem { get; }
        double Area { get; }
    }
}
