using System.Collections.Generic;
using System.Linq;
using System.Net;
using SystemBrowser.SysInfo;

namespace SystemBrowser.Diagnostics
{
    static class ExportDataHelper
    {
        public static IPAddressAndMaskData[] ToAddress(this string[] addresses)
        {
            // Even positions are taken as addresses and odd ones as masks, zipped pairwise.
            // ["a1","m1","a2"] yields one entry, because Zip drops the unpaired last address.
            // IPAddress.Parse throws on malformed text.
            return addresses
                .Where((address, i) => i % 2 == 0)
                .Zip(addresses.Where((address, i) => i % 2 != 0),
                     (ip, mask) => new IPAddressAndMaskData(new IPAddressAndMask(IPAddress.Parse(ip), IPAddress.Parse(mask)))).ToArray();
        }

        public static EnvironmentVariable[] ToEnvVariable(this IDictionary<string, string> envVariables)
        {
            // One entry per dictionary pair, in the dictionary's enumeration order.
            return envVariables.Select(environmentVariable => new EnvironmentVariable(environmentVariable.Key, environmentVariable.Value)).ToArray();
        }
    }
}
