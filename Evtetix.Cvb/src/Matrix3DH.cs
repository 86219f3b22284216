/*
 * Holds a 4x4 homogeneous transformation matrix of doubles in row-major order, A11 to A44, with
 * managed addition, subtraction, multiplication and exact equality. It can be built from sixteen
 * values, from four row arrays, or from a Matrix3D, whose linear part is embedded with zero
 * translation. The indexer reads and writes through a pointer to the struct, so it depends on the
 * sixteen values lying back to back in declaration order. Values are copied on assignment, so the
 * setters change only the copy they are called on.
 */
using System;

namespace Evtetix.Cvb
{
   public struct Matrix3DH : IEquatable<Matrix3DH>
   {
      /// <summary>
      /// Each row array must hold at least four elements; only the first four are used, and shorter
      /// arrays throw IndexOutOfRangeException.
      /// </summary>
      public Matrix3DH(double[] row1, double[] row2, double[] row3, double[] row4)
   : this(row1[0], row1[1], row1[2], row1[3],
          row2[0], row2[1], row2[2], row2[3],
          row3[0], row3[1], row3[2], row3[3],
          row4[0], row4[1], row4[2], row4[3])
      {
      }

      public Matrix3DH(double a11, double a12, double a13, double a14,
                       double a21, double a22, double a23, double a24,
                       double a31, double a32, double a33, double a34,
                       double a41, double a42, double a43, double a44)
      {
         A11 = a11;
         A12 = a12;
         A13 = a13;
         A14 = a14;
         A21 = a21;
         A22 = a22;
         A23 = a23;
         A24 = a24;
         A31 = a31;
         A32 = a32;
         A33 = a33;
         A34 = a34;
         A41 = a41;
         A42 = a42;
         A43 = a43;
         A44 = a44;
      }

      /// <summary>
      /// Places the 3x3 block top-left, with a zero fourth column and a last row of 0, 0, 0, 1, so
      /// the result transforms points as the Matrix3D does, with no translation.
      /// </summary>
      public Matrix3DH(Matrix3D matrix)
   : this(matrix.A11, matrix.A12, matrix.A13, 0,
          matrix.A21, matrix.A22, matrix.A23, 0,
          matrix.A31, matrix.A32, matrix.A33, 0,
                   0,          0,          0, 1)
      {
      }

      /// <summary>
      /// Builds a new value on each access, so changing the returned copy never affects later
      /// reads.
      /// </summary>
      public static Matrix3DH Identity
      {
         get => new Matrix3DH(1, 0, 0, 0,
                              0, 1, 0, 0,
                              0, 0, 1, 0,
                              0, 0, 0, 1);
      }

      /// <summary>
      /// These are declared row by row, and the indexer depends on that order, so reordering the
      /// properties changes which element an index reaches.
      /// </summary>
      public double A11 { get; set; }
      public double A12 { get; set; }
      public double A13 { get; set; }
      public double A14 { get; set; }

      public double A21 { get; set; }
      public double A22 { get; set; }
      public double A23 { get; set; }
      public double A24 { get; set; }

      public double A31 { get; set; }
      public double A32 { get; set; }
      public double A33 { get; set; }
      public double A34 { get; set; }

      public double A41 { get; set; }
      public double A42 { get; set; }
      public double A43 { get; set; }
      public double A44 { get; set; }

      public unsafe double this[int row, int column]
      {
         get {
            if (row > 3 || row < 0)
               throw new ArgumentOutOfRangeException(nameof(row));
            if (column > 3 || column < 0)
               throw new ArgumentOutOfRangeException(nameof(column));
            // A long and a double both take 8 bytes, so offset row * 4 + column selects the
            // element. For example, row 2, column 3 gives 11, which is A34.
            fixed (Matrix3DH* ptr = &this)
               return *((double*)(void*)((long*)ptr + (row * 4 + column)));
         }
         set {
            if (row > 3 || row < 0)
               throw new ArgumentOutOfRangeException(nameof(row));
            if (column > 3 || column < 0)
               throw new ArgumentOutOfRangeException(nameof(column));
            fixed (Matrix3DH* ptr = &this)
               *((double*)(void*)((long*)ptr + (row * 4 + column))) = value;
         }
      }

      public static Matrix3DH operator +(Matrix3DH lhs, Matrix3DH rhs)
     => new Matrix3DH(lhs.A11 + rhs.A11, lhs.A12 + rhs.A12, lhs.A13 + rhs.A13, lhs.A14 + rhs.A14,
                      lhs.A21 + rhs.A21, lhs.A22 + rhs.A22, lhs.A23 + rhs.A23, lhs.A24 + rhs.A24,
                      lhs.A31 + rhs.A31, lhs.A32 + rhs.A32, lhs.A33 + rhs.A33, lhs.A34 + rhs.A34,
                      lhs.A41 + rhs.A41, lhs.A42 + rhs.A42, lhs.A43 + rhs.A43, lhs.A44 + rhs.A44);

      public static Matrix3DH operator -(Matrix3DH lhs, Matrix3DH rhs)
         => new Matrix3DH(lhs.A11 - rhs.A11, lhs.A12 - rhs.A12, lhs.A13 - rhs.A13, lhs.A14 - rhs.A14,
                          lhs.A21 - rhs.A21, lhs.A22 - rhs.A22, lhs.A23 - rhs.A23, lhs.A24 - rhs.A24,
                          lhs.A31 - rhs.A31, lhs.A32 - rhs.A32, lhs.A33 - rhs.A33, lhs.A34 - rhs.A34,
                          lhs.A41 - rhs.A41, lhs.A42 - rhs.A42, lhs.A43 - rhs.A43, lhs.A44 - rhs.A44);

