/*
 * Tests the device layer twice, once through the managed Evtetix.Cvb API (discovery, open, stream,
 * node map) and once through the classic Cvb functions (grab loop, node map handle, multi-cam
 * handler), always against the simulated camera. Each test opens its own device inside a using
 * block, so it is disposed before the next test starts. Because every open reaches the same native
 * device, anything a test changes on it, such as the width, is set back before the test ends.
 */
using System.IO;
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.GenApi;
using Xunit;
using ClassicDriver = Cvb.Driver;
using ClassicGenApi = Cvb.GenApi;
using ClassicImage = Cvb.Image;
using SharedImg = Cvb.SharedImg;

namespace Evtetix.Tests
{
    /// <summary>
    /// Device jobs against the simulated camera of the driver stand-in. Every open of SimCam.vin
    /// shares one native device, so these run one after the other.
    /// </summary>
    [Collection("SimCam")]
    public class DeviceTests
    {
        /// <summary>
        /// Built from EditBindingsTests.Root so both test classes find the stubs under the same
        /// base folder; internal so other test classes can use it too.
        /// </summary>
        internal static readonly string SimCamVin = Path.Combine(EditBindingsTests.Root, "stubs", "native", "SimCam.vin");

        /// <summary>
        /// Only pixel (0,0) of plane 0 is compared between frames; a difference there is taken as
        /// proof that the stream delivers new frames rather than repeating one.
        /// </summary>
        private static double FirstPixel(Image image) => image.Planes[0].GetPixel(0, 0);

        [Fact]
        public void DiscoveredCameraOpensAndStreamsChangingFrames()
        {
            // With DiscoverFlags.IgnoreVins the list must hold exactly one entry, the simulated
            // camera, identified by its serial number and vendor.
            using (var list = DeviceFactory.Discover(DiscoverFlags.IgnoreVins))
            {
                Assert.Single(list);
                Assert.Equal("SIM00001", list[0][DiscoveryProperties.DeviceSerialNumber]);
                Assert.Equal("Evtetix", list[0][DiscoveryProperties.Vendor]);
                using (var device = DeviceFactory.Open(list[0], AcquisitionStack.Vin))
                {
                    var stream = device.Stream;
                    stream.Start();
                    double first, second;
                    // Each frame is disposed before the next Wait, so no more than one image is
                    // held at a time.
                    using (var image = stream.Wait())
                    {
                        Assert.Equal(640, image.Width);
                        first = FirstPixel(image);
                    }
                    using (var image = stream.Wait())
                        second = FirstPixel(image);
                    Assert.NotEqual(first, second);
                    // Abort must leave IsRunning false; the device is disposed only after that.
                    stream.Abort();
                    Assert.False(stream.IsRunning);
                }
            }
        }

        [Fact]
        public void NodeMapWriteChangesTheFramesThatFollow()
        {
            using (var device = DeviceFactory.Open(SimCamVin, AcquisitionStack.Vin))
            {
                // The cast throws InvalidCastException if the node named Width is not an integer
                // node.
                var width = (IntegerNode)device.NodeMaps["Device"]["Width"];
                Assert.Equal(640, width.Value);
                width.Value = 320;
                Assert.Equal(320, width.Value);
                // Update is called after the width write and before the snapshot; the 320 wide
                // snapshot shows the new width reached the image that follows.
                device.ImageRect.Update(DeviceUpdateMode.NewDeviceImage);
                using (var snapshot = device.Stream.GetSnapshot())
                    Assert.Equal(320, snapshot.Width);
                // Restores 640 because the native device is shared and
                // DiscoveredCameraOpensAndStreamsChangingFrames expects 640 wide frames.
                width.Value = 640;
                width.Dispose();
                // Once the node is disposed, any access such as ToolTip throws CvbException.
                Assert.Throws<CvbException>(() => width.ToolTip);
            }
        }

        [Fact]
        public void MultiCamAcquisitionHandlerCountsFramesUntilEnded()
        {
            Assert.True(ClassicImage.LoadImageFile(SimCamVin, out SharedImg image));
            using (image)
            {
                var handler = new CSMultiCam.AsyncAcquisitionHandler(image);
                int frames = 0;
                var threeFrames = new System.Threading.ManualResetEventSlim();
                var terminated = false;
                // Interlocked keeps the count exact if frames are raised concurrently; the event
                // is set only when the count reaches exactly 3, so later frames don't set it
                // again.
                handler.ImageSnapped += (s, e) => { if (System.Threading.Interlocked.Increment(ref frames) == 3) threeFrames.Set(); };
                handler.AcquisitionTerminated += (s, e) => terminated = true;
                Assert.True(handler.Begin());
                // A second Begin while acquisition is running returns false instead of starting
                // again.
                Assert.False(handler.Begin());
                // Waits at most 5000 ms; false here means fewer than three frames arrived in that
                // time.
                Assert.True(threeFrames.Wait(5000));
                Assert.True(handler.End());
                // Checked straight after End, so AcquisitionTerminated must have run before End
                // returned.
                Assert.True(terminated);
                Assert.Equal(CSMultiCam.AcquisitionState.Idle, handler.State);
                Assert.EndsWith("Ticks", handler.GetTimestamp());
            }
        }

        [Fact]
        public void ClassicGrabLoopAndNodeMap()
        {
            Assert.True(ClassicImage.LoadImageFile(SimCamVin, out SharedImg image));
            using (image)
            {
                // Each classic IGrab2 call returns 0 on success; two G2Wait calls must give
                // different pixel values, as with the managed stream.
                Assert.True(ClassicDriver.IGrab2.CanGrab2(image));
                Assert.Equal(0, ClassicDriver.IGrab2.G2Grab(image));
                Assert.Equal(0, ClassicDriver.IGrab2.G2Wait(image));
                int first = ClassicImage.PixVal(image, 0, 0, 0);
                Assert.Equal(0, ClassicDriver.IGrab2.G2Wait(image));
                Assert.NotEqual(first, ClassicImage.PixVal(image, 0, 0, 0));
                Assert.Equal(0, ClassicDriver.IGrab2.G2Freeze(image, true));

                // The node map is taken from the same image handle as the grab; every call here
                // returns 0 on success and non-zero on failure.
                Assert.Equal(0, ClassicDriver.INodeMapHandle.NMHGetNodeMap(image, out ClassicGenApi.NODEMAP nodeMap));
                Assert.Equal(0, ClassicGenApi.NMGetNode(nodeMap, "ExposureTime", out ClassicGenApi.NODE node));
                Assert.Equal(0, ClassicGenApi.NSetAsFloat(node, 20000.0));
                Assert.Equal(0, ClassicGenApi.NGetAsFloat(node, out double exposure));
                Assert.Equal(20000.0, exposure);
                // Exposure is written back to 10000 before the check that a negative time is
                // refused with a non-zero result.
                Assert.Equal(0, ClassicGenApi.NSetAsFloat(node, 10000.0));
                Assert.NotEqual(0, ClassicGenApi.NSetAsFloat(node, -1.0));
            }
        }
    }
}
