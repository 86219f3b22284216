using System;
using Evtetix.Cvb;
using Evtetix.Cvb.Foundation;
using Evtetix.Cvb.Foundation.OpcUa;
using Xunit;

namespace Evtetix.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void HistogramFilterCorrelatesWithRepeatedBorderBins()
        {
            Assert.Equal(new[] { 1.0, 3.0, 2.0 }, new[] { 1, 2, 4 }.Filter(new[] { -1.0, 0.0, 1.0 }));
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1, 2 }.Filter(new double[3]));
        }

        [Fact]
        public void PeaksComeHighestFirstAndAtLeastMinDiffApart()
        {
            var histogram = new int[30];
            histogram[5] = 10;
            histogram[20] = 20;
            Assert.Equal(new[] { 20, 5, 12 }, histogram.FindPeaks(1, 1));
            Assert.Equal(new[] { 20, 5 }, histogram.FindPeaks(1, 10));
            Assert.Empty(new int[8].FindPeaks(2, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => histogram.FindPeaks(31, 1));
        }

        [Fact]
        public void SumBetweenIncludesBothLimits()
        {
            Assert.Equal(6, new[] { 1, 2, 4, 8 }.SumBetween(1, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => new long[] { 1, 2 }.SumBetween(0, 2));
        }

        [Fact]
        public void LookupTablesAreCheckedBeforeTheNativeCall()
        {
            using (var mono16 = new Image(2, 2, 1, PixelDataType.UInt, 16))
            using (var mono8 = new Image(2, 2, 1))
            {
                Assert.Throws<CvbException>(() => Lut.Apply(mono16.Planes[0], new int[256]));
                Assert.Throws<ArgumentException>(() => Lut.Apply(mono8.Planes[0], new byte[255]));
                Assert.Throws<ArgumentException>(() => Lut.Apply(mono8.Planes[0], new LutLevel[0], (LutInterpolation)7));
                var plane = mono8.Planes[0];
                mono8.Dispose();
                Assert.Throws<ObjectDisposedException>(() => Lut.Apply(plane, new LutLevel[0], LutInterpolation.Linear));
            }
        }

        [Fact]
        public void NodeIdsCheckNamespaceAndIdentifierRanges()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumericNodeId(-1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumericNodeId(1, 1L << 32));
            Assert.Throws<ArgumentOutOfRangeException>(() => new GuidNodeId(0, Guid.Empty));
            Assert.Throws<ArgumentNullException>(() => new StringNodeId(1, null));
        }
    }
}
