/*
 * Calibrator built from a fixed homogeneous 4x4 matrix. Create passes the matrix's sixteen doubles
 * to the native library, which returns the handle that the base class wraps.
 */
using System;

namespace Evtetix.Cvb
{
   public class MatrixCalibrator3D : Calibrator3D
   {
      public MatrixCalibrator3D(Matrix3DH matrix) : this(Create(matrix))
      {
      }

      internal MatrixCalibrator3D(IntPtr handle) : base(handle)
      {
      }

      private unsafe static IntPtr Create(Matrix3DH matrix)
      {
         IntPtr handle;
         // The parameter is a local copy on the stack, so its address can be taken without
         // pinning.
         var pMatrix = (double*)&matrix;
         if (CVCore3DLib.CreateMatrixHCalibrator(new IntPtr(pMatrix), out handle) < 0)
            throw Utilities.SystemInfo.GetLastError();

         return handle;
      }
   }
}
