using System;
using Evtetix.Cvb.CodeReader;
using Evtetix.Cvb.CodeReader.Config;
using Xunit;

namespace Evtetix.Tests
{
    public class CodeReaderTests
    {
        // No code reader library here: a stand-in image is the decoder's object, so only rules
        // checked before native calls are reached.
        internal static Decoder NewDecoder() => Decoder.FromHandle(ClassicImageTests.NewImage().ToIntPtr());

        [Fact]
        public void ConfigurationsAreMadeOncePerTypeAndOnlyForConcreteTypes()
        {
            using (var decoder = NewDecoder())
            {
                Assert.Same(decoder.GetConfig<Code128>(), decoder.GetConfig<Code128>());
                Assert.NotSame((object)decoder.GetConfig<Ean13>(), decoder.GetConfig<UpcA>());
                Assert.Throws<ArgumentException>(() => decoder.GetConfig<ConfigBase>());
            }
            Assert.Throws<ArgumentException>(() => Decoder.FromHandle(IntPtr.Zero));
        }

        [Fact]
        public void SettingsOutOfRangeAreRefusedBeforeTheDecoderIsTouched()
        {
            using (var decoder = NewDecoder())
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.DetectorDensity = 0);
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.DetectorDensity = 5);
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.GetConfig<Code128>().EnhancementMethod = (Code128.Enhancement)4);
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.GetConfig<Ean13>().SupplementalCode = (SupplementalCode)4);
            }
        }
    }
}
