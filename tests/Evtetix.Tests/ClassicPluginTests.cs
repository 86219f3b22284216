/*
 * Checks how plug-in data classes lay themselves out in unmanaged memory, reading fields back at
 * fixed byte offsets; each block from ToIntPtr is the caller's to free with FreeHGlobal, done in a
 * finally block. It also checks that bitmap data keeps only one of file name and handle, and how
 * colours pack into an integer.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Xunit;
using Plugin = Cvb.Plugin;

namespace Evtetix.Tests
{
    public class ClassicPluginTests
    {
        [Fact]
        public void RectangleListPutsTheCountIntoItsHeadOnly()
        {
            var list = new Plugin.TMultipleRotatedRectPlugInDataList();
            Assert.Equal(IntPtr.Zero, list.ToIntPtr());
            list.Add(new Plugin.TMultipleRotatedRectPlugInData(1, 2, 3, 4, 10.0));
            list.Add(new Plugin.TMultipleRotatedRectPlugInData(5, 6, 7, 8, 20.0));
            list.Add(new Plugin.TMultipleRotatedRectPlugInData(9, 10, 11, 12, 30.0));
            list.RemoveAt(0);
            IntPtr block = list.ToIntPtr();
            try
            {
                // After RemoveAt(0) the head holds 2 and the entries start at 4 and 32, 28 bytes
                // apart; offset 28 is the last four bytes of the first entry and must be 0, and
                // the second entry's double sits 16 bytes in, at 48.
                Assert.Equal(new[] { 2, 5, 0, 9 }, new[] { Marshal.ReadInt32(block, 0), Marshal.ReadInt32(block, 4), Marshal.ReadInt32(block, 28), Marshal.ReadInt32(block, 32) });
                Assert.Equal(30.0, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(block, 48)));
            }
            finally { Marshal.FreeHGlobal(block); }
            // the list keeps the instances it was given, so one kept from Add can be removed
            var kept = new Plugin.TMultipleRotatedRectPlugInData(13, 14, 15, 16, 40.0);
            list.Add(kept);
            list.Add(new Plugin.TMultipleRotatedRectPlugInData(17, 18, 19, 20, 50.0));
            // Two were left after RemoveAt and two more were added, so removing the kept instance
            // leaves 3.
            list.Remove(kept);
            Assert.Equal(3, list.Count);
        }

        [Fact]
        public void BitmapPlugInHasEitherAFileOrAHandle()
        {
            using (var data = new Plugin.TBitmapPlugInData("a.bmp"))
            {
                // Each assignment must clear the other field, so at most one source is set at a
                // time.
                data.Bitmap = new IntPtr(42);
                Assert.Null(data.Filename);
                data.Filename = "b.bmp";
                Assert.Equal(IntPtr.Zero, data.Bitmap);
            }
        }

        [Fact]
        public void ColorsPackAsBgrWithoutAlpha()
        {
            // Red 0x12 lands in the lowest byte and blue 0x56 in the third, while the alpha 0x80
            // is dropped to 0.
            Assert.Equal(0x00563412, Plugin.ColorToInt32(Color.FromArgb(0x80, 0x12, 0x34, 0x56)));
        }

        [Fact]
        public void PlugInDataIsCopiedToUnmanagedMemoryUntilDisposed()
        {
            var data = new Plugin.TRotatedRectPlugInData(30, 20, 45.0);
            IntPtr p = data.ToIntPtr();
            try
            {
                Assert.Equal(20, Marshal.ReadInt32(p, 4));
                Assert.Equal(45.0, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(p, 8)));
            }
            finally { Marshal.FreeHGlobal(p); }
            data.Dispose();
            // Disposal is final: converting again throws rather than producing another block.
            Assert.Throws<ObjectDisposedException>(() => data.ToIntPtr());
        }
    }
}
