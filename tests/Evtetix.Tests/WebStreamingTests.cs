/*
 * Runs a streaming server on a free loopback port, connects a plain TCP client, and has the server
 * send images through a converter. The client reads each length-prefixed message and the tests
 * check the bytes: an RGBA layout with width and height, and a downscaled JPEG. SendToOneClient
 * waits until the server counts the connection before sending, and waits for the disconnect before
 * disposing the server.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evtetix.Cvb;
using Evtetix.Cvb.WebStreaming;
using Xunit;
using Image = Evtetix.Cvb.Image;

namespace Evtetix.Tests
{
    public class WebStreamingTests
    {
        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port; the listener is stopped right away so the
            // server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 500 times at 10 ms, about five seconds, then asserts once more so a
            // timeout fails the test.
            for (int i = 0; i < 500 && !done(); i++) Thread.Sleep(10);
            Assert.True(done());
        }

        // one message: its length (4 bytes, little endian), then the converted image
        private static byte[] Receive(NetworkStream stream)
        {
            byte[] Read(int n)
            {
                var bytes = new byte[n];
                // Read may return fewer bytes than asked, so it loops; a result of 0 means the
                // stream closed before the message was complete.
                for (int done = 0, got; done < n; done += got) Assert.True((got = stream.Read(bytes, done, n - done)) > 0);
                return bytes;
            }
            return Read(BitConverter.ToInt32(Read(4), 0));
        }

        private static byte[][] SendToOneClient(Converter converter, params Action<Server>[] sends)
        {
            int port = FreePort();
            using (var server = new Server(IPAddress.Loopback, port, converter))
            {
                byte[][] received;
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    client.ReceiveTimeout = 5000;
                    // Sending only starts once the server has registered the client.
                    WaitFor(() => server.ActiveConnections == 1);
                    foreach (var send in sends) send(server);
                    // One message is read per send, in the order of the sends.
                    received = sends.Select(s => Receive(client.GetStream())).ToArray();
                }
                // After the client is disposed, this waits until the server has noticed the
                // disconnect before the server is disposed.
                WaitFor(() => server.ActiveConnections == 0);
                return received;
            }
        }

        [Fact]
        public void ConnectedClientReceivesEachImageSentAsRgba()
        {
            using (var image = new Image(3, 2, 3))
            using (var converter = new RgbaConverter())
            {
                image.Initialize(10, 20, 30);
                // Pixel (2, 1) is the last of the six pixels.
                image.Initialize(new Rect(2, 1, 2, 1), 40, 0, 7);
                // The second send refills the image with 5 and uses SendAsync, so both the sync
                // and async paths deliver a message.
                var messages = SendToOneClient(converter, s => s.SendSync(image), s => { image.Initialize(5); s.SendAsync(image); });
                // An RGBA message starts with width and height as 4-byte integers, then 4 bytes
                // per pixel: 8 + 6 * 4 = 32 bytes.
                Assert.Equal(new[] { 3, 2 }, new[] { BitConverter.ToInt32(messages[0], 0), BitConverter.ToInt32(messages[0], 4) });
                Assert.Equal(8 + 6 * 4, messages[0].Length);
                Assert.Equal(new byte[] { 10, 20, 30, 255 }, messages[0].Skip(8).Take(4));
                // The last pixel starts at 8 + 5 * 4 = 28; alpha is always 255.
                Assert.Equal(new byte[] { 40, 0, 7, 255 }, messages[0].Skip(8 + 5 * 4));
                Assert.Equal(new byte[] { 5, 5, 5, 255 }, messages[1].Skip(8 + 5 * 4));
            }
        }

        [Fact]
        public void JpegConverterSendsEveryScaleThPixel()
        {
            using (var image = new Image(32, 16, 1))
            using (var converter = new JpegConverter { Scale = 2, Quality = 90 })
            {
                image.Initialize(200);
                // Scale 2 keeps every second pixel, so 32 x 16 becomes 16 x 8.
                var jpeg = SendToOneClient(converter, s => s.SendSync(image))[0];
                using (var bitmap = new Bitmap(new MemoryStream(jpeg)))
                {
                    Assert.Equal(new Size(16, 8), bitmap.Size);
                    // JPEG is lossy, so the grey value 200 is only checked to within 2.
                    Assert.InRange(bitmap.GetPixel(5, 3).G, 198, 202);
                }
            }
        }
    }
}
