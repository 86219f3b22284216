/*
 * Maps a color model plus pixel data type to a PFNC pixel format, and turns a format value back
 * into its name through the native core library. From rejects floating-point data and depths above
 * 16 bits up front, then branches on the color model, rounding unsigned mono and RGB depths up to
 * the next supported width. ToString hands GetUnmanagedString a wide-char and a narrow-char name
 * query. A non-negative result counts as success; any other result becomes a CvbException naming
 * the format.
 */
using System;
using System.Linq;
using System.Text;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.StringUtilities;

namespace Evtetix.Cvb
{
    public static class PfncFormatValue
    {
        /// <summary>
        /// returns the pixel format from color model and data type
        /// </summary>
        public static PfncFormat From(ColorModel colorModel, DataType dataType)
        {
            // Filtering here means every branch below only sees integer types of at most 16 bits;
            // for example, a 32-bit unsigned mono type returns InvalidPixelFormat at this point.
            if (dataType.IsFloat || dataType.BitsPerPixel > 16)
                return PfncFormat.InvalidPixelFormat;

            switch (colorModel)
            {
                case ColorModel.MonoGuess:
                case ColorModel.Mono:
                    if (dataType.IsUnsignedInteger)
                    {
                        // Depths round up to the nearest listed width, so 9 bits gives Mono10 and
                        // 13 bits gives Mono14; the trailing invalid return is reached only for
                        // depths above 16, which the check at the top already excludes.
                        if (dataType.BitsPerPixel <= 8)
                            return PfncFormat.Mono8;
                        if (dataType.BitsPerPixel <= 10)
                            return PfncFormat.Mono10;
                        if (dataType.BitsPerPixel <= 12)
                            return PfncFormat.Mono12;
                        if (dataType.BitsPerPixel <= 14)
                            return PfncFormat.Mono14;
                        if (dataType.BitsPerPixel <= 16)
                            return PfncFormat.Mono16;
                        return PfncFormat.InvalidPixelFormat;
                    }
                    else
                    {
                        // Signed mono is supported only up to 8 bits; a signed 10-bit type yields
                        // InvalidPixelFormat.
                        if (dataType.BitsPerPixel <= 8)
                            return PfncFormat.Mono8s;
                        return PfncFormat.InvalidPixelFormat;
                    }

                case ColorModel.RGBGuess:
                case ColorModel.RGB:
                    if (dataType.IsUnsignedInteger)
                    {
                        if (dataType.BitsPerPixel <= 8)
                            return PfncFormat.RGB8;
                        if (dataType.BitsPerPixel <= 10)
                            return PfncFormat.RGB10;
                        if (dataType.BitsPerPixel <= 12)
                            return PfncFormat.RGB12;
                        if (dataType.BitsPerPixel <= 14)
                            return PfncFormat.RGB14;
                        if (dataType.BitsPerPixel <= 16)
                            return PfncFormat.RGB16;
                        return PfncFormat.InvalidPixelFormat;
                    }
                    else
                    {
                        return PfncFormat.InvalidPixelFormat;
                    }

                case ColorModel.YUV:
                    if (dataType.IsUnsignedInteger)
                    {
                        // YUV and YCbCr require exactly 8 bits; unlike mono and RGB, a 6-bit type
                        // is not rounded up and is rejected.
                        if (dataType.BitsPerPixel == 8)
                            return PfncFormat.YUV8_UYV;
                        return PfncFormat.InvalidPixelFormat;
                    }
                    else
                    {
                        return PfncFormat.InvalidPixelFormat;
                    }

                case ColorModel.YCbCr:
                    if (dataType.IsUnsignedInteger)
                    {
                        if (dataType.BitsPerPixel == 8)
                            return PfncFormat.YCbCr8;
                        return PfncFormat.InvalidPixelFormat;
                    }
                    else
                    {
                        return PfncFormat.InvalidPixelFormat;
                    }
            }
            // Color models without a case in the switch fall through to this result.
            return PfncFormat.InvalidPixelFormat;
        }


        public static string ToString(PfncFormat pixelFormat)
        {
            // The pixel format is cast to uint for both native calls; the lambdas capture it, so
            // each query asks for the same value.
            return GetUnmanagedString<int, IntPtr>(
                new StringQuery<int, IntPtr>[]
                {
                    (StringBuilder s, ref IntPtr len) => CVCoreLib.GetPFNCValueNameW((uint)pixelFormat, s, ref len),
                    (StringBuilder s, ref IntPtr len) => CVCoreLib.GetPFNCValueName((uint)pixelFormat, s, ref len)
                },
                x => x >= 0,
                r => throw CvbException.FromCvbResult(r, string.Format("Unknown PfncFormat '{0}'", pixelFormat))
                );
        }
    }
}
