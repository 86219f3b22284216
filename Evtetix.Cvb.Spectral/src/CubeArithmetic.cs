/*
 * Extension methods that run native cube arithmetic. Each one rejects null operands with
 * ArgumentNullException, passes the cube handles to one native call, and throws a CvbException
 * when the result code is negative. On success it wraps the returned handle with Cube.FromHandle.
 * Normalize has three public overloads that require all three cubes to be the same ContinuousCube,
 * LinearNonOwningCube or MappedCube type, and all of them forward to one private implementation.
 */
using System;

namespace Evtetix.Cvb.Spectral
{
    public static class CubeArithmetic
    {
        public enum NormalizationMethod
        {
            /// <summary>
            /// Passed to the native call as its integer value, which is 0 for this only member.
            /// </summary>
            AverageReferences1,
        }

        /// <summary>
        /// Shared implementation behind the typed public overloads; it accepts any Cube, so the
        /// type restriction exists only in the public signatures.
        /// </summary>
        private static Cube Normalize(Cube cube, Cube whiteCube, Cube blackCube, NormalizationMethod normalizationMethod)
        {
            if (cube == null)
                throw new ArgumentNullException(nameof(cube));
            if (whiteCube == null)
                throw new ArgumentNullException(nameof(whiteCube));
            if (blackCube == null)
                throw new ArgumentNullException(nameof(blackCube));

            IntPtr handle;
            // The three handles are passed in a fixed order: data cube, white reference, black
            // reference.
            int result = CVSpectralLib.CubeNormalize(cube.Handle,
                                                     whiteCube.Handle,
                                                     blackCube.Handle,
                                                     (int)normalizationMethod,
                                                     out handle);

            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error normalizing cube");
            }

            // FromHandle asks the native library for the new cube's kind and builds the matching
            // subclass, so the result type is set by that kind rather than by the input types; an
            // unknown kind raises ArgumentException.
            return Cube.FromHandle(handle);
        }

        /// <summary>
        /// The cast to Cube is required: without it, overload resolution would choose this same
        /// ContinuousCube overload again and recurse without end.
        /// </summary>
        public static Cube Normalize(this ContinuousCube cube, ContinuousCube whiteCube, ContinuousCube blackCube, NormalizationMethod normalizationMethod)
        {
            return Normalize((Cube)cube, whiteCube, blackCube, normalizationMethod);
        }

        public static Cube Normalize(this LinearNonOwningCube cube, LinearNonOwningCube whiteCube, LinearNonOwningCube blackCube, NormalizationMethod normalizationMethod)
        {
            return Normalize((Cube)cube, whiteCube, blackCube, normalizationMethod);
        }

        public static Cube Normalize(this MappedCube cube, MappedCube whiteCube, MappedCube blackCube, NormalizationMethod normalizationMethod)
        {
            return Normalize((Cube)cube, whiteCube, blackCube, normalizationMethod);
        }

        public enum PixelOverflow
        {
            /// <summary>
            /// Mapped to false for the native overflow flag.
            /// </summary>
            Unhandled,
            /// <summary>
            /// Any member other than Unhandled, so this one, maps to true for the native overflow
            /// flag.
            /// </summary>
            Truncate,
        }

        public static Cube Add(this Cube cube1, Cube cube2, PixelOverflow overflowHandling = PixelOverflow.Unhandled)
        {
            if (cube1 == null)
                throw new ArgumentNullException(nameof(cube1));
            if (cube2 == null)
                throw new ArgumentNullException(nameof(cube2));
            // Reduces the enum to the native bool: Truncate gives true and the default Unhandled
            // gives false.
            bool handleOverflows = overflowHandling != PixelOverflow.Unhandled;

            IntPtr added;
            int result = CVSpectralLib.CubeAddition(cube1.Handle,
                                                    cube2.Handle,
                                                    handleOverflows,
                                                    out added);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error adding cubes");
            }

            return Cube.FromHandle(added);
        }

        public static Cube Subtract(this Cube minuend, Cube subtrahend, PixelOverflow overflowHandling = PixelOverflow.Unhandled)
        {
            if (minuend == null)
                throw new ArgumentNullException(nameof(minuend));
            if (subtrahend == null)
                throw new ArgumentNullException(nameof(subtrahend));
            bool handleOverflows = overflowHandling != PixelOverflow.Unhandled;

            IntPtr subtracted;
            // Operand order matters here: the subtrahend is taken from the minuend, not the
            // reverse.
            int result = CVSpectralLib.CubeSubtraction(minuend.Handle, subtrahend.Handle, handleOverflows, out subtracted);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error subtracting cubes");
            }

            return Cube.FromHandle(subtracted);
        }

        public static Cube Multiply(this Cube cube1, Cube cube2, PixelOverflow overflowHandling = PixelOverflow.Unhandled)
        {
            if (cube1 == null)
                throw new ArgumentNullException(nameof(cube1));
            if (cube2 == null)
                throw new ArgumentNullException(nameof(cube2));
            bool handleOverflows = overflowHandling != PixelOverflow.Unhandled;

            IntPtr multiplied;
            int result = CVSpectralLib.CubeMultiplication(cube1.Handle, cube2.Handle, handleOverflows, out multiplied);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error multiplying cubes");
            }

            return Cube.FromHandle(multiplied);
        }

        /// <summary>
        /// Unlike Add, Subtract and Multiply, division passes no overflow flag to the native call.
        /// </summary>
        public static Cube Divide(this Cube dividend, Cube divisor)
        {
            if (dividend == null)
                throw new ArgumentNullException(nameof(dividend));
            if (divisor == null)
                throw new ArgumentNullException(nameof(divisor));

            IntPtr divided;
            int result = CVSpectralLib.CubeDivision(dividend.Handle, divisor.Handle, out divided);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error dividing cubes");
            }

            return Cube.FromHandle(divided);
        }
    }
}
