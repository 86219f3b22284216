/*
 * Checks classic linear access and YVPAT analysis. A pixel stored with SetPixel is read back
 * through base pointer plus increments. A row increment too large for int makes the int overloads
 * throw, while the long overload and negative increments still work.
 */
using System;
using Xunit;
using Img = Cvb.Image;
using Utilities = Cvb.Utilities;

namespace Evtetix.Tests
{
    public class ClassicUtilitiesTests
    {
        [Fact]
        public void LinearAccessAddressesThePixelsOfAPlane()
        {
            Img.IMG img = ClassicImageTests.NewImage(3, 5, 4);
            int value = 77;
            Assert.True(Img.SetPixel(img, 1, 3, 2, ref value));
            Assert.True(Utilities.GetLinearAccess(img, 1, out IntPtr basePtr, out int xInc, out int yInc));
            // Pixel (3, 2) of plane 1 lies at base + 3 * xInc + 2 * yInc, where SetPixel stored
            // 77.
            unsafe { Assert.Equal(77, *((byte*)basePtr + 3 * xInc + 2 * yInc)); }
            Assert.True(Img.ReleaseObj(img));
        }

        [Fact]
        public void IntIncrementsRefuseValuesAboveIntRangeButKeepNegativeOnes()
        {
            byte[] line = new byte[4];
            unsafe
            {
                fixed (byte* p = line)
                {
                    // 3 << 30 is 3221225472, above int.MaxValue of 2147483647.
                    long huge = 3L << 30;
                    Assert.Equal(0, Img.CreateImageFromPointer((IntPtr)p, 4L, 4, 1, 1, 8, 1L, huge, 0L, new[] { 0 }, null, IntPtr.Zero, out Img.IMG wide));
                    // Both int-returning calls throw OverflowException on that row step instead of
                    // returning a cut-down value.
                    Assert.Throws<OverflowException>(() => Utilities.AnalyseYVPAT(wide, 0, out int _));
                    Assert.Throws<OverflowException>(() => Utilities.GetLinearAccess(wide, 0, out IntPtr _, out int _, out int _));
                    // The long overload reports the full step as a fixed increment.
                    Assert.Equal(Utilities.TYVPAT.YVPAT_FIX_INCREMENT, Utilities.AnalyseYVPAT(wide, 0, out long longInc));
                    Assert.Equal(huge, longInc);
                    Assert.True(Img.ReleaseObj(wide));

                    // Starting at p + 2 with a row step of -2 gives two rows at offsets 2 and 0,
                    // walking backwards through the buffer.
                    Assert.Equal(0, Img.CreateImageFromPointer((IntPtr)(p + 2), 4, 1, 2, 1, 8, 1, -2, 0, new[] { 0 }, null, IntPtr.Zero, out Img.IMG flipped));
                    // A negative row step is reported as YVPAT_REVERSE and still fits in int.
                    Assert.Equal(Utilities.TYVPAT.YVPAT_REVERSE, Utilities.AnalyseYVPAT(flipped, 0, out int yInc));
                    Assert.Equal(-2, yInc);
                    Assert.True(Img.ReleaseObj(flipped));
                }
            }
        }
    }
}
