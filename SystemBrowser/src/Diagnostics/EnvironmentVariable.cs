/*
 * Serializable name and value pair for an environment variable; ExportDataHelper.ToEnvVariable
 * builds these from a dictionary.
 */
using System.Runtime.Serialization;

namespace SystemBrowser.Diagnostics
{
    [DataContract(Namespace = "")]
    public class EnvironmentVariable
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        public EnvironmentVariable(string name, string value)
        {
            Name = name;
            Value = value;
        }


    }
}
