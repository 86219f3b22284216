/*
 * Records tiny frames with Recorder and inspects the bytes of the AVI file it writes. The tests
 * check header fields, the layout of raw frame data and the per-frame text chunks. A settings type
 * that matches no engine must be rejected.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Evtetix.Cvb;
using Evtetix.Cvb.Movie2;
using Evtetix.Cvb.Movie2.RecordingEngine;
using Xunit;

namespace Evtetix.Tests
{
    public class Movie2Tests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-tests-" + Guid.NewGuid().ToString("N"));

        public Movie2Tests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private sealed class OtherSettings : RecordingSettings { }

        [Fact]
        public void RecordedFramesGiveAnAviNamingTheirCountSizeAndRate()
        {
            string path = Path.Combine(_dir, "colour.avi");
            using (var recorder = new Recorder(path, new Size2D(6, 4), RecorderPixelFormat.Color, new RawVideoSettings { FrameRate = 8 }))
            using (var image = new Image(6, 4, 3))
                for (int i = 0; i < 3; i++)
                {
                    image.Initialize(10 * i, 100, 200);
                    // Rect(5, 0, 5, 0) covers only pixel (5, 0), which gets 1, 2, 3 in planes 0 to
                    // 2.
                    image.Initialize(new Rect(5, 0, 5, 0), 1, 2, 3);
                    recorder.Write(image);
                }
            byte[] avi = File.ReadAllBytes(path);
            Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
            // Main-header fields at these offsets: 125000 microseconds per frame is 1,000,000 / 8
            // fps, then 3 frames, width 6 and height 4.
            Assert.Equal(new[] { 125000, 3, 6, 4 }, new[] { 32, 48, 64, 68 }.Select(at => BitConverter.ToInt32(avi, at)));
            // the third frame: bottom-up lines of 6 BGR pixels padded to 20 bytes
            int third = Encoding.ASCII.GetString(avi).IndexOf("movi") + 4 + 2 * (8 + 80);
            Assert.Equal("00db", Encoding.ASCII.GetString(avi, third, 4));
            // The first pixel of the bottom line in frame i = 2 has planes (20, 100, 200), stored
            // as B, G, R.
            Assert.Equal(new byte[] { 200, 100, 20 }, avi.Skip(third + 8).Take(3));
            // The fourth stored line is the top image row, and 15 bytes in is pixel 5, written as
            // 3, 2, 1.
            Assert.Equal(new byte[] { 3, 2, 1 }, avi.Skip(third + 8 + 3 * 20 + 15).Take(3));
        }

        [Fact]
        public void MetadataOfEachFrameGoesIntoTheMovie()
        {
            string path = Path.Combine(_dir, "notes.avi");
            var settings = new DirectShowSettings { Codec = "uncompressed", UseMetadata = true };
            using (var recorder = new Recorder(path, new Size2D(4, 2), RecorderPixelFormat.Mono, settings))
            using (var image = new Image(4, 2, 1))
            {
                recorder.Write(image, "first note");
                recorder.Write(image, "second");
            }
            string avi = Encoding.ASCII.GetString(File.ReadAllBytes(path));
            // Each note is a 01tx chunk: a little-endian 4-byte length, 10 for first note, then
            // the text.
            Assert.Contains("01tx\x0a\0\0\0first note", avi);
            Assert.Contains("01tx\x06\0\0\0second", avi);
        }

        [Fact]
        public void UnknownSettingsPickNoRecordingEngine()
        {
            Assert.Throws<ArgumentException>(() => new Recorder("x.avi", new Size2D(8, 8), RecorderPixelFormat.Mono, new OtherSettings()));
        }
    }
}
