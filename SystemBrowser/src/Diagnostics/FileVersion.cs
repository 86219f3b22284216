/*
 * Serializable pair of a file name and its version text, both set by the constructor.
 */
using System.Runtime.Serialization;

namespace SystemBrowser.Diagnostics
{
    [DataContract(Namespace = "")]
    struct FileVersion
    {
        [DataMember]
        public string File { get; set; }

        [DataMember]
        public string Version { get; set; }

        public FileVersion(string file, string version)
        {
            File = file;
            Version = version;
        }
    }
}
