/*
 * Serializable snapshot of a camera's discovery data for the diagnostics export. Members marked
 * EmitDefaultValue = false are left out of the output when they are null or false.
 */
using System.Runtime.Serialization;
using SystemBrowser.Cameras;

namespace SystemBrowser.Diagnostics
{
  [DataContract(Namespace = "")]
   internal class CameraData
    {
        [DataMember]
        public string Name;

        [DataMember]
        public string SerialNumber;

        [DataMember(EmitDefaultValue = false)]
        public bool IsReachable;

        [DataMember(EmitDefaultValue = false)]
        public string AccessStatus;
        
        [DataMember(EmitDefaultValue = false)]
        public string CameraIP;
        
        [DataMember(EmitDefaultValue = false)]
        public string SubnetMask;

        [DataMember(EmitDefaultValue = false)]
        public IPAddressAndMaskData[] InterfaceSubnets;

        public CameraData(CameraProxy cameraProxy)
        {
            if (cameraProxy == null) {
                throw new System.NullReferenceException("Camera Proxy was null");
            }
            Name = cameraProxy.Name;
            SerialNumber = cameraProxy.SerialNumber;
            // Unknown reachability (null) and unreachable both become false, so either way the
            // member is not emitted.
            IsReachable = cameraProxy.IsReachable ?? false;
            CameraIP = cameraProxy.CameraIP;
            SubnetMask = cameraProxy.SubnetMask;
            InterfaceSubnets = cameraProxy.InterfaceSubnets;
            // Read with the indexer, unlike CameraProxy.NoAccess, which catches errors; a missing
            // property therefore surfaces here.
            AccessStatus = cameraProxy.DeviceDiscoveryInformation[Evtetix.Cvb.Driver.DiscoveryProperties.CamAccessStatus];
        }

    }

}
