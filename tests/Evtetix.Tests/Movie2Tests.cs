using System;
using Evtetix.Cvb;
using Evtetix.Cvb.Movie2;
using Evtetix.Cvb.Movie2.RecordingEngine;
using Xunit;

namespace Evtetix.Tests
{
    public class Movie2Tests
    {
        private sealed class OtherSettings : RecordingSettings { }

        [Fact]
        public void FrameRateMustBePositive()
        {
            var settings = new RawVideoSettings();
            Assert.Throws<ArgumentOutOfRangeException>(() => settings.FrameRate = 0);
            Assert.Equal(25.0, settings.FrameRate);
        }

        [Fact]
        public void UnknownSettingsPickNoRecordingEngine()
        {
            Assert.Throws<ArgumentException>(() => new Recorder("x.avi", new Size2D(8, 8), RecorderPixelFormat.Mono, new OtherSettings()));
        }
    }
}
