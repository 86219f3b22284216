using Xunit;
using Core = Cvb.Core;
using Pfnc = Cvb.Core.PfncFormat;
using Pfx = Cvb.PfncExtensions;

namespace Evtetix.Tests
{
    public class ClassicCoreTests
    {
        [Fact]
        public void PfncValuesCarryBitSizeAndComponentCount()
        {
            // One value carries both fields: it reads as 24 bits occupied and as multiple
            // components, while Custom adds up to zero.
            Assert.Equal(Core.PfncEffectiveSize.OCCUPY24BIT, Pfx.PixelSize((Pfnc)0x02180014));
            Assert.Equal(Core.PfncComponentCount.MultipleComponent, Pfx.ComponentCount((Pfnc)0x02180014));
            Assert.Equal(0, (int)Pfx.PixelSize(Pfnc.Custom) + (int)Pfx.ComponentCount(Pfnc.Custom));
        }
    }
}
