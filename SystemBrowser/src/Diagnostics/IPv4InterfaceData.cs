/*
 * Flattened, serializable copy of one IPv4 network interface for the diagnostics export.
 */
using System.Linq;
using System.Runtime.Serialization;
using SystemBrowser.SysInfo;

namespace SystemBrowser.Diagnostics
{
  [DataContract(Namespace = "")]
    internal struct IPv4InterfaceData
    {
        [DataMember]
        public IPAddressAndMaskData[] IPAddresses;

        [DataMember]
        public string Name;

        [DataMember]
        public string Description;

        [DataMember]
        public bool IsMediaConnected;

        [DataMember]
        public string Mac;

        [DataMember]
        public long MtuBytes;

        [DataMember]
        public AddressOrigin AddressOrigin;

        [DataMember]
        public long SpeedBitPerSecond;

        /// <summary>
        /// Each address and mask pair is converted to its text form, the MAC is stored as its
        /// ToString text, and the remaining values are copied as they are.
        /// </summary>
        public IPv4InterfaceData(IPv4Interface ipv4Interface)
        {
            IPAddresses = ipv4Interface.IPAddresses.Select(i => new IPAddressAndMaskData(i)).ToArray();
            Name = ipv4Interface.Name;
            Description = ipv4Interface.Description;
            IsMediaConnected = ipv4Interface.IsMediaConnected;
            Mac = ipv4Interface.Mac.ToString();
            MtuBytes = ipv4Interface.MtuBytes;
            AddressOrigin = ipv4Interface.AddressOrigin;
            SpeedBitPerSecond = ipv4Interface.SpeedBitPerSecond;
        }
    }
}
