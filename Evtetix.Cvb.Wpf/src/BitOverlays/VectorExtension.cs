/*
 * Returns a perpendicular vector of equal length: (Y, -X) for Direction.Clockwise, (-Y, X) for any
 * other direction.
 */
using System.Windows;

namespace Evtetix.Cvb.Wpf.BitOverlays
{
    internal static class VectorExtension
    {
        public static Vector GetOrthogonal(this Vector v, Direction direction)
        {
            if (direction == Direction.Clockwise)
            {
                return new Vector(v.Y, -v.X);
            }
            return new Vector(-v.Y, v.X);
        }
    }
}
