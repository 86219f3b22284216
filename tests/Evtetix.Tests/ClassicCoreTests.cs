/*
 * Exercises the classic pixel-format helpers and the shared handle wrappers: format values report
 * their bit size and component count, an image handle is reused as a plane enumeration and a
 * filter handle as a transformation, and a SharedPlane adds one reference for as long as it lives.
 * A return code of 0 is asserted as success throughout.
 */
using Xunit;
using ClassicImage = Cvb.Image;
using Core = Cvb.Core;
using Pfnc = Cvb.Core.PfncFormat;
using Pfx = Cvb.PfncExtensions;
using SharedImg = Cvb.SharedImg;
using SharedPlane = Cvb.SharedPlane;
using SharedPlaneEnum = Cvb.SharedPlaneEnum;
using SharedTransform = Cvb.SharedTransform;
using UndistortPointFilter = Evtetix.Cvb.UndistortPointFilter;

namespace Evtetix.Tests
{
    public class ClassicCoreTests
    {
        [Fact]
        public void PfncValuesCarryBitSizeAndComponentCount()
        {
            Assert.Equal(Core.PfncEffectiveSize.OCCUPY24BIT, Pfx.PixelSize((Pfnc)0x02180014));
            Assert.Equal(Core.PfncComponentCount.MultipleComponent, Pfx.ComponentCount((Pfnc)0x02180014));
            // Custom is checked through the sum of both results, which must be 0.
            Assert.Equal(0, (int)Pfx.PixelSize(Pfnc.Custom) + (int)Pfx.ComponentCount(Pfnc.Custom));
        }

        [Fact]
        public void SharedHandlesPassAsTheirOwnHandleKind()
        {
            // a stand-in image is the enumeration of its planes
            Assert.True(ClassicImage.CreateGenericImage(3, 5, 4, false, out SharedImg image));
            using (image)
            using (var planes = new SharedPlaneEnum((Core.PLANEENUM)image.Handle))
            {
                // Index 2 is the last of the three planes the test expects, and a failed width
                // read yields -1 so the tuple comparison fails instead of throwing.
                Assert.Equal(0, Core.PlaneEnumGetCount(planes, out int count));
                Assert.Equal(0, Core.PlaneEnumGetAt(planes, 2, out Core.PLANE raw));
                using (var plane = new SharedPlane(raw))
                    Assert.Equal((3, 5L), (count, Core.PlaneGetWidth(plane, out long width) == 0 ? width : -1));
                // a plane taken as a SharedPlane holds its own reference while it lives
                int refs = ClassicImage.RefCount(raw);
                // The count is taken before this second fetch, so the rise of exactly one can be
                // compared and then seen to revert after disposal.
                Assert.Equal(0, Core.PlaneEnumGetAt(planes, 2, out SharedPlane shared));
                using (shared)
                    Assert.Equal(refs + 1, ClassicImage.RefCount(raw));
                Assert.Equal(refs, ClassicImage.RefCount(raw));
            }
            // the stand-in point undistortion filter is a 3x3 transformation
            using (var filter = UndistortPointFilter.Create("fx=100 fy=200 cx=3 cy=4"))
            using (var transform = new SharedTransform((Core.TRANSFORM)filter.Handle))
            {
                Assert.Equal(0, Core.TGetKind(transform, out Core.KindOfTransform kind));
                Assert.Equal(Core.KindOfTransform.Matrix3x3, kind);
            }
        }
    }
}