      public static Matrix3DH operator *(Matrix3DH lhs, Matrix3DH rhs)
      {
         // This is the row-by-column product, and rhs is applied first to a column vector. When
         // both last rows are 0, 0, 0, 1, the product keeps that last row, so composing two affine
         // transforms stays affine.
         var m11 = lhs.A11 * rhs.A11 + lhs.A12 * rhs.A21 + lhs.A13 * rhs.A31 + lhs.A14 * rhs.A41;
         var m12 = lhs.A11 * rhs.A12 + lhs.A12 * rhs.A22 + lhs.A13 * rhs.A32 + lhs.A14 * rhs.A42;
         var m13 = lhs.A11 * rhs.A13 + lhs.A12 * rhs.A23 + lhs.A13 * rhs.A33 + lhs.A14 * rhs.A43;
         var m14 = lhs.A11 * rhs.A14 + lhs.A12 * rhs.A24 + lhs.A13 * rhs.A34 + lhs.A14 * rhs.A44;

         var m21 = lhs.A21 * rhs.A11 + lhs.A22 * rhs.A21 + lhs.A23 * rhs.A31 + lhs.A24 * rhs.A41;
         var m22 = lhs.A21 * rhs.A12 + lhs.A22 * rhs.A22 + lhs.A23 * rhs.A32 + lhs.A24 * rhs.A42;
         var m23 = lhs.A21 * rhs.A13 + lhs.A22 * rhs.A23 + lhs.A23 * rhs.A33 + lhs.A24 * rhs.A43;
         var m24 = lhs.A21 * rhs.A14 + lhs.A22 * rhs.A24 + lhs.A23 * rhs.A34 + lhs.A24 * rhs.A44;

         var m31 = lhs.A31 * rhs.A11 + lhs.A32 * rhs.A21 + lhs.A33 * rhs.A31 + lhs.A34 * rhs.A41;
         var m32 = lhs.A31 * rhs.A12 + lhs.A32 * rhs.A22 + lhs.A33 * rhs.A32 + lhs.A34 * rhs.A42;
         var m33 = lhs.A31 * rhs.A13 + lhs.A32 * rhs.A23 + lhs.A33 * rhs.A33 + lhs.A34 * rhs.A43;
         var m34 = lhs.A31 * rhs.A14 + lhs.A32 * rhs.A24 + lhs.A33 * rhs.A34 + lhs.A34 * rhs.A44;

         var m41 = lhs.A41 * rhs.A11 + lhs.A42 * rhs.A21 + lhs.A43 * rhs.A31 + lhs.A44 * rhs.A41;
         var m42 = lhs.A41 * rhs.A12 + lhs.A42 * rhs.A22 + lhs.A43 * rhs.A32 + lhs.A44 * rhs.A42;
         var m43 = lhs.A41 * rhs.A13 + lhs.A42 * rhs.A23 + lhs.A43 * rhs.A33 + lhs.A44 * rhs.A43;
         var m44 = lhs.A41 * rhs.A14 + lhs.A42 * rhs.A24 + lhs.A43 * rhs.A34 + lhs.A44 * rhs.A44;

         return new Matrix3DH(m11, m12, m13, m14,
                              m21, m22, m23, m24,
                              m31, m32, m33, m34,
                              m41, m42, m43, m44);
      }

      /// <summary>
      /// Exact element comparison: a NaN makes two matrices unequal, and values that differ only by
      /// rounding also compare unequal.
      /// </summary>
      public static bool operator ==(Matrix3DH lhs, Matrix3DH rhs)
         => (lhs.A11 == rhs.A11) && (lhs.A12 == rhs.A12) && (lhs.A13 == rhs.A13) && (lhs.A14 == rhs.A14) &&
            (lhs.A21 == rhs.A21) && (lhs.A22 == rhs.A22) && (lhs.A23 == rhs.A23) && (lhs.A24 == rhs.A24) &&
            (lhs.A31 == rhs.A31) && (lhs.A32 == rhs.A32) && (lhs.A33 == rhs.A33) && (lhs.A34 == rhs.A34) &&
            (lhs.A41 == rhs.A41) && (lhs.A42 == rhs.A42) && (lhs.A43 == rhs.A43) && (lhs.A44 == rhs.A44);

      public static bool operator !=(Matrix3DH lhs, Matrix3DH rhs)
         => !(lhs == rhs);

      /// <summary>
      /// Returns false for null and for any boxed value that is not a Matrix3DH.
      /// </summary>
      public override bool Equals(object obj)
         => (obj is Matrix3DH) && Equals((Matrix3DH)obj);

      public bool Equals(Matrix3DH obj)
      {
         return (A11 == obj.A11) && (A12 == obj.A12) && (A13 == obj.A13) && (A14 == obj.A14) &&
                (A21 == obj.A21) && (A22 == obj.A22) && (A23 == obj.A23) && (A24 == obj.A24) &&
                (A31 == obj.A31) && (A32 == obj.A32) && (A33 == obj.A33) && (A34 == obj.A34) &&
                (A41 == obj.A41) && (A42 == obj.A42) && (A43 == obj.A43) && (A44 == obj.A44);
      }

#pragma warning disable CA1307 // Specify StringComparison for clarity. Doesn't matter since we just use it for the hash code
      public override int GetHashCode()
         => A11.GetHashCode() | A12.GetHashCode() | A13.GetHashCode() | A14.GetHashCode() |
            A21.GetHashCode() | A22.GetHashCode() | A23.GetHashCode() | A24.GetHashCode() |
            A31.GetHashCode() | A32.GetHashCode() | A33.GetHashCode() | A34.GetHashCode() |
            A41.GetHashCode() | A42.GetHashCode() | A43.GetHashCode() | A44.GetHashCode();
#pragma warning restore CA1307
   }
}
