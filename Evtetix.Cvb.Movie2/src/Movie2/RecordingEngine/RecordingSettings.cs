using System;
using Evtetix.Cvb.Movie2.Properties;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    /// <summary>
    /// abstract base class for recording settings
    /// </summary>
    public abstract class RecordingSettings
    {
        /// <summary>
        /// Defaults to 25 frames per second.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _frameRate = 25;
        /// <summary>
        /// frame rate for the movies
        /// </summary>
        public double FrameRate
        {
            get { return _frameRate; }
            set {
                // Zero and negative rates are rejected.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException(string.Format(Messages.ValueNotGreaterZero, value.ToString()));

                _frameRate = value;
            }
        }

    }
}
