using System;
using System.Text;
using Evtetix.Cvb.Runtime.InteropServices;
using prop = Evtetix.Cvb.Movie2.Properties;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    /// <summary>
    /// Provides a set of configuration properties for a compressed recording.
    /// <seealso cref="Evtetix.Cvb.Movie2.Recorder"/>
    /// </summary>
    public class DirectShowSettings : RecordingSettings
    {
        /// <summary>
        /// Defaults to 0, the first entry of GetAvailableCodecs; changed only through the Codec
        /// setter.
        /// </summary>
        internal int CodecIndex { get; private set; }

        /// <summary>
		/// Get/sets the name of the codec used for compression, use GetAvailableCodecs to get the current list of codecs.
		/// </summary>
        public string Codec
        {
            // Each read creates and releases a temporary DirectShow recorder just to look up the
            // name.
            get
            {
                using (var handle = CreateMovie2())
                {
                    StringBuilder buffer = new StringBuilder(1024);
                    Processing.StandardProcessing(() => Movie2Lib.Movie2GetCompressorName(handle.NativeHandle, CodecIndex, buffer, buffer.Capacity));
                    return buffer.ToString();
                }
            }
            set
            {
	            // The name must equal a listed entry exactly, case included; if names repeat, the
	            // first match wins.
	            var codecIndex = Array.IndexOf(GetAvailableCodecs(), value);
	            if (codecIndex < 0)
		            throw new ArgumentException(string.Format(prop.Messages.UnsupportedValue, value));
	            CodecIndex = codecIndex;
            }
        }

        /// <summary>
        /// Gets and sets the option to use additional meta data for each recorded frame.
        /// </summary>
        public bool UseMetadata { get; set; }

        /// <summary>
		/// Gets all available codecs that are installed on the current system.
		/// </summary>
        /// <returns></returns>
        public static string[] GetAvailableCodecs()
        {
	        using (var handle = CreateMovie2())
	        {
				// Zero installed codecs yields an empty array.
				int count = Processing.StandardProcessing<int>((out int num) => Movie2Lib.Movie2GetNumCompressors(handle.NativeHandle, out num));
                string[] result = new string[count];
                
                // One buffer is reused for every name.
                StringBuilder buffer = new StringBuilder(1024);
		        for (int i = 0; i < count; i++)
		        {
			        Processing.StandardProcessing(() => Movie2Lib.Movie2GetCompressorName(handle.NativeHandle, i, buffer, buffer.Capacity));
			        result[i] = buffer.ToString();
		        }

		        return result;

			}
        }

		/// <summary>
		/// Created without an image; used only for codec queries.
		/// </summary>
		private static SafeCvbObjectHandle CreateMovie2()
        {
            var handle = Movie2Lib.CreateMovie2Recorder((int)RecordingEngine.RecordingEngineType.DirectShow);
            return new SafeCvbObjectHandle(handle);
        }
    }
}
