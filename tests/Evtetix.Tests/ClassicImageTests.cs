/*
 * Checks reference counting of classic image handles as SharedImg wrappers take, swap and drop
 * references, and checks images built over caller memory with a plane order and a final-release
 * callback. Each test releases every reference it takes or adopts, ending with the handle's own
 * reference.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using Img = Cvb.Image;
using SharedImg = Cvb.SharedImg;

namespace Evtetix.Tests
{
    public class ClassicImageTests
    {
        /// <summary>
        /// Shared with ClassicUtilitiesTests. The assert fails the test if creation fails, so
        /// callers always get a handle holding one reference, which they must release.
        /// </summary>
        internal static Img.IMG NewImage(int planes = 1, int width = 4, int height = 3)
        {
            Assert.True(Img.CreateGenericImage(planes, width, height, false, out Img.IMG img));
            return img;
        }

        [Fact]
        public void SharedImageHoldsOneReferenceAndReleasesItOnce()
        {
            Img.IMG img = NewImage();
            // The one-argument constructor shares the handle, raising the count from 1 to 2.
            // Disposing twice leaves it at 1, so the wrapper drops its reference only once.
            var shared = new SharedImg(img);
            Assert.Equal(2, Img.RefCount(img));
            shared.Dispose();
            shared.Dispose();
            Assert.Equal(1, Img.RefCount(img));
            // Passing false adopts a reference instead of taking one, so the count is raised by
            // hand first and falls back to 1 when the using block disposes the wrapper.
            Assert.True(Img.ShareObject(img));
            using (new SharedImg(img, false)) Assert.Equal(2, Img.RefCount(img));
            Assert.Equal(1, Img.RefCount(img));
            Assert.True(Img.ReleaseObj(img));
        }

        [Fact]
        public void SettingTheHandleReleasesTheOldAndSharesTheNew()
        {
            Img.IMG a = NewImage(), b = NewImage();
            using (var shared = new SharedImg(a, false))
            {
                // Assigning the handle the wrapper already holds leaves the count at 1, so no
                // share or release happens for the same handle.
                shared.Handle = a;
                Assert.Equal(1, Img.RefCount(a));
                Assert.True(Img.ShareObject(a));
                // a was shared to 2 just before, so switching to b releases a back to 1 and shares
                // b to 2.
                shared.Handle = b;
                Assert.Equal(1, Img.RefCount(a));
                Assert.Equal(2, Img.RefCount(b));
                using (var other = new SharedImg(b)) Assert.True(shared == other);
            }
            // Only b was held when the wrapper was disposed, so only b drops.
            Assert.Equal(1, Img.RefCount(b));
            Assert.True(Img.ReleaseObj(a) && Img.ReleaseObj(b) && Img.ReleaseObj((Img.OBJ)null));
        }

        [Fact]
        public void ImageOverCallerMemoryNeedsOnePlaneOrderPerPlane()
        {
            // With two plane-order entries where the later call uses three, creation returns an
            // error code and hands back no wrapper.
            Assert.Equal(global::Cvb.Error.CVC_ERROR(2), Img.CreateImageFromPointer(IntPtr.Zero, 12, 2, 2, 3, 8, 3, 6, 1, new[] { 0, 1 }, null, IntPtr.Zero, out SharedImg none));
            Assert.Null(none);

            byte[] bgr = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            var pin = GCHandle.Alloc(bgr, GCHandleType.Pinned);
            int released = 0;
            // Counts final releases, so releasing the image's only reference must call it exactly
            // once.
            Img.PFFINALRELEASE release = (b, u) => released++;
            // The array stays pinned until after ReleaseObj, because the image reads straight from
            // its address.
            try
            {
                Assert.Equal(0, Img.CreateImageFromPointer(pin.AddrOfPinnedObject(), 12, 2, 2, 3, 8, 3, 6, 1, new[] { 2, 1, 0 }, release, IntPtr.Zero, out Img.IMG img));
                // Order {2, 1, 0} makes plane 0 start at byte 2 of each three-byte pixel. Plane 0
                // at (0, 1) is offset 2 + 6 = 8, value 9. Plane 2 at (1, 0) is offset 0 + 3 = 3,
                // value 4.
                Assert.Equal(9, Img.PixVal(img, 0, 0, 1));
                Assert.Equal(4, Img.PixVal(img, 2, 1, 0));
                Assert.True(Img.ReleaseObj(img));
                Assert.Equal(1, released);
            }
            finally { pin.Free(); }
        }
    }
}
