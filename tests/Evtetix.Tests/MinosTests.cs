using System;
using Evtetix.Cvb.Minos;
using Xunit;

namespace Evtetix.Tests
{
    public class MinosTests
    {
        [Fact]
        public void FactoryParametersHaveTheirRanges()
        {
            var factory = new ClassifierFactory { IndifferenceRadius = 0, MinPairFeatures = 0, ContrastTrigger = 254, NegativesDensity = 1.0 };
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.IndifferenceRadius = -1);
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.ContrastTrigger = 255);
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.NegativesDensity = 1.01);
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.MinPairFeatures = -1);
            Assert.Throws<ArgumentNullException>(() => factory.Learn(null));
        }
    }
}
