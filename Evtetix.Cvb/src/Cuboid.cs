/*
 * Axis-aligned box given as one value range per axis; the fields are public and mutable, and every
 * copy is independent.
 */
namespace Evtetix.Cvb
{
   public struct Cuboid
   {
      public ValueRange<double> X;
      public ValueRange<double> Y;
      public ValueRange<double> Z;

      public Cuboid(ValueRange<double> xRange, ValueRange<double> yRange, ValueRange<double> zRange)
      {
         X = xRange;
         Y = yRange;
         Z = zRange;
      }
   }
}
