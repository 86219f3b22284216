/*
 * Tests the GigE Vision server: building a node map of category, integer, float, command and
 * register nodes and enforcing their limits, starting and stopping on loopback with state-change
 * events, and sending images and chunk buffers whose release callbacks run in order. It also tests
 * the ValueVariant and CollectionWrapper helpers on their own. Each server is created in a using
 * block and disposed at the end of its test.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evtetix.Cvb;
using Evtetix.Cvb.GevServer;
using Xunit;

namespace Evtetix.Tests
{
    public class GevServerTests
    {
        [Fact]
        public void NodeMapKeepsIntegerFloatAndCommandNodesAndTheirRegister()
        {
            using (var server = new GevServer())
            {
                var map = server.NodeMap;
                var root = new CategoryNode("Std::Root");
                var gain = new IntegerNode("Cust::Gain");
                var exposure = new FloatNode("Std::ExposureTime");
                var reset = new CommandNode("Cust::DeviceReset");
                var resetRegister = new Int32RegNode("Cust::DeviceResetReg", 0x1000);
                // Every node is added to the map first; only gain and exposure are then listed
                // under the root category.
                foreach (var node in new Node[] { root, gain, exposure, reset, resetRegister })
                    map.Add(node);
                root.Nodes.Add(gain);
                root.Nodes.Add(exposure);

                gain.MaxConfig = 100;
                gain.Value = 42;
                // MaxConfig 100 makes 101 fail with CvbException, and MinConfig 10.0 makes 9.5
                // fail the same way.
                Assert.Throws<CvbException>(() => gain.Value = 101);
                exposure.MinConfig = 10.0;
                exposure.Value = 12.5;
                Assert.Throws<CvbException>(() => exposure.Value = 9.5);
                // Execute writes CommandConfig 7 into the linked register. IsDone stays false
                // while the register holds 7 and becomes true once the register is cleared to 0.
                reset.ValueConfig = resetRegister;
                reset.CommandConfig = 7;
                reset.Execute();
                Assert.Equal(7, resetRegister.Value);
                Assert.False(reset.IsDone);
                resetRegister.Value = 0;
                Assert.True(reset.IsDone);

                Assert.Equal("Cust::Gain", gain.Name);
                // Lookup by the bare name Gain, without the Cust:: prefix, finds the node.
                Assert.Equal(42, ((IntegerNode)map["Gain"]).Value);
                Assert.Equal(12.5, exposure.Value);
                // Exposure, listed under the root category, is a feature; reset, under no
                // category, is not.
                Assert.True(exposure.IsFeature);
                Assert.False(reset.IsFeature);
                // Remove returns true, and adding the same node again makes the map return that
                // same instance.
                Assert.True(map.Remove(gain));
                map.Add(gain);
                Assert.Same(gain, map["Gain"]);
            }
        }

        [Fact]
        public void StartOnLoopbackAndStopRaiseTheStateChanges()
        {
            using (var server = new GevServer())
            {
                var changes = new List<string>();
                server.StateChanged += (sender, e) => changes.Add(e.OldState + ">" + e.NewState);
                Assert.Throws<CvbException>(() => server.Start(IPAddress.Parse("192.0.2.1")));
                Assert.Equal(GevServerState.Configuration, server.State);

                server.Start(IPAddress.Loopback);
                // 3956 is the standard GigE Vision control port.
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, 3956), server.LocalEndPoint);
                // While running, the node map is read-only and adding a node throws.
                Assert.True(server.NodeMap.IsReadOnly);
                Assert.Throws<CvbException>(() => server.NodeMap.Add(new IntegerNode("Cust::Late")));
                server.Stop();

                Assert.Null(server.LocalEndPoint);
                // Only the successful start and the stop produced events.
                Assert.Equal(new[] { "Configuration>Disconnected", "Disconnected>Configuration" }, changes);
            }
        }

        [Fact]
        public void StreamSendsImagesAndChunkBuffersOfItsFormatAndReleasesThemInTurn()
        {
            using (var server = GevServer.CreateWithConstSize(new Size2D(4, 3), PfncFormat.Mono8))
            using (var image = new Image(4, 3, 1))
            using (var color = new Image(4, 3, 3))
            {
                var released = new List<string>();
                var stream = server.Stream;
                // Sending before Start returns false.
                Assert.False(stream.TrySend(image));
                server.Start(IPAddress.Loopback);

                // The release callback of an image runs only when the next send takes its place:
                // first is released by the second send.
                stream.Send(image, () => released.Add("first"));
                Assert.Empty(released);
                stream.Send(image, () => released.Add("second"));
                Assert.Equal(new[] { "first" }, released);
                // A 3-plane image doesn't match the server's Mono8 format, so TrySend refuses it.
                Assert.False(stream.TrySend(color));

                IntPtr buffer = Marshal.AllocHGlobal(20);
                try
                {
                    // A 4 x 3 Mono8 image needs 12 bytes; the payload size of 20 matches the
                    // 20-byte native buffer.
                    var chunk = new ChunkImageBufferDescription(new Size2D(4, 3), PfncFormat.Mono8, 20);
                    stream.Send(chunk, buffer, 20, () => released.Add("chunk"));
                    Assert.Equal(new[] { "first", "second" }, released);
                    // A payload of 24 is larger than the 20 bytes passed, so the send is refused
                    // and its callback never runs.
                    chunk.TotalPayloadSize = 24;
                    Assert.False(stream.TrySend(chunk, buffer, 20, () => released.Add("too large")));
                    // Stop releases the last buffer still in use. The native buffer is freed only
                    // after that, in the finally block.
                    server.Stop();
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
                Assert.Equal(new[] { "first", "second", "chunk" }, released);
            }
        }

        [Fact]
        public void ValueVariantHoldsOnlyItsTwoTypes()
        {
            IStrongBox box = new ValueVariant<int, string>(5);
            // Through IStrongBox a double is refused, while a string is accepted in place of the
            // int.
            Assert.Throws<InvalidCastException>(() => box.Value = 2.5);
            box.Value = "text";
            // While holding a string, AsT1 throws, and an int variant is not converted to long.
            Assert.Throws<InvalidCastException>(() => ((ValueVariant<int, string>)box).AsT1());
            Assert.Throws<InvalidCastException>(() => new ValueVariant<int, string>(5).ToVariant<long, object>());
            // Setting null clears the variant, so IsSet is false.
            box.Value = null;
            Assert.False(((ValueVariant<int, string>)box).IsSet);
        }

        [Fact]
        public void CollectionWrapperRefusesItemsOfTheWrongType()
        {
            var inner = new System.Collections.Generic.List<string> { "a" };
            var wrapper = new CollectionWrapper<object, string>(inner);
            // Add and Remove throw for an int, but Contains just returns false.
            Assert.Throws<InvalidCastException>(() => wrapper.Add(1));
            bool contains = wrapper.Contains(1);
            Assert.False(contains);
            Assert.Throws<InvalidCastException>(() => wrapper.Remove(1));
            // Copying one item into a one-slot array at index 1 leaves no room, so
            // ArgumentException is thrown.
            Assert.Throws<ArgumentException>(() => wrapper.CopyTo(new object[1], 1));
        }
    }
}
