/*
 * Serializable text form of an address and mask pair; the private setters leave both values fixed
 * after the constructor stores their ToString forms.
 */
using System.Net;
using System.Runtime.Serialization;
using SystemBrowser.SysInfo;

namespace SystemBrowser.Diagnostics
{
    [DataContract(Namespace = "")]
    public class IPAddressAndMaskData
    {
        [DataMember]
        public string IPAddress { get; private set; }

        [DataMember]
        public string Mask { get; private set; }

        public IPAddressAndMaskData(IPAddressAndMask iPAddressAndMask)
        {
            IPAddress = iPAddressAndMask.Address.ToString();
            Mask = iPAddressAndMask.SubnetMask.ToString();
        }
    }
}
