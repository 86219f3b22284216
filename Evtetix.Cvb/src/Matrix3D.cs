/*
 * Holds a 3x3 matrix of doubles in row-major order, A11 to A33, with arithmetic, equality and
 * conversions to and from rotation angles. Element arithmetic runs in managed code, while
 * rotation, scale and inversion pin the struct or a temporary array and let the native library
 * read or write the nine doubles. The indexer and those native calls rely on the nine values lying
 * back to back in declaration order. The struct is mutable, so Invert and the setters change only
 * the copy they are called on.
 */
using System;

namespace Evtetix.Cvb
{
   public struct Matrix3D : IEquatable<Matrix3D>
   {
      /// <summary>
      /// Each row array needs at least three elements; extra elements are ignored, and shorter
      /// arrays throw IndexOutOfRangeException.
      /// </summary>
      public Matrix3D(double[] row1, double[] row2, double[] row3)
         : this(row1[0], row1[1], row1[2], row2[0], row2[1], row2[2], row3[0], row3[1], row3[2])
      {
      }

      /// <summary>
      /// Reads only the top-left 3x3 block, so larger arrays are accepted and smaller ones throw.
      /// </summary>
      public Matrix3D(double[,] arr)
         : this(arr[0, 0], arr[0, 1], arr[0, 2], arr[1, 0], arr[1, 1], arr[1, 2], arr[2, 0], arr[2, 1], arr[2, 2])
      {
      }

      public Matrix3D(double a11, double a12, double a13,
                      double a21, double a22, double a23,
                      double a31, double a32, double a33)
      {
         A11 = a11;
         A12 = a12;
         A13 = a13;
         A21 = a21;
         A22 = a22;
         A23 = a23;
         A31 = a31;
         A32 = a32;
         A33 = a33;
      }

      public unsafe Matrix3D(RotationAngles3D rotationAngles)
      {
         // The native call fills this temporary array, and its elements are then copied into the
         // properties one by one; the angles are passed in degrees.
         var matrix = new double[3, 3];
         int returnCode;
         fixed (double* ptr = &matrix[0, 0])
            returnCode = CVCore3DLib.RotationMatrixFromRotationAngles(rotationAngles.Alpha.Deg, rotationAngles.Beta.Deg, rotationAngles.Gamma.Deg, new IntPtr(ptr));

         if (returnCode < 0)
            throw CvbException.FromCvbResult(returnCode, "Error creating 3D matrix from rotation angles");

         A11 = matrix[0, 0];
         A12 = matrix[0, 1];
         A13 = matrix[0, 2];
         A21 = matrix[1, 0];
         A22 = matrix[1, 1];
         A23 = matrix[1, 2];
         A31 = matrix[2, 0];
         A32 = matrix[2, 1];
         A33 = matrix[2, 2];
      }

      public unsafe Matrix3D(RotationAngles3D rotationAngles, Factors3D scale)
      {
         var matrix = new double[3, 3];
         int returnCode;
         fixed (double* ptr = &matrix[0, 0])
            returnCode = CVCore3DLib.MatrixFromRotationAnglesScale(rotationAngles.Alpha.Deg, rotationAngles.Beta.Deg, rotationAngles.Gamma.Deg, scale, new IntPtr(ptr));

         if (returnCode < 0)
            throw CvbException.FromCvbResult(returnCode, "Error creating 3D matrix from rotation angles");

         A11 = matrix[0, 0];
         A12 = matrix[0, 1];
         A13 = matrix[0, 2];
         A21 = matrix[1, 0];
         A22 = matrix[1, 1];
         A23 = matrix[1, 2];
         A31 = matrix[2, 0];
         A32 = matrix[2, 1];
         A33 = matrix[2, 2];
      }

      public double A11 { get; set; }
      public double A12 { get; set; }
      public double A13 { get; set; }
      public double A21 { get; set; }
      public double A22 { get; set; }
      public double A23 { get; set; }
      public double A31 { get; set; }
      public double A32 { get; set; }
      public double A33 { get; set; }

