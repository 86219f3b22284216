/*
 * Holds the current frame's metadata string and a native callback that copies it as UTF-8 into the
 * buffer the library supplies.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evtetix.Cvb.Movie2.RecordingEngine
{
    class MetadataHandler
    {
        public string Metadata { get; set; } = string.Empty;
	    public MetadataHandler()
	    {
	        Callback = (recorder, stringbuffer, buffersize, userdata) =>
	        {
	            var data = Encoding.UTF8.GetBytes(Metadata);
	            // Copies at most buffersize bytes, so longer metadata is cut off.
	            Marshal.Copy(data, 0, stringbuffer, Math.Min(data.Length, buffersize));
	        };
	    }

	    public Movie2ProvideMetaData Callback { get; private set; }
    }
}
