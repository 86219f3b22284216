/*
 * Checks the Image wrapper: validation of pixel type and depth, filling planes and areas with
 * Initialize, batching of change notifications into one union rectangle, reader and writer locks,
 * reading and rewriting VPAT tables, factory argument checks, handle sharing and equality, and
 * dispose order. Native failures surface as CvbException, whose NativeErrorCode the Code helper
 * returns for comparison with ErrorCodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evtetix.Cvb;
using Xunit;

namespace Evtetix.Tests
{
    public class Core034ImageTests
    {
        /// <summary>
        /// Fails unless the call throws CvbException, then returns its native code.
        /// </summary>
        static int Code(Func<object> f) => Assert.Throws<CvbException>(f).NativeErrorCode;
        /// <summary>
        /// Fails on the first delegate that does not throw T.
        /// </summary>
        internal static void Throws<T>(params Func<object>[] acts) where T : Exception { foreach (var a in acts) Assert.Throws<T>(a); }

        [Fact]
        public void PixelTypeAndDepthFoldIntoThePlaneDataType()
        {
            // A signed 12-bit plane and a 32-bit float plane must hold -5 and 2.5 exactly.
            foreach (var (type, bits, value) in new[] { (PixelDataType.Int, 12, -5.0), (PixelDataType.Float, 32, 2.5) })
                using (var img = new Image(3, 2, 1, type, bits))
                {
                    img.Initialize(value);
                    Assert.Equal(value, img.Planes[0].GetPixel(2, 1));
                }
            // Float with 16 bits, UInt with 7 bits and Int with 65 bits are out of range, while an
            // Undefined type is a plain ArgumentException.
            Throws<ArgumentOutOfRangeException>(() => new Image(2, 2, 1, PixelDataType.Float, 16),
                () => new Image(2, 2, 1, PixelDataType.UInt, 7), () => new Image(2, 2, 1, PixelDataType.Int, 65));
            Throws<ArgumentException>(() => new Image(2, 2, 1, PixelDataType.Undefined, 8));
            // Zero width passes the managed checks and fails natively with the Memory code.
            Assert.Equal(ErrorCodes.Memory, Code(() => new Image(0, 2, 1)));
        }

        [Fact]
        public void InitializeRepeatsTheLastValueAndKeepsToTheArea()
        {
            using (var img = new Image(4, 4, 3))
            {
                // Two values for three planes: the last value repeats, so the planes get 10, 20,
                // 20.
                img.Initialize(10, 20);
                Assert.Equal(new double[] { 10, 20, 20 }, img.GetPixel(3, 3));
                // An empty array leaves every pixel as it was, while null throws.
                img.Initialize(new double[0]);
                Assert.Equal(new double[] { 10, 20, 20 }, img.GetPixel(0, 0));
                // Rect reads as left, top, right, bottom, inclusive, so only pixels (1, 1) to (2,
                // 2) change. (3, 2) and (0, 1) keep 10, 20, 20.
                img.Initialize(new Rect(1, 1, 2, 2), 7, 8, 9);
                Assert.Equal(new double[] { 7, 8, 9, 7, 8, 9 }, img.GetPixel(1, 1).Concat(img.GetPixel(2, 2)));
                Assert.Equal(new double[] { 10, 20, 20, 10, 20, 20 }, img.GetPixel(3, 2).Concat(img.GetPixel(0, 1)));
                Assert.Throws<ArgumentNullException>(() => img.Initialize((double[])null));
            }
        }

        [Fact]
        public void ContentChangeBlocksNestAndReportTheUnion()
        {
            using (var img = new Image(8, 8))
            {
                var seen = new List<Rect>();
                img.PixelContentChanged += (s, e) => seen.Add(e.Area);
                img.RaisePixelContentChanged(new Rect(1, 1, 2, 2));
                Assert.Equal(new[] { new Rect(1, 1, 2, 2) }, seen);
                // The outer Begin and the inner block nest, and nothing is raised until the
                // outermost level ends. That is why one entry is still all that was seen after the
                // block closes.
                img.BeginPixelContentChange();
                using (img.StartPixelContentChangeBlock())
                {
                    img.RaisePixelContentChanged(new Rect(0, 0, 1, 1));
                    img.RaisePixelContentChanged(new Rect(5, 4, 6, 6));
                }
                Assert.Single(seen);
                img.EndPixelContentChange();
                // The union of (0, 0, 1, 1) and (5, 4, 6, 6) is (0, 0, 6, 6), reported once.
                Assert.Equal(new Rect(0, 0, 6, 6), seen.Last());
                // A block with no changes still raises on close, with the empty union: left and
                // top at int.MaxValue, right and bottom at int.MinValue.
                using (img.StartPixelContentChangeBlock()) { }
                Assert.Equal(new Rect(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue), seen.Last());
                // Without an area the whole 8 x 8 image, (0, 0, 7, 7), is reported.
                img.RaisePixelContentChanged();
                Assert.Equal(new Rect(0, 0, 7, 7), seen.Last());
            }
        }

        [Fact]
        public void LockedAccessSharesReadsAndNotifiesAfterWrites()
        {
            using (var img = new Image(4, 3))
            {
                int changes = 0;
                img.PixelContentChanged += (s, e) => changes++;
                var reader = img.Planes[0].GetLockedAccess(ImageDataLockMode.ReadOnly);
                Assert.True(reader.LinearAccess.HasValue);
                // A second read-only lock is granted while the first is held, so this task
                // finishes.
                Assert.True(Task.Run(() => img.Planes[0].GetLockedAccess(ImageDataLockMode.ReadOnly).Dispose()).Wait(5000));
                var writer = Task.Run(() => img.Planes[0].GetLockedAccess(ImageDataLockMode.ReadWrite).Dispose());
                // The write lock must wait for the reader: unfinished after 200 ms, then done once
                // the reader is released.
                Assert.False(writer.Wait(200));
                reader.Dispose();
                Assert.True(writer.Wait(5000));
                // Only releasing the write lock raised a change. The read locks raised none.
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void VpatEntriesInterleaveAndStopAtTheFringe()
        {
            using (var img = new Image(8, 3))
            {
                // An 8 x 3 byte plane: x entries equal x and y entries are 8 * y.
                var v = img.Planes[0].Vpat;
                // Entries are readable three below zero up to size + 3: x from -3 to 11 and y from
                // -3 to 6. Index -4, x 12 and y 7 throw.
                for (int i = -3; i < 12; i++)
                    Assert.Equal(i, v.IntXEntry[i]);
                for (int i = -3; i < 7; i++)
                    Assert.Equal(8L * i, v.LongYEntry[i]);
                Throws<ArgumentOutOfRangeException>(() => v.XEntry[-4], () => v.XEntry[12], () => v.YEntry[7]);
            }
        }

        [Fact]
        public unsafe void VpatLayoutFollowsTheTableDirections()
        {
            using (var img = new Image(4, 3))
            {
                var plane = img.Planes[0];
                var a = plane.GetLinearAccess();
                for (int y = 0; y < 3; ++y)
                    for (int x = 0; x < 4; ++x)
                        *((byte*)a.BasePtr + x * (long)a.XInc + y * (long)a.YInc) = (byte)(y * 10 + x);
                var v = plane.Vpat;
                Assert.Equal(VpatLayout.LinearWithDataType, v.VpatLayout);
                // Y entries 8, 4, 0 reverse the rows. The y layout becomes ReverseLinear and the
                // overall layout plain Linear, and GetPixel(1, 0) now reads memory row 2, value
                // 21.
                for (int y = 0; y < 3; y++)
                    v.LongYEntry[y] = 4L * (2 - y);
                Assert.Equal(new[] { VpatLayout.ReverseLinear, VpatLayout.Linear }, new[] { v.YVpatLayout, v.VpatLayout });
                Assert.Equal(21, plane.GetPixel(1, 0));
                // X entries become 2, 1, 2, 3, which has no constant step. The layout is Confuse,
                // TryGetLinearAccess returns false with a zero base pointer, and GetLinearAccess
                // fails with LinearOnly.
                v.IntXEntry[0] = 2;
                Assert.Equal(VpatLayout.Confuse, v.VpatLayout);
                Assert.False(plane.TryGetLinearAccess(out var none));
                Assert.Equal(IntPtr.Zero, none.BasePtr);
                Assert.Equal(ErrorCodes.LinearOnly, Code(() => plane.GetLinearAccess()));
            }
        }

        [Fact]
        public void FactoryMethodsRejectBadArgumentsWithTheirCodes()
        {
            // A null array is ArgumentNullException, while an empty one fails natively with
            // NotEnoughData.
            Throws<ArgumentNullException>(() => Image.FromImages(MappingOption.CopyPixels, null));
            Assert.Equal(ErrorCodes.NotEnoughData, Code(() => Image.FromImages(MappingOption.CopyPixels)));
            using (var a = new Image(4, 3))
            {
                // b is disposed by hand below, so it is not in a using block. Its 3 x 4 size
                // against a's 4 x 3 gives InvalidDimension.
                var b = new Image(3, 4);
                Assert.Equal(ErrorCodes.InvalidDimension, Code(() => Image.FromImages(MappingOption.LinkPixels, a, b)));
                Throws<ArgumentNullException>(() => Image.FromImages(MappingOption.CopyPixels, a, null));
                b.Dispose();
                Throws<ObjectDisposedException>(() => Image.FromImages(MappingOption.CopyPixels, a, b));
                // Saving to an empty path surfaces as IOException.
                Assert.Throws<IOException>(() => a.Save(""));
            }
            // Zero width or zero height is out of range.
            Throws<ArgumentOutOfRangeException>(() => Image.FromPixelFormat(0, 1, PfncFormat.Mono8), () => Image.FromPixelFormat(1, 0, PfncFormat.Mono8));
        }

        [Fact]
        public void WrappersOfOneHandleAreEqualAndHoldTheirOwnReference()
        {
            using (var img = new Image(4, 3))
            {
                Assert.Null(Image.FromHandle(IntPtr.Zero));
                int refs = global::Cvb.Image.RefCount(img.Handle);
                // FromHandle takes its own reference, counted while it lives and dropped on
                // dispose. The new wrapper equals and hashes like the original.
                using (var view = Image.FromHandle(img.Handle))
                {
                    Assert.True(view.Equals(img));
                    Assert.Equal(img.GetHashCode(), view.GetHashCode());
                    Assert.Equal(refs + 1, global::Cvb.Image.RefCount(img.Handle));
                }
                Assert.Equal(refs, global::Cvb.Image.RefCount(img.Handle));
                // Map and FromImages return new images whose only reference is their wrapper's, a
                // count of 1.
                using (var map = img.Map(new Size2D(2, 2)))
                using (var joined = Image.FromImages(MappingOption.CopyPixels, img, img))
                    Assert.Equal(new[] { 1, 1 }, new[] { global::Cvb.Image.RefCount(map.Handle), global::Cvb.Image.RefCount(joined.Handle) });
            }
        }

        [Fact]
        public void DisposeNotifiesFirstThenInvalidates()
        {
            var img = new Image(2, 2);
            INativeHandle sender = null;
            bool disposedWhenNotified = true;
            // The handler throws, yet disposal completes. When it runs, IsDisposed is still false
            // and the sender is the image itself.
            img.ObjectDisposing += s => { sender = s; disposedWhenNotified = ((Image)s).IsDisposed; throw new InvalidOperationException(); };
            img.Dispose();
            Assert.Same(img, sender);
            Assert.True(!disposedWhenNotified && img.IsDisposed);
            // Members used after disposal throw.
            Throws<ObjectDisposedException>(() => img.Width, () => img.Planes);
        }
    }
}
