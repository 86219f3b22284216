/*
 * Per-axis scale factors; Identity is 1 on every axis, whereas default(Factors3D) is 0 on every
 * axis.
 */
namespace Evtetix.Cvb
{
   public struct Factors3D
   {
      public Factors3D(double x, double y, double z)
      {
         X = x;
         Y = y;
         Z = z;
      }

      public static Factors3D Identity { get => new Factors3D(1.0, 1.0, 1.0); }

      public double X { get; set; }
      public double Y { get; set; }
      public double Z { get; set; }
   }
}