      public unsafe RotationAngles3D RotationAngles()
      {
         double alpha, beta, gamma;
         int returnCode;
         // Pinning this gives the native library a pointer to the nine consecutive doubles.
         fixed (Matrix3D* ptr = &this)
            returnCode = CVCore3DLib.RotationAnglesFromRotationMatrix(new IntPtr(ptr), out alpha, out beta, out gamma);

         if (returnCode < 0)
            throw CvbException.FromCvbResult(returnCode, "Error calculating rotation angles.");

         return new RotationAngles3D(Angle.FromDegrees(alpha), Angle.FromDegrees(beta), Angle.FromDegrees(gamma));
      }

      public unsafe Tuple<RotationAngles3D, Factors3D, double> RotationAnglesScale()
      {
         double alpha, beta, gamma;
         Factors3D scale = default;
         double approximationErr = -1;

         int returnCode;
         fixed (Matrix3D* ptr = &this)
            returnCode = CVCore3DLib.RotationAnglesScaleFromMatrix(new IntPtr(ptr), out alpha, out beta, out gamma, out scale);

         // If exact extraction fails, an approximation is tried. The third tuple item stays -1
         // when the exact path succeeds; otherwise it holds the approximation error that the
         // native call reports.
         if (returnCode < 0)
         {
            fixed (Matrix3D* ptr = &this)
               returnCode = CVCore3DLib.RotationAnglesScaleFromMatrixApproximation(new IntPtr(ptr), out alpha, out beta, out gamma, out scale, out approximationErr);
         }

         if (returnCode < 0)
            throw CvbException.FromCvbResult(returnCode, "Error calculating rotation angles and scale.");

         return Tuple.Create(new RotationAngles3D(Angle.FromDegrees(alpha), Angle.FromDegrees(beta), Angle.FromDegrees(gamma)), scale, approximationErr);
      }

      public void Invert()
      {
         // Replaces this value with its inverse. A failure throws before anything is assigned, so
         // the matrix stays unchanged.
         this = Inverse();
      }

      public unsafe Matrix3D Inverse()
      {
         var result = new double[3, 3];
         int returnCode;

         fixed (Matrix3D* ptr = &this)
            fixed (double* resultPtr = &result[0, 0])
               returnCode = CVCore3DLib.InvertMatrix(new IntPtr(ptr), new IntPtr(resultPtr));

         if (returnCode < 0)
            throw CvbException.FromCvbResult(returnCode, "Error inverting matrix");

         return new Matrix3D(result);
      }

      public unsafe double this[int row, int column]
      {
         get {
            if (row < 0 || row > 2)
               throw new ArgumentOutOfRangeException(nameof(row));
            if (column < 0 || column > 2)
               throw new ArgumentOutOfRangeException(nameof(column));
            // A double takes 8 bytes, like a long, so stepping a long pointer by row * 3 + column
            // lands on that element. For example, row 1, column 2 gives offset 5, which is A23.
            fixed (Matrix3D* ptr = &this)
               return *((double*)(void*)((long*)ptr + (row * 3 + column)));
         }
         set {
            if (row < 0 || row > 2)
               throw new ArgumentOutOfRangeException(nameof(row));
            if (column < 0 || column > 2)
               throw new ArgumentOutOfRangeException(nameof(column));
            fixed (Matrix3D* ptr = &this)
               *((double*)(void*)((long*)ptr + (row * 3 + column))) = value;
         }
      }

      public static Matrix3D operator +(Matrix3D lhs, Matrix3D rhs)
         => new Matrix3D(lhs.A11 + rhs.A11, lhs.A12 + rhs.A12, lhs.A13 + rhs.A13,
                         lhs.A21 + rhs.A21, lhs.A22 + rhs.A22, lhs.A23 + rhs.A23,
                         lhs.A31 + rhs.A31, lhs.A32 + rhs.A32, lhs.A33 + rhs.A33);

