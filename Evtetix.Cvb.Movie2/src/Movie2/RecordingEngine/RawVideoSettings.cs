using prop = Evtetix.Cvb.Movie2.Properties;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    /// <summary>
    /// Provides a set of configuration properties for a lossless recording.
    /// <seealso cref="Evtetix.Cvb.Movie2.Recorder"/>
    /// </summary>
    public class RawVideoSettings : RecordingSettings
    { }
}
