using System;
using System.Runtime.CompilerServices;
using Evtetix.Cvb;
using Evtetix.Cvb.GevServer;
using Xunit;

namespace Evtetix.Tests
{
    public class GevServerTests
    {
        [Fact]
        public void DescriptionsAndServersRejectEmptySizesUnknownFormatsAndNegativeOffsets()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new ImageBufferDescription(new Size2D(0, 4), PfncFormat.Mono8));
            Assert.Throws<ArgumentException>(() => new ImageBufferDescription(new Size2D(4, 4), PfncFormat.InvalidPixelFormat));
            var description = new ImageBufferDescription(new Size2D(4, 4), PfncFormat.Mono8);
            Assert.Throws<ArgumentOutOfRangeException>(() => description.Size = new Size2D(4, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => description.Offset = new Point2D(0, -1));
            Assert.Throws<ArgumentOutOfRangeException>(() => description.LinePadding = -1);
            Assert.Throws<ArgumentException>(() => description.PixelFormat = PfncFormat.InvalidPixelFormat);
            Assert.Throws<ArgumentOutOfRangeException>(() => GevServer.CreateWithConstSize(new Size2D(8, 0), PfncFormat.Mono8));
            Assert.Throws<ArgumentException>(() => GevServer.CreateWithVariableSize(new Size2D(8, 8), PfncFormat.InvalidPixelFormat));
        }

        [Fact]
        public void ChunkDescriptionNeedsRoomForAChunkAndIsSentAsChunkImage()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new ChunkImageBufferDescription(new Size2D(2, 2), PfncFormat.Mono8, 3));
            var chunk = new ChunkImageBufferDescription(new Size2D(2, 2), PfncFormat.Mono8, 4);
            Assert.Throws<ArgumentOutOfRangeException>(() => chunk.TotalPayloadSize = 3);
            Assert.Throws<ArgumentOutOfRangeException>(() => chunk.LayoutId = -1);
            Assert.Equal(GevServerLib.PayloadType.ChunkImage, chunk.ChunkImageDataBlock.BaseInfo.PayloadType);
        }

        [Fact]
        public void ValueVariantHoldsOnlyItsTwoTypes()
        {
            IStrongBox box = new ValueVariant<int, string>(5);
            Assert.Throws<InvalidCastException>(() => box.Value = 2.5);
            box.Value = "text";
            Assert.Throws<InvalidCastException>(() => ((ValueVariant<int, string>)box).AsT1());
            Assert.Throws<InvalidCastException>(() => new ValueVariant<int, string>(5).ToVariant<long, object>());
            box.Value = null;
            Assert.False(((ValueVariant<int, string>)box).IsSet);
        }

        [Fact]
        public void CollectionWrapperRefusesItemsOfTheWrongType()
        {
            var inner = new System.Collections.Generic.List<string> { "a" };
            var wrapper = new CollectionWrapper<object, string>(inner);
            Assert.Throws<InvalidCastException>(() => wrapper.Add(1));
            bool contains = wrapper.Contains(1);
            Assert.False(contains);
            Assert.Throws<InvalidCastException>(() => wrapper.Remove(1));
            Assert.Throws<ArgumentException>(() => wrapper.CopyTo(new object[1], 1));
        }
    }
}