      public static Matrix3D operator -(Matrix3D lhs, Matrix3D rhs)
         => new Matrix3D(lhs.A11 - rhs.A11, lhs.A12 - rhs.A12, lhs.A13 - rhs.A13,
                         lhs.A21 - rhs.A21, lhs.A22 - rhs.A22, lhs.A23 - rhs.A23,
                         lhs.A31 - rhs.A31, lhs.A32 - rhs.A32, lhs.A33 - rhs.A33);

      public static Matrix3D operator *(Matrix3D lhs, Matrix3D rhs)
      {
         // Each entry is a row of lhs times a column of rhs, so (lhs * rhs) applied to a column
         // vector applies rhs first. The product is not commutative.
         var m11 = lhs.A11 * rhs.A11 + lhs.A12 * rhs.A21 + lhs.A13 * rhs.A31;
         var m12 = lhs.A11 * rhs.A12 + lhs.A12 * rhs.A22 + lhs.A13 * rhs.A32;
         var m13 = lhs.A11 * rhs.A13 + lhs.A12 * rhs.A23 + lhs.A13 * rhs.A33;

         var m21 = lhs.A21 * rhs.A11 + lhs.A22 * rhs.A21 + lhs.A23 * rhs.A31;
         var m22 = lhs.A21 * rhs.A12 + lhs.A22 * rhs.A22 + lhs.A23 * rhs.A32;
         var m23 = lhs.A21 * rhs.A13 + lhs.A22 * rhs.A23 + lhs.A23 * rhs.A33;

         var m31 = lhs.A31 * rhs.A11 + lhs.A32 * rhs.A21 + lhs.A33 * rhs.A31;
         var m32 = lhs.A31 * rhs.A12 + lhs.A32 * rhs.A22 + lhs.A33 * rhs.A32;
         var m33 = lhs.A31 * rhs.A13 + lhs.A32 * rhs.A23 + lhs.A33 * rhs.A33;

         return new Matrix3D(m11, m12, m13,
                             m21, m22, m23,
                             m31, m32, m33);
      }

      /// <summary>
      /// Because this is a static readonly field, a method such as Invert called on it acts on a
      /// copy and leaves Identity unchanged.
      /// </summary>
      public static readonly Matrix3D Identity = new Matrix3D(1, 0, 0, 0, 1, 0, 0, 0, 1);

      /// <summary>
      /// Compares exactly with ==, so a matrix holding NaN is never equal, even to itself, and
      /// values that differ only by rounding compare unequal.
      /// </summary>
      public static bool operator ==(Matrix3D lhs, Matrix3D rhs)
         => (lhs.A11 == rhs.A11) && (lhs.A12 == rhs.A12) && (lhs.A13 == rhs.A13) &&
            (lhs.A21 == rhs.A21) && (lhs.A22 == rhs.A22) && (lhs.A23 == rhs.A23) &&
            (lhs.A31 == rhs.A31) && (lhs.A32 == rhs.A32) && (lhs.A33 == rhs.A33);

      public static bool operator !=(Matrix3D lhs, Matrix3D rhs)
         => !(lhs == rhs);

      public override bool Equals(object obj)
         => (obj is Matrix3D) && Equals((Matrix3D)obj);

      public bool Equals(Matrix3D obj)
      {
         return (A11 == obj.A11) && (A12 == obj.A12) && (A13 == obj.A13) &&
                (A21 == obj.A21) && (A22 == obj.A22) && (A23 == obj.A23) &&
                (A31 == obj.A31) && (A32 == obj.A32) && (A33 == obj.A33);
      }

#pragma warning disable CA1307 // Specify StringComparison for clarity. Doesn't matter since we just use it for the hash code
      public override int GetHashCode()
         => A11.GetHashCode() | A12.GetHashCode() | A13.GetHashCode() |
            A21.GetHashCode() | A22.GetHashCode() | A23.GetHashCode() |
            A31.GetHashCode() | A32.GetHashCode() | A33.GetHashCode();
#pragma warning restore CA1307

      public override string ToString()
         => string.Format($"[[{A11}, {A12}, {A13}], [{A21}, {A22}, {A23}], [{A31}, {A32}, {A33}]]");
   }
}
