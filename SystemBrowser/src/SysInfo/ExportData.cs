/*
 * Serializable snapshot grouping file versions, cameras, network interfaces, environment
 * variables, services, camera keys and licenses; the data contract is named "Export" with an empty
 * namespace, and every field is a member.
 */
using System.Runtime.Serialization;
using SystemBrowser.Diagnostics;

namespace SystemBrowser.SysInfo
{
    [DataContract(Name = "Export", Namespace = "")]
    internal struct ExportData
    {
        [DataMember]
        public FileVersion[] FileVersions;
        [DataMember]
        public CameraData[] Cameras;
        [DataMember]
        public IPv4InterfaceData[] NetworkInterfaces;
        [DataMember]
        public EnvironmentVariable[] EnvironmentVariables;
        [DataMember]
        public ServiceData[] Services;
        [DataMember]
        public CameraKey[] CameraSuiteKeys;
        [DataMember]
        public SystemLicenses Licenses;
    }
}
