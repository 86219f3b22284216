/*
 * Declares native CVPolarization entry points that each derive a new image from an input image.
 * They split a raw pattern image into planes, compute a Stokes image or a single Stokes component,
 * build a minimum-reflection image, or colorize a Stokes image. Each takes its input as an IntPtr,
 * writes the result to an out IntPtr and returns an int status. The class has no access modifier,
 * so it is internal to the assembly.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    [SuppressUnmanagedCodeSecurity]
    static class PolarizationLib
    {
        public const string POLARIZATIONLIB = "CVPolarization";

        /// <summary>
        /// The library name includes the .dll extension, so the runtime looks for that exact file.
        /// Pattern, Resolution and later ColorMode are passed as plain ints.
        /// </summary>
        [DllImport("CVPolarization.dll")]
        public static extern int CVPolConvertPatternImageToPlanes(IntPtr RawImage,
                                                                  int Pattern,
                                                                  int Resolution,
                                                                  out IntPtr OutImage);

        [DllImport("CVPolarization.dll")]
        public static extern int CVPolCalculateStokesImage(IntPtr PolarizationImage,
                                                           out IntPtr OutImage);

        [DllImport("CVPolarization.dll")]
        public static extern int CVPolCalculateStokes0(IntPtr PolarizationImage,
                                                       out IntPtr OutImage);

        [DllImport("CVPolarization.dll")]
        public static extern int CVPolCalculateStokes1(IntPtr PolarizationImage,
                                                       out IntPtr OutImage);

        [DllImport("CVPolarization.dll")]
        public static extern int CVPolCalculateStokes2(IntPtr PolarizationImage,
                                                       out IntPtr OutImage);

        [DllImport("CVPolarization.dll")]
        public static extern int CVPolCalculateMinReflectionImage(IntPtr PolarizationImage,
                                                      out IntPtr OutImage);

        [DllImport("CVPolarization.dll")]
        public static extern int CVPolColorizePolarization(IntPtr StokesImage,
                                                           int ColorMode,
                                                           out IntPtr OutImage);
    }
}
