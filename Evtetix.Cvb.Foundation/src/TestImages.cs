/*
 * Creates synthetic test images of a requested size, plane count and pixel data type, either a
 * filter test pattern or a grey-value ramp. Both generators first split the TestImageDataType into
 * bit depth, signedness and a float flag through DecomposeTestImageDataType. They then call the
 * native generator through Processing.StandardProcessingImg without any source image.
 */
using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
    public static class TestImages
    {
        public static Image Jaehne(Size2D size, int numPlanes, TestImageDataType dataType)
        {
            DecomposeTestImageDataType(dataType, out int bitsPerPixel, out bool isSigned, out bool isFloat);

            return Processing.StandardProcessingImg((out IntPtr res) =>
                FoundationLib.CreateFilterTestImage(size.Width, size.Height, numPlanes, bitsPerPixel, isSigned, isFloat, out res));
        }

        public static Image Ramp(Size2D size, int numPlanes, TestImageDataType dataType, Axis axis)
        {
            return Ramp(size, numPlanes, dataType, axis, 0.0, 1.0);
        }

        public static Image Ramp(Size2D size, int numPlanes, TestImageDataType dataType, Axis axis, double offset, double slope)
        {
            // At least one axis flag must be set, and the check runs before any native call.
            if (axis == 0)
                throw new ArgumentException(string.Format(Messages.InsufficientData, "creating the test image (need at least one axis selected!)"));
            // Each flag is tested on its own bit, so Axis.X | Axis.Y sets both bools and ramps
            // along both axes.
            bool axisHorizontal = ((axis & Axis.X) > 0);
            bool axisVertical = ((axis & Axis.Y) > 0);

            DecomposeTestImageDataType(dataType, out int bitsPerPixel, out bool isSigned, out bool isFloat);

            return Processing.StandardProcessingImg((out IntPtr res) =>
                FoundationLib.CreateGreyRamp(size.Width, size.Height, numPlanes, bitsPerPixel, isSigned, isFloat, offset, slope, axisHorizontal, axisVertical, out res));
        }

        /// <summary>
        /// Maps each supported data type to the three values the native generators need: for
        /// example, Float32 yields 32 bits, signed and float, and Unsigned8 yields 8 bits, unsigned
        /// and not float. Any other value throws, so neither generator reaches native code with an
        /// unknown type.
        /// </summary>
        private static void DecomposeTestImageDataType(TestImageDataType dt, out int bitsPerPixel, out bool isSigned, out bool isFloat)
        {
            switch (dt)
            {
                case TestImageDataType.Float32:
                    bitsPerPixel = 32;
                    isSigned = true;
                    isFloat = true;
                    break;
                case TestImageDataType.Signed16:
                    bitsPerPixel = 16;
                    isSigned = true;
                    isFloat = false;
                    break;
                case TestImageDataType.Signed32:
                    bitsPerPixel = 32;
                    isSigned = true;
                    isFloat = false;
                    break;
                case TestImageDataType.Unsigned16:
                    bitsPerPixel = 16;
                    isSigned = false;
                    isFloat = false;
                    break;
                case TestImageDataType.Unsigned8:
                    bitsPerPixel = 8;
                    isSigned = false;
                    isFloat = false;
                    break;
                default:
                    throw new ArgumentException("dt");
            }
        }
    }
}
