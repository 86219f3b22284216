/*
 * Drives the simulated camera SimCam.vin both through Device and Stream and through the classic
 * function wrappers. The areas covered are ping-pong and Grab2 acquisition, locked ring buffers,
 * the software trigger, digital I/O loopback, the register port, geometry notification, saving and
 * loading feature sets, and file transfer. Tests that change device state write fixed values at
 * the end: lock mode, trigger mode, width, exposure, outputs, register and user ID. A fresh temp
 * folder is created in the constructor and deleted with its contents in Dispose, and xUnit does
 * this around every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Utilities;
using Xunit;
using ClassicDriver = Cvb.Driver;
using ClassicGenApi = Cvb.GenApi;
using ClassicImage = Cvb.Image;
using SharedImg = Cvb.SharedImg;

namespace Evtetix.Tests
{
    /// <summary>
    /// The device interfaces of the simulated camera, through the Evtetix.Cvb and the classic classes. All
    /// opens of SimCam.vin share one native device, so these run in the SimCam collection.
    /// </summary>
    [Collection("SimCam")]
    public class CameraInterfaceTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits, so each instance gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public CameraInterfaceTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// The recursive delete also removes the files a test wrote into the folder.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The assertion fails the test if loading returns false, so callers always receive a
        /// loaded image.
        /// </summary>
        private static SharedImg OpenClassic()
        {
            Assert.True(ClassicImage.LoadImageFile(DeviceTests.SimCamVin, out SharedImg image));
            return image;
        }

        /// <summary>
        /// Opens the same driver file through DeviceFactory with the Vin acquisition stack.
        /// </summary>
        private static Device Open() => DeviceFactory.Open(DeviceTests.SimCamVin, AcquisitionStack.Vin);

        /// <summary>
        /// Value of plane 0 at (0, 0); the tests use it to tell frames apart.
        /// </summary>
        private static int FirstPixel(SharedImg image) => ClassicImage.PixVal(image, 0, 0, 0);

        [Fact]
        public void PingPongShowsTheWaitedFrameOnUpdateAndGrab2FillsTheRing()
        {
            using (var image = OpenClassic())
            {
                Assert.True(ClassicDriver.IPingPong.CanPingPong(image));
                // Update before any start returns a non-zero error code.
                Assert.NotEqual(0, ClassicDriver.IPingPong.UpdatePingPong(image));
                Assert.Equal(0, ClassicDriver.IPingPong.StartPingPong(image));
                Assert.Equal(0, ClassicDriver.IPingPong.WaitPingPong(image, 5000));
                Assert.Equal(0, ClassicDriver.IPingPong.StartPingPong(image));
                // After the second start, Update shows the frame from the earlier wait. The next
                // wait then completes without changing the visible pixel, and only the following
                // Update brings the new frame.
                Assert.Equal(0, ClassicDriver.IPingPong.UpdatePingPong(image));
                int shown = FirstPixel(image);
                Assert.Equal(0, ClassicDriver.IPingPong.WaitPingPong(image, 5000));
                Assert.Equal(shown, FirstPixel(image));
                Assert.Equal(0, ClassicDriver.IPingPong.UpdatePingPong(image));
                Assert.NotEqual(shown, FirstPixel(image));

                // a frame of Grab2 lands in the device image and in the newest ring buffer, whose
                // tag is its frame number: the first pixel is 4 * frame
                Assert.Equal(0, ClassicDriver.IGrab2.G2Grab(image));
                Assert.Equal(0, ClassicDriver.IGrab2.G2Wait(image));
                Assert.Equal(0, ClassicDriver.IGrab2.G2Freeze(image, true));
                // Sequence position 0 gives the index of the newest ring buffer, whose tag is read
                // next.
                Assert.Equal(0, ClassicDriver.IRingBuffer.RBBufferSeq(image, 0, out int newest));
                Assert.Equal(0, ClassicDriver.IRingBuffer.RBGetRingBufferInfo(image, newest,
                    ClassicDriver.IRingBuffer.TRingbufferInfoCMD.RINGBUFFER_INFO_TAG, out double frame));
                // The mask keeps the expected value in byte range: frame 70 gives 280 & 255 = 24.
                Assert.Equal((4 * (long)frame) & 255, FirstPixel(image));
            }
        }

        [Fact]
        public void LockedRingBuffersHoldTheirFramesUntilUnlocked()
        {
            using (var device = Open())
            {
                var stream = device.Stream;
                var ring = stream.RingBuffer;
                Assert.Equal(3, ring.Count());
                // With lock mode On each delivered buffer stays locked until Unlock or Dispose, so
                // three waits hold the whole ring.
                ring.LockMode = RingBufferLockMode.On;
                stream.Start();
                var held = Enumerable.Range(0, 3).Select(i => (RingBufferImage)stream.Wait()).ToList();
                // The three held images use buffer indices 0, 1 and 2 once each, in any order.
                Assert.Equal(new[] { 0, 1, 2 }, held.Select(i => i.BufferIndex).OrderBy(i => i));
                Assert.All(held, i => Assert.True(i.IsLocked));
                // With every buffer held, a 100 ms wait returns null with Timeout, and the stream
                // counts frames it could not store as lost to locking.
                Assert.Null(stream.WaitFor(UsTimeSpan.FromMilliseconds(100), out var status));
                Assert.Equal(WaitStatus.Timeout, status);
                Assert.True(stream.Statistics[StreamInfo.NumBuffersLostLocked] > 0);

                // Unlocking only the middle image frees exactly one buffer, and the next frame
                // must land in it.
                int freed = held[1].BufferIndex;
                held[1].Unlock();
                var next = (RingBufferImage)stream.Wait();
                Assert.Equal(freed, next.BufferIndex);
                Assert.True(next.IsLocked);
                stream.Abort();
                held.Add(next);
                // The new image joins the held list so that every locked buffer is disposed. Lock
                // mode is then set back to Normal before the shared device closes.
                held.ForEach(i => i.Dispose());
                ring.LockMode = RingBufferLockMode.Normal;
            }
        }

        [Fact]
        public void SoftwareTriggerReleasesOneFrameInTriggerMode()
        {
            using (var device = Open())
            {
                var stream = device.Stream;
                var trigger = (SoftwareTrigger)device.SoftwareTrigger;
                // In trigger mode the started stream delivers nothing until a trigger arrives, so
                // the first wait times out.
                device.TriggerMode = TriggerState.On;
                stream.Start();
                Assert.Null(stream.WaitFor(UsTimeSpan.FromMilliseconds(100), out var status));
                Assert.Equal(WaitStatus.Timeout, status);
                // A single Send releases one frame, 640 pixels wide, within 5 seconds.
                trigger.Send();
                using (var image = stream.WaitFor(UsTimeSpan.FromSeconds(5)))
                    Assert.Equal(640, image.Width);
                stream.Abort();

                // After Abort no frame is acquired, and a trigger sent then raises NumTriggersLost
                // by exactly one.
                double lost = stream.Statistics[StreamInfo.NumTriggersLost];
                trigger.Send();
                Assert.Equal(lost + 1, stream.Statistics[StreamInfo.NumTriggersLost]);
                // Trigger mode is switched off so later tests on the same device stream freely.
                device.TriggerMode = TriggerState.Off;
            }
        }

        [Fact]
        public void DigitalOutputsAreLoopedBackToTheInputs()
        {
            using (var image = OpenClassic())
            {
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOGetNumInputs(image, out int inputs));
                Assert.Equal(8, inputs);
                // A mask of -1 writes all bits, but only the low 8 reach the 8 looped inputs, so
                // 0x1A5 reads back as 0xA5.
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOSetOutDword(image, 0, 0x1A5, -1));
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOGetInDword(image, 0, out int value));
                Assert.Equal(0xA5, value);
                // Mask 0x3C changes bits 2 to 5 only. 0xA5 keeps bits 0, 1 and 7 and takes 0x0C
                // from 0x0F, giving 0x8D. Clearing bit 7 afterwards leaves 0x0D, whose bit 3 is 1.
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOSetOutDword(image, 0, 0x0F, 0x3C));
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOSetOutBit(image, 7, 0));
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOGetInDword(image, 0, out value));
                Assert.Equal(0x0D, value);
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOGetInBit(image, 3, out int bit));
                Assert.Equal(1, bit);
                // Input bit 8 does not exist among the 8 inputs, so the call returns an error
                // code.
                Assert.NotEqual(0, ClassicDriver.IBasicDigIO.BDIOGetInBit(image, 8, out bit));
                // All outputs are cleared for the tests that follow.
                Assert.Equal(0, ClassicDriver.IBasicDigIO.BDIOSetOutDword(image, 0, 0, -1));
            }
        }

        [Fact]
        public void RegisterPortWritesTheMemoryOfThePortNode()
        {
            using (var image = OpenClassic())
            {
                Assert.True(ClassicDriver.IRegPort.CanRegPort(image));
                Assert.Equal(0, ClassicDriver.IRegPort.RPWriteReg(image, 0x100, 0x12345678));
                Assert.Equal(0, ClassicDriver.IRegPort.RPReadReg(image, 0x100, out int value));
                Assert.Equal(0x12345678, value);
                // The value read with info item 15 is used as the port size. A 4-byte read at 4096
                // - 2 = 4094 would cross its end, so RPReadReg returns an error.
                Assert.Equal(0, ClassicDriver.IRegPort.RPGetInfoAsInteger(image, 15, out long size));
                Assert.Equal(4096, size);
                Assert.NotEqual(0, ClassicDriver.IRegPort.RPReadReg(image, size - 2, out value));

                // The same memory is read again through the GenApi port node "Device". The byte
                // array is pinned so native code can write into it, and the handle is freed even
                // if the assertion throws.
                Assert.Equal(0, ClassicDriver.INodeMapHandle.NMHGetNodeMap(image, out ClassicGenApi.NODEMAP nodeMap));
                Assert.Equal(0, ClassicGenApi.NMGetNode(nodeMap, "Device", out ClassicGenApi.NODE port));
                var bytes = new byte[4];
                var buffer = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try { Assert.Equal(0, ClassicGenApi.NGetAsMemory(port, 0x100, buffer.AddrOfPinnedObject(), 4)); }
                finally { buffer.Free(); }
                // The register value arrives low byte first.
                Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, bytes);
                // The register is zeroed again for later tests.
                Assert.Equal(0, ClassicDriver.IRegPort.RPWriteReg(image, 0x100, 0));
            }
        }

        [Fact]
        public void NotifyCallbackComesWithANewImageGeometryOnly()
        {
            using (var device = Open())
            {
                int fired = 0;
                EventHandler<NotifyEventArgs> count = (s, e) => fired++;
                var geometry = device.Notify[NotifyDictionary.DeviceImageGeometryChanged];
                var width = (IntegerNode)device.NodeMaps["Device"]["Width"];
                // The counter sees no event while the geometry is unchanged and one after Width
                // becomes 320. After unsubscribing, the change back to 640 adds none.
                geometry.Event += count;
                device.ImageRect.Update(DeviceUpdateMode.NewDeviceImage);
                Assert.Equal(0, fired);
                width.Value = 320;
                device.ImageRect.Update(DeviceUpdateMode.NewDeviceImage);
                Assert.Equal(1, fired);
                geometry.Event -= count;
                width.Value = 640;
                device.ImageRect.Update(DeviceUpdateMode.NewDeviceImage);
                Assert.Equal(1, fired);
            }
        }

        [Fact]
        public void FeatureSetSavedToFileAndStringLoadsTheValuesBack()
        {
            string file = Path.Combine(_dir, "SimCam.gcs");
            using (var device = Open())
            {
                var nodes = device.NodeMaps["Device"];
                var exposure = (FloatNode)nodes["ExposureTime"];
                exposure.Value = 20000;
                nodes.SaveSettings(file);
                // The saved file holds a whole line with name and value separated by a tab.
                Assert.Contains("ExposureTime\t20000", File.ReadAllLines(file));
                // Changing the exposure to 15000 and loading the file brings back 20000.
                exposure.Value = 15000;
                nodes.LoadSettings(file);
                Assert.Equal(20000, exposure.Value);
                exposure.Value = 10000;
            }

            using (var image = OpenClassic())
            {
                Assert.Equal(0, ClassicDriver.INodeMapHandle.NMHGetNodeMap(image, out ClassicGenApi.NODEMAP nodeMap));
                Assert.Equal(0, ClassicGenApi.NMGetNode(nodeMap, "DeviceUserID", out ClassicGenApi.NODE id));
                // The user ID holds non-ASCII letters and a tab, the same separator the set string
                // uses, and it must still come back unchanged after a save and load through a
                // string.
                Assert.Equal(0, ClassicGenApi.NSetAsString(id, "Grüße\taus Köln"));
                Assert.Equal(0, ClassicGenApi.NMSaveSetString(nodeMap, out string set, null, IntPtr.Zero));
                Assert.Equal(0, ClassicGenApi.NSetAsString(id, "other"));
                Assert.Equal(0, ClassicGenApi.NMLoadSetString(nodeMap, set, true, null, IntPtr.Zero));
                Assert.Equal(0, ClassicGenApi.NGetAsString(id, out string back));
                Assert.Equal("Grüße\taus Köln", back);

                // validated: one value out of range and none is set
                Assert.NotEqual(0, ClassicGenApi.NMLoadSetString(nodeMap, "DeviceUserID\tnew\nWidth\t7\n", true, null, IntPtr.Zero));
                // DeviceUserID comes before the bad Width line in the set, yet it keeps its old
                // value, so the load does not write the lines before the failing one.
                Assert.Equal(0, ClassicGenApi.NGetAsString(id, out back));
                Assert.Equal("Grüße\taus Köln", back);
                // The user ID is emptied for later tests.
                Assert.Equal(0, ClassicGenApi.NSetAsString(id, ""));
            }
        }

        [Fact]
        public void FileUploadedToTheDeviceDownloadsAgain()
        {
            string source = Path.Combine(_dir, "up.bin"), target = Path.Combine(_dir, "down.bin");
            // 300 bytes of i * 7 cut to a byte; for example, byte 40 is 280 & 255 = 24.
            var content = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(source, content);
            using (var image = OpenClassic())
            {
                Assert.Equal(0, ClassicDriver.INodeMapHandle.NMHGetNodeMap(image, out ClassicGenApi.NODEMAP nodeMap));
                Assert.Equal(0, ClassicGenApi.NMUploadFile(nodeMap, "UserFile2", source));
                Assert.Equal(0, ClassicGenApi.NMDownloadFile(nodeMap, "UserFile2", target));
                Assert.Equal(content, File.ReadAllBytes(target));

                long size = 0;
                // With a zero buffer pointer and size 0, the call only reports the stored file's
                // size, 300 bytes.
                Assert.Equal(0, ClassicGenApi.NMDownloadFileMemory(nodeMap, "UserFile2", IntPtr.Zero, ref size));
                Assert.Equal(300, size);
                // Uploading to a file name the device does not have returns an error code.
                Assert.NotEqual(0, ClassicGenApi.NMUploadFile(nodeMap, "NoSuchFile", source));
            }
        }
    }
}
